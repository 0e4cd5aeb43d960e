// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Provider.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Provider
{
    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionSettings = "android.settings.SETTINGS";

        public sealed class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";
            public static string GetString(Android.Content.ContentResolver resolver, string name) => null;
        }
    }
}
