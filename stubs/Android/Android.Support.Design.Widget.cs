// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.Design.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Support.Design.Widget
{
    using Android.Content;
    using Android.Views;

    // real chain: NavigationView : ScrimInsetsFrameLayout : FrameLayout
    public class NavigationView : Android.Widget.FrameLayout
    {
        /*internal*/ public NavigationView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public IMenuItem MenuItem { get; }
        }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        public virtual IMenu Menu => null;
        public virtual View InflateHeaderView(int res) => null;
    }

    public class BottomNavigationView : Android.Widget.FrameLayout
    {
        /*internal*/ public BottomNavigationView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public IMenuItem Item { get; }
        }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        public virtual IMenu Menu => null;
        public virtual int SelectedItemId { get; set; }
    }
}
