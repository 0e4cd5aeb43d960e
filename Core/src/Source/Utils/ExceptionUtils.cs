using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Core.Source.Utils
{
    public static class ExceptionUtils
    {
        /// <summary>
        /// True when the exception, or one it wraps, comes from an unreachable or timed-out
        /// server.
        /// </summary>
        public static bool IsNetworkRelatedException(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e is HttpRequestException || e is TaskCanceledException || e is WebException || e is IOException)
                    return true;
            }
            return false;
        }
    }
}
