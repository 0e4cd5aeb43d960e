/*
 * Checks connectivity by requesting a fixed public HTTPS address with a 10-second timeout. Any
 * completed response counts as connected, even an error status. Any exception, including a
 * timeout, returns false.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Core.Utils
{
    public static class ConnectionUtils
    {
        public static async Task<bool> IsConnectionAvailable()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    await client.GetAsync("https://google.com");
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

        }
    }
}
