// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.Design.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Support.Design.Widget
{
    // real chain: NavigationView : ScrimInsetsFrameLayout : FrameLayout
    public class NavigationView : Android.Widget.FrameLayout
    {
        private readonly Menu _menu = new Menu();

        /*internal*/ public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if ((attrs as AttributeSet)?.Get("menu") is string menu)
                new MenuInflater(context).Inflate(Res.IdOf(menu), _menu);
            if ((attrs as AttributeSet)?.Get("headerLayout") is string header)
                InflateHeaderView(Res.IdOf(header));
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            internal NavigationItemSelectedEventArgs(IMenuItem item) { MenuItem = item; }
            public IMenuItem MenuItem { get; }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        public virtual IMenu Menu => _menu;
        public virtual View InflateHeaderView(int res)
        {
            var header = new Inflater(Context).Inflate(res, this, false);
            AddView(header, ChildCount);
            return header;
        }

        internal void Select(MenuItem item)
        {
            if (item.Enabled)
                NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));
        }

        internal override string Describe() => "menu " + _menu.Describe();
    }

    public class BottomNavigationView : Android.Widget.FrameLayout
    {
        private readonly Menu _menu = new Menu();
        private int _selected;

        /*internal*/ public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if ((attrs as AttributeSet)?.Get("menu") is string menu)
                new MenuInflater(context).Inflate(Res.IdOf(menu), _menu);
            _selected = _menu.Items.FirstOrDefault()?.ItemId ?? 0;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            internal NavigationItemSelectedEventArgs(IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        public virtual IMenu Menu => _menu;
        public virtual int SelectedItemId
        {
            get => _selected;
            set
            {
                if (value != _selected && _menu.FindItem(value) is MenuItem item)
                    Select(item);
            }
        }

        internal void Select(MenuItem item)
        {
            _selected = item.ItemId;
            foreach (var other in _menu.Items)
                other.SetChecked(other == item);
            NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));
        }

        internal override string Describe() => "menu " + _menu.Describe();
    }
}
