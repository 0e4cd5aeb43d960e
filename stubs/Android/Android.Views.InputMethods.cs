// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Views.InputMethods.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }

    [Flags]
    public enum ShowFlags { Implicit = 1 }

    [Flags]
    public enum HideSoftInputFlags { None = 0 }

    /// <summary>There is no soft keyboard: showing it succeeds for a shown view.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) => view.IsShown;
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}
