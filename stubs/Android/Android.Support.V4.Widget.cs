// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V4.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Device;
using Android.Views;

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    /// <summary>Content (the first child) with drawers: the children whose layout_gravity is start/left or end/right.</summary>
    public class DrawerLayout : ViewGroup
    {
        private readonly HashSet<int> _open = new HashSet<int>();

        /*internal*/ public DrawerLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        public class DrawerClosedEventArgs : EventArgs { }
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;


        /// <summary>3 for a start (left) gravity, 5 for an end (right) one, as Gravity's absolute sides.</summary>
        private static int Side(int gravity) => (gravity & 7) == 5 ? 5 : 3;

        internal static int? SideOf(View child)
        {
            var gravity = child.Attributes?.Android("layout_gravity");
            if (gravity == null)
                return null;
            return gravity.Contains("end") || gravity.Contains("right") ? 5 : gravity.Contains("start") || gravity.Contains("left") ? 3 : (int?)null;
        }

        public virtual bool IsDrawerOpen(int drawerGravity) => _open.Contains(Side(drawerGravity));
        public virtual void OpenDrawer(int gravity) => _open.Add(Side(gravity));
        public virtual void CloseDrawer(int gravity)
        {
            if (_open.Remove(Side(gravity)))
                Phone.Current.Looper.Post(() => DrawerClosed?.Invoke(this, new DrawerClosedEventArgs()));
        }
        public virtual void SetDrawerLockMode(int lockMode) { }

        internal bool AnyOpen => _open.Count > 0;

        internal override string Describe() => _open.Count == 0 ? "" : "(drawer open)";
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        /*internal*/ public SwipeRefreshLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler Refresh;
        public virtual bool Refreshing { get; set; }
        public virtual void SetColorSchemeColors(params int[] colors) { }

        /// <summary>The user pulls the content down.</summary>
        internal void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        internal override string Describe() => Refreshing ? "(refreshing)" : "";
    }
}
