// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Content.PM.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Locale = 4, Orientation = 128, ScreenSize = 1024 }

    public enum Permission { /*note: used in UIUtils.DownloadDocument; that line is currently ambiguous with Domain.Permission*/ Granted = 0 }
}
