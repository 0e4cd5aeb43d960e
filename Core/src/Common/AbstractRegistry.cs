using Newtonsoft.Json;

namespace Core.Common
{
    /// <summary>
    /// Key/value store of the app's settings; the platform supplies the storage, values are kept
    /// as JSON text.
    /// </summary>
    public abstract class AbstractRegistry
    {
        /// <summary>
        /// Non-public constructors are allowed so that AppSettings, which has only a protected
        /// one, can be rebuilt; stored lists replace the ones the constructor fills.
        /// </summary>
        internal static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        private readonly object _lock = new object();

        protected abstract string ReadFromRegistry(string key);
        protected abstract void StoreToRegistry(string key, string value);
        protected abstract void RemoveAllRegistry();

        /// <summary>
        /// Returns defaultValue when the key is absent or its text is not a T.
        /// </summary>
        public T Read<T>(string key, T defaultValue)
        {
            string text;
            lock (_lock)
                text = ReadFromRegistry(key);

            if (string.IsNullOrEmpty(text))
                return defaultValue;

            try
            {
                return JsonConvert.DeserializeObject<T>(text, SerializerSettings);
            }
            catch (JsonException)
            {
                return defaultValue;
            }
        }

        public void Store<T>(string key, T value)
        {
            string text = JsonConvert.SerializeObject(value);
            lock (_lock)
                StoreToRegistry(key, text);
        }

        public void RemoveAll()
        {
            lock (_lock)
                RemoveAllRegistry();
        }
    }
}
