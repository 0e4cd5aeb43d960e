using Core.Common;

using Newtonsoft.Json;

namespace Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// A JSON round trip, so only what JSON stores is copied; types with only a non-public
        /// constructor, such as AppSettings, are cloned too.
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source), AbstractRegistry.SerializerSettings);
        }
    }
}
