using Android.Content;
using Android.Net;

namespace CommonDroid.Utils
{
    public static class NetworkUtils
    {
        /// <summary>
        /// True when the device has a connected network.
        /// </summary>
        public static bool IsOnline()
        {
            var connectivity = (ConnectivityManager)ApplicationUtils.Context.GetSystemService(Context.ConnectivityService);
            return connectivity?.ActiveNetworkInfo?.IsConnected == true;
        }
    }
}
