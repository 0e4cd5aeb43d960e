// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Widget.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Device;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android widgets without drawing anything. Toasts go to Phone.Current. List views
    /// fill their rows from the adapter on the Looper. Checked buttons toggle, and a radio group
    /// unchecks the other radio buttons. Each view's Describe gives a short text of its state.
    /// </summary>
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ScrollState { Idle = 0, TouchScroll = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) { _text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        public virtual void Show() => Phone.Current.ShowToast(_text);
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
        internal List<AbsListView> Bound { get; } = new List<AbsListView>();

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged()
        {
            foreach (var list in Bound.ToList())
                list.RequestLayout();
        }
    }

    /// <summary>
    /// GetItem here always gives null, and GetView builds a new TextView on each call, ignoring
    /// convertView. Android's ArrayAdapter returns the item at the position and reuses a given
    /// convertView.
    /// </summary>
    public class ArrayAdapter : BaseAdapter
    {
        internal IReadOnlyList<string> Texts { get; set; } = new string[0];
        internal Context Context { get; set; }

        /*internal*/ public override int Count => Texts.Count;
        /*internal*/ public override Java.Lang.Object GetItem(int position) => null;
        /*internal*/ public override long GetItemId(int position) => position;
        /*internal*/ public override View GetView(int position, View convertView, ViewGroup parent) =>
            new TextView(Context) { Text = Texts[position], Clickable = true };
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        /// <summary>
        /// textViewResourceId is ignored here; Android inflates each row from that layout. Items
        /// become strings once, so later changes to objects go unseen, unlike Android, which keeps
        /// the list itself.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            Context = context;
            Texts = objects.Select(o => o?.ToString()).ToList();
        }
    }

    public class TextView : View
    {
        private string _text = "";
        private Android.Content.Res.ColorStateList _colors = new Android.Content.Res.ColorStateList(Android.Graphics.Color.Black);

        public TextView(Context context) : base(context) { }
        /*internal*/ public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class EditorActionEventArgs : EventArgs
        {
            internal EditorActionEventArgs(Android.Views.InputMethods.ImeAction actionId) { ActionId = actionId; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }
        public string Hint { get; set; }
        internal bool Password { get; set; }
        public virtual GravityFlags Gravity { get; set; }
        public Android.Content.Res.ColorStateList TextColors => _colors;
        public virtual Android.Graphics.PaintFlags PaintFlags { get; set; }
        public virtual Android.Text.InputTypes InputType { get; set; }

        public virtual void SetTextColor(Android.Graphics.Color color) => _colors = new Android.Content.Res.ColorStateList(color);
        public virtual void SetTextColor(Android.Content.Res.ColorStateList colors) => _colors = colors;
        /// <summary>
        /// These three setters have empty bodies here, so size, single-line mode and typeface are
        /// dropped; on Android they change how the text is shown.
        /// </summary>
        public virtual void SetTextSize(ComplexUnitType unit, float size) { }
        public virtual void SetSingleLine() { }
        public virtual void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) { }

        /// <summary>The IME action key (Done) pressed in this field.</summary>
        internal bool PerformEditorAction(Android.Views.InputMethods.ImeAction action)
        {
            if (EditorAction == null)
                return false;
            EditorAction(this, new EditorActionEventArgs(action));
            return true;
        }

        internal override string Describe() =>
            (_text.Length > 0 || Hint == null ? "\"" + (Password ? new string('*', _text.Length) : _text.Replace("\n", "\\n")) + "\"" : "")
            + (Hint != null && _text.Length == 0 ? $"hint=\"{Hint}\"" : "")
            + ((PaintFlags & Android.Graphics.PaintFlags.StrikeThruText) != 0 ? " (struck)" : "");
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        /*internal*/ public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        /*internal*/ public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        /*internal*/ protected CompoundButton(Context context) : base(context) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            internal CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                if (value && this is RadioButton radio)
                    RadioGroupOf(this)?.Select(radio);
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the button (a radio button only turns on), then raises Click.</summary>
        internal override bool PerformClick()
        {
            if (this is RadioButton)
                Checked = true;
            else
                Toggle();
            base.PerformClick();
            return true;
        }

        private static RadioGroup RadioGroupOf(View view)
        {
            for (var parent = view.ParentView; parent != null; parent = parent.ParentView)
                if (parent is RadioGroup group)
                    return group;
            return null;
        }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
    }

    public class CheckBox : CompoundButton { /*internal*/ public CheckBox(Context context) : base(context) { } }
    public class Switch : CompoundButton { /*internal*/ public Switch(Context context) : base(context) { } }
    public class RadioButton : CompoundButton { /*internal*/ public RadioButton(Context context) : base(context) { } }

    public class ImageView : View
    {
        private string _image;

        public ImageView(Context context) : base(context) { }
        /*internal*/ public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { _image = attrs == null ? null : ((AttributeSet)attrs).Android("src"); }
        public virtual void SetImageBitmap(Android.Graphics.Bitmap bm) => _image = bm?.ToString();
        public virtual void SetImageResource(int resId) => _image = Android.Content.Res.Res.NameOrNull("Drawable", resId);
        public virtual void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => _image = drawable?.ToString();
        internal override string Describe() => _image == null ? "" : "image=" + _image.Split('/').Last();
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
            /// <summary>
            /// weight is dropped in this stub; Android's LinearLayout.LayoutParams keeps it in its
            /// Weight field.
            /// </summary>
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

        public class CheckedChangeEventArgs : EventArgs
        {
            internal CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal void Select(RadioButton selected)
        {
            foreach (var button in Buttons(this).Where(b => b != selected))
                button.Checked = false;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(selected.Id));
        }

        private static IEnumerable<RadioButton> Buttons(ViewGroup group) =>
            group.Children.SelectMany(c => c is RadioButton r ? new[] { r } : c is ViewGroup g && !(g is RadioGroup) ? Buttons(g) : Enumerable.Empty<RadioButton>());
    }

    public abstract class AdapterView : ViewGroup
    {
        /*internal*/ protected AdapterView(Context context) : base(context) { }
        /*internal*/ protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /*internal*/ protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(View view, int position)
            {
                View = view;
                Position = position;
            }
            public View View { get; }
            public int Position { get; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal bool PerformItemClick(View row, int position)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(row, position));
            return true;
        }
    }

    /// <summary>
    /// A list filled by its adapter's GetView on the UI loop after the adapter is set or changed, for the rows
    /// that fit the screen (VisibleRows from First), reusing the row views it had as convertView.
    /// </summary>
    // real chain: AbsListView : AdapterView<IListAdapter> : AdapterView
    public abstract class AbsListView : AdapterView
    {
        private IListAdapter _adapter;
        private bool _layoutPending;

        /*internal*/ protected AbsListView(Context context) : base(context) { }
        /*internal*/ protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /*internal*/ protected AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>
        /// A fixed ten rows count as on screen here; on Android the number follows from the list's
        /// height and row sizes.
        /// </summary>
        internal virtual int VisibleRows => 10;
        internal int First { get; private set; }

        public virtual IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                (_adapter as BaseAdapter)?.Bound.Remove(this);
                _adapter = value;
                (_adapter as BaseAdapter)?.Bound.Add(this);
                RemoveAllViews();
                First = 0;
                RequestLayout();
            }
        }

        public class ScrollEventArgs : EventArgs
        {
            internal ScrollEventArgs(int first, int visible, int total)
            {
                FirstVisibleItem = first;
                VisibleItemCount = visible;
                TotalItemCount = total;
            }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            internal ScrollStateChangedEventArgs(ScrollState state) { ScrollState = state; }
            public ScrollState ScrollState { get; }
        }

        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public virtual bool FastScrollEnabled { get; set; }
        public virtual bool FastScrollAlwaysVisible { get; set; }
        public virtual void SetItemChecked(int position, bool value) { }
        public virtual void InvalidateViews() => RequestLayout();

        internal void RequestLayout()
        {
            if (_layoutPending)
                return;
            _layoutPending = true;
            Phone.Current.Looper.Post(Layout);
        }

        internal void Layout()
        {
            _layoutPending = false;
            var recycled = new Queue<View>(Children);
            RemoveAllViews();
            if (_adapter == null)
                return;
            var count = _adapter.Count;
            First = Math.Max(0, Math.Min(First, count - VisibleRows));
            for (var position = First; position < count && position < First + VisibleRows; position++)
            {
                var row = _adapter.GetView(position, recycled.Count > 0 ? recycled.Dequeue() : null, this);
                row.ParentView?.RemoveView(row);
                AddView(row);
            }
            Scroll?.Invoke(this, new ScrollEventArgs(First, ChildCount, count));
        }

        /// <summary>The user scrolls so that the row at the position is shown.</summary>
        internal void ScrollTo(int position)
        {
            if (position >= First && position < First + ChildCount)
                return;
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(ScrollState.TouchScroll));
            First = Math.Max(0, position - VisibleRows / 2);
            Layout();
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(ScrollState.Idle));
        }

        internal View RowAt(int position) => GetChildAt(position - First);
        internal int PositionOf(View row) => Children.Contains(row) ? First + Children.ToList().IndexOf(row) : -1;

        internal override string Describe() => _adapter == null ? "(no adapter)" : $"({_adapter.Count} rows, showing {First}-{First + ChildCount - 1})";
    }

    public class ListView : AbsListView
    {
        /*internal*/ public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Empty here; on Android it scrolls the list to the given position.
        /// </summary>
        public virtual void SetSelection(int position) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        internal override int VisibleRows => int.MaxValue / 2;
        /// <summary>
        /// These three setters do nothing in this stub; on Android they set the column count and
        /// spacing.
        /// </summary>
        public virtual void SetNumColumns(int numColumns) { }
        public virtual void SetVerticalSpacing(int verticalSpacing) { }
        public virtual void SetHorizontalSpacing(int horizontalSpacing) { }
    }

    public class SearchView : LinearLayout
    {
        /*internal*/ public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class QueryTextChangeEventArgs : EventArgs
        {
            internal QueryTextChangeEventArgs(string newText) { NewText = newText; }
            public string NewText { get; }
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public string Query { get; private set; } = "";

        internal void SetQuery(string text)
        {
            Query = text ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(Query));
        }

        internal override string Describe() => $"query=\"{Query}\"";
    }

    public class DatePicker : FrameLayout
    {
        /*internal*/ public DatePicker(Context context) : base(context) { }
        /// <summary>
        /// A plain property here; on Android it limits the dates the user can pick.
        /// </summary>
        public virtual long MaxDate { get; set; }
    }

    public class PopupMenu : Java.Lang.Object
    {
        private readonly Menu _menu = new Menu();

        /// <summary>
        /// context and anchor are ignored here; Android shows the menu anchored to that view.
        /// </summary>
        public PopupMenu(Context context, View anchor) { }

        public class MenuItemClickEventArgs : EventArgs
        {
            internal MenuItemClickEventArgs(IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public virtual IMenu Menu => _menu;
        public virtual void Show() => Phone.Current.Popup = this;

        internal void Choose(IMenuItem item)
        {
            Phone.Current.Popup = null;
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
        }
    }

    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow() { }
        public virtual View ContentView { get; set; }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }
        internal bool Showing { get; private set; }
        public virtual void Dismiss() => Showing = false;
        /// <summary>
        /// Only marks the window as showing; parent, gravity and offsets are ignored, whereas
        /// Android places the content view on screen.
        /// </summary>
        public virtual void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => Showing = true;
    }
}
