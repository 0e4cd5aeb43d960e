// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Provider.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591

namespace Android.Provider
{
    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionSettings = "android.settings.SETTINGS";

        public sealed class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's id (kept in its data folder) for AndroidId; null for other names.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? Android.Device.Phone.Current.AndroidId : null;
        }
    }
}
