// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V7.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Support.V7.Widget
{
    using Android.Content;
    using Android.Views;

    public class Toolbar : ViewGroup
    {
        /*internal*/ public Toolbar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public class MenuItemClickEventArgs : EventArgs
        {
            public IMenuItem Item { get; }
        }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public string Title { get; set; }
        public virtual IMenu Menu => null;
        public virtual void SetTitle(int resId) { }
        public virtual void InflateMenu(int resId) { }
        public virtual void SetNavigationIcon(int resId) { }
        public virtual void SetNavigationOnClickListener(View.IOnClickListener listener) { }
    }

    // real chain: SearchView : LinearLayoutCompat : ViewGroup
    public class SearchView : ViewGroup
    {
        /*internal*/ public SearchView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public class QueryTextChangeEventArgs : EventArgs
        {
            public string NewText { get; }
        }
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public string Query => null;
    }
}
