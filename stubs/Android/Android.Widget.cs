// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Widget
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ScrollState { TouchScroll = 1 }

    public class Toast : Java.Lang.Object
    {
        public static Toast MakeText(Context context, string text, ToastLength duration) => null;
        public static Toast MakeText(Context context, int resId, ToastLength duration) => null;
        public virtual void Show() { }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        /*internal*/ int Count { get; }
        /*internal*/ Java.Lang.Object GetItem(int position);
        /*internal*/ long GetItemId(int position);
        /*internal*/ View GetView(int position, View convertView, ViewGroup parent);
    }
    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public interface ISectionIndexer : Android.Runtime.IJavaObject
    {
        Java.Lang.Object[] GetSections();
        int GetPositionForSection(int sectionIndex);
        int GetSectionForPosition(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() { }
    }

    public class ArrayAdapter : BaseAdapter
    {
        /*internal*/ public override int Count => 0;
        /*internal*/ public override Java.Lang.Object GetItem(int position) => null;
        /*internal*/ public override long GetItemId(int position) => position;
        /*internal*/ public override View GetView(int position, View convertView, ViewGroup parent) => null;
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public class EditorActionEventArgs : EventArgs
        {
            public Android.Views.InputMethods.ImeAction ActionId { get; }
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text { get; set; }
        public string Hint { get; set; }
        public virtual GravityFlags Gravity { get; set; }
        public Android.Content.Res.ColorStateList TextColors => null;
        public virtual Android.Graphics.PaintFlags PaintFlags { get; set; }
        public virtual Android.Text.InputTypes InputType { get; set; }

        public virtual void SetTextColor(Android.Graphics.Color color) { }
        public virtual void SetTextColor(Android.Content.Res.ColorStateList colors) { }
        public virtual void SetTextSize(ComplexUnitType unit, float size) { }
        public virtual void SetSingleLine() { }
        public virtual void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) { }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public abstract class CompoundButton : Button
    {
        /*internal*/ protected CompoundButton(Context context) : base(context) { }

        public class CheckedChangeEventArgs : EventArgs { public bool IsChecked { get; } }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public virtual bool Checked { get; set; }
        public virtual void Toggle() { }
    }

    public class CheckBox : CompoundButton { /*internal*/ public CheckBox(Context context) : base(context) { } }
    public class Switch : CompoundButton { /*internal*/ public Switch(Context context) : base(context) { } }
    public class RadioButton : CompoundButton { /*internal*/ public RadioButton(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public virtual void SetImageBitmap(Android.Graphics.Bitmap bm) { }
        public virtual void SetImageResource(int resId) { }
        public virtual void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { }
    }

    public class FrameLayout : ViewGroup
    {
        /*internal*/ public FrameLayout(Context context) : base(context) { }
        /*internal*/ public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { }
        }

        public virtual Orientation Orientation { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    public class RadioGroup : LinearLayout
    {
        /*internal*/ public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public class CheckedChangeEventArgs : EventArgs { public int CheckedId { get; } }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
    }

    public abstract class AdapterView : ViewGroup
    {
        /*internal*/ protected AdapterView(Context context) : base(context) { }
        /*internal*/ protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /*internal*/ protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public class ItemClickEventArgs : EventArgs
        {
            public View View { get; }
            public int Position { get; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
    }

    // real chain: AbsListView : AdapterView<IListAdapter> : AdapterView
    public abstract class AbsListView : AdapterView
    {
        /*internal*/ protected AbsListView(Context context) : base(context) { }
        /*internal*/ protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /*internal*/ protected AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public virtual IListAdapter Adapter { get; set; }

        public class ScrollEventArgs : EventArgs
        {
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollState ScrollState { get; }
        }

        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public virtual bool FastScrollEnabled { get; set; }
        public virtual bool FastScrollAlwaysVisible { get; set; }
        public virtual void SetItemChecked(int position, bool value) { }
        public virtual void InvalidateViews() { }
    }

    public class ListView : AbsListView
    {
        /*internal*/ public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public virtual void SetSelection(int position) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public virtual void SetNumColumns(int numColumns) { }
        public virtual void SetVerticalSpacing(int verticalSpacing) { }
        public virtual void SetHorizontalSpacing(int horizontalSpacing) { }
    }

    public class SearchView : LinearLayout
    {
        /*internal*/ public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public class QueryTextChangeEventArgs : EventArgs
        {
            public string NewText { get; }
        }
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
    }

    public class DatePicker : FrameLayout
    {
        /*internal*/ public DatePicker(Context context) : base(context) { }
        public virtual long MaxDate { get; set; }
    }

    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, View anchor) { }
        public class MenuItemClickEventArgs : EventArgs
        {
            public IMenuItem Item { get; }
        }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public virtual IMenu Menu => null;
        public virtual void Show() { }
    }

    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow() { }
        public virtual View ContentView { get; set; }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }
        public virtual void Dismiss() { }
        public virtual void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) { }
    }
}
