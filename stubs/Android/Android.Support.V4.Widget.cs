// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V4.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Support.V4.Widget
{
    using Android.Content;
    using Android.Views;

    public class DrawerLayout : ViewGroup
    {
        /*internal*/ public DrawerLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        public class DrawerClosedEventArgs : EventArgs { }
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
        public virtual bool IsDrawerOpen(int drawerGravity) => false;
        public virtual void OpenDrawer(int gravity) { }
        public virtual void CloseDrawer(int gravity) { }
        public virtual void SetDrawerLockMode(int lockMode) { }
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        /*internal*/ public SwipeRefreshLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler Refresh;
        public virtual bool Refreshing { get; set; }
        public virtual void SetColorSchemeColors(params int[] colors) { }
    }
}
