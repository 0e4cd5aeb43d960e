// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Net.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591

namespace Android.Net
{
    /// <summary>The device's network: always connected.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public virtual NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public virtual bool IsConnected => true;
    }

    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        private sealed class StringUri : Uri
        {
            private readonly string _text;
            public StringUri(string text) { _text = text; }
            public override string ToString() => _text;
        }
    }
}
