// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V7.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using Android.Content;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        private readonly Menu _menu = new Menu();
        private View.IOnClickListener _navigation;

        /*internal*/ public Toolbar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Title = attrs == null ? null : Android.Content.Res.Res.Text(((Android.Util.AttributeSet)attrs).Get("title"));
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            internal MenuItemClickEventArgs(IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        /// <summary>The activity whose action bar this toolbar is, or null.</summary>
        internal Android.App.Activity Host { get; set; }
        internal bool HomeAsUp { get; set; }
        internal string NavigationIcon { get; private set; }

        public string Title { get; set; }
        public virtual IMenu Menu => _menu;
        public virtual void SetTitle(int resId) => Title = Context.GetString(resId);
        public virtual void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, _menu);
        public virtual void SetNavigationIcon(int resId) => NavigationIcon = Android.Content.Res.Res.NameOrNull("Drawable", resId) ?? "icon";
        public virtual void SetNavigationOnClickListener(View.IOnClickListener listener) => _navigation = listener;

        /// <summary>The user chooses a menu item: the toolbar's listener, or the action bar's activity.</summary>
        internal void Choose(IMenuItem item)
        {
            if (MenuItemClick != null)
                MenuItemClick(this, new MenuItemClickEventArgs(item));
            else
                Host?.SelectOptionsItem(item);
        }

        /// <summary>The user taps the navigation icon (menu or up arrow); false when the toolbar has none.</summary>
        internal bool Navigate()
        {
            if (_navigation != null)
                _navigation.OnClick(this);
            else if (Host != null && HomeAsUp)
                Host.SelectOptionsItem(new MenuItem(Android.Resource.Id.Home, null));
            else
                return false;
            return true;
        }

        internal override string Describe() =>
            $"\"{Title}\"" + (NavigationIcon != null || (Host != null && HomeAsUp) ? " nav=" + (NavigationIcon ?? "up") : "") + (_menu.Items.Count > 0 ? " menu " + _menu.Describe() : "");
    }

    // real chain: SearchView : LinearLayoutCompat : ViewGroup; here it takes the platform SearchView's behaviour
    public class SearchView : Android.Widget.SearchView
    {
        /*internal*/ public SearchView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}
