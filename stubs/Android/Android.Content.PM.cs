// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Content.PM.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Locale = 4, Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Granted = 0 }
}
