// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Views, with the layout
// and menu inflaters that build views from the app's resource XML.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Device;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Top = 48, Center = 17, CenterHorizontal = 1, Start = 8388611 }

    [Flags]
    public enum SoftInput { AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48 }

    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128 }

    public enum Keycode { Back = 4 }

    public enum MeasureSpecMode { AtMost = -2147483648 }

    public enum ScrollbarStyles { OutsideOverlay = 33554432 }

    public abstract class InputEvent : Java.Lang.Object { }
    public class KeyEvent : InputEvent { }
    public sealed class MotionEvent : InputEvent { }

    public abstract class Window : Java.Lang.Object
    {
        internal SoftInput SoftInputMode { get; private set; }
        internal WindowManagerFlags Flags { get; private set; }
        public virtual void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public virtual void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    internal sealed class PhoneWindow : Window { }

    public class ContextThemeWrapper : Android.Content.ContextWrapper { }

    public interface IViewParent : Android.Runtime.IJavaObject { }

    public interface IViewManager : Android.Runtime.IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        void Clear();
        void RemoveItem(int id);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        View ActionView { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetTitle(int title);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal List<MenuItem> Items { get; } = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem Add(string title)
        {
            var item = new MenuItem(0, title);
            Items.Add(item);
            return item;
        }
        public void Clear() => Items.Clear();
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);

        /// <summary>The item a user means by an id name, a title or a position.</summary>
        internal MenuItem Find(string name) =>
            Items.FirstOrDefault(i => i.Visible && i.ItemId != 0 && Res.NameOrNull("Id", i.ItemId) == name)
            ?? Items.FirstOrDefault(i => i.Visible && string.Equals(i.Title, name, StringComparison.OrdinalIgnoreCase))
            ?? (int.TryParse(name, out var index) && index >= 0 && index < Items.Count ? Items[index] : null);

        internal string Describe() => string.Join(" ", Items.Where(i => i.Visible).Select(i => i.Describe()));
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        internal string Title { get; set; }
        internal bool Enabled { get; private set; } = true;
        internal bool Checked { get; private set; }
        internal bool Visible { get; set; } = true;
        /// <summary>The items of its group when only one of them can be checked, else null.</summary>
        internal List<MenuItem> SingleCheckGroup { get; set; }
        public int ItemId { get; }
        public View ActionView { get; internal set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.CharSequence(Title);

        public IMenuItem SetEnabled(bool enabled)
        {
            Enabled = enabled;
            return this;
        }
        public IMenuItem SetChecked(bool @checked)
        {
            if (@checked && SingleCheckGroup != null)
                SingleCheckGroup.ForEach(other => other.Checked = false);
            Checked = @checked;
            return this;
        }
        public IMenuItem SetTitle(int title)
        {
            Title = Resources.Instance.GetString(title);
            return this;
        }

        internal string Describe() =>
            "[" + string.Join(" ", new[] { Res.NameOrNull("Id", ItemId), Title == null ? null : $"\"{Title}\"", ActionView?.Describe() is string query && query != "query=\"\"" ? query : null, Checked ? "(checked)" : null, Enabled ? null : "(disabled)" }.Where(s => s != null)) + "]";
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal MenuInflater(Context context) { _context = context; }

        public virtual void Inflate(int menuRes, IMenu menu) => Fill((Menu)menu, Res.File("menu", Res.Name("Menu", menuRes)));

        private void Fill(Menu menu, XElement element, List<MenuItem> singleCheckGroup = null)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName != "item")
                {
                    Fill(menu, child, new AttributeSet(child).Android("checkableBehavior") == "single" ? new List<MenuItem>() : singleCheckGroup);
                    continue;
                }
                var attrs = new AttributeSet(child);
                var item = new MenuItem(attrs.Android("id") is string id ? Res.IdOf(id) : 0, Res.Text(attrs.Android("title")));
                item.SetEnabled(attrs.Android("enabled") != "false");
                item.SetChecked(attrs.Android("checked") == "true");
                item.Visible = attrs.Android("visible") != "false";
                item.SingleCheckGroup = singleCheckGroup;
                singleCheckGroup?.Add(item);
                if (attrs.Get("actionViewClass") is string viewClass)
                    item.ActionView = Inflater.Construct(Inflater.ViewType(viewClass, false), _context, null);
                menu.Items.Add(item);
                foreach (var sub in child.Elements())
                    Fill(menu, sub);
            }
        }
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        public virtual View Inflate(int resource, ViewGroup root) => null;
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) => null;
    }

    /// <summary>Builds views from layout XML: platform widgets by short name, other views by full class name.</summary>
    internal sealed class Inflater : LayoutInflater
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        private static readonly Dictionary<string, Type> Aliases = new Dictionary<string, Type>
        {
            ["ImageButton"] = typeof(Android.Widget.ImageView), ["FloatingActionButton"] = typeof(Android.Widget.ImageView),
            ["TextInputEditText"] = typeof(Android.Widget.EditText), ["AutoCompleteTextView"] = typeof(Android.Widget.EditText),
            ["CheckedTextView"] = typeof(Android.Widget.TextView), ["ToggleButton"] = typeof(Android.Widget.Switch),
            ["SwitchCompat"] = typeof(Android.Widget.Switch), ["TableRow"] = typeof(Android.Widget.LinearLayout),
            ["TableLayout"] = typeof(Android.Widget.LinearLayout), ["TextInputLayout"] = typeof(Android.Widget.LinearLayout),
            ["LinearLayoutCompat"] = typeof(Android.Widget.LinearLayout),
        };
        private readonly Context _context;

        internal Inflater(Context context) { _context = context; }

        public override View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public override View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Res.File("layout", Res.Name("Layout", resource));
            if (element.Name.LocalName == "merge")
            {
                AddChildren(root ?? throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true"), element);
                return root;
            }
            var view = Create(element);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element)
        {
            var attrs = new AttributeSet(element);
            var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var view = Construct(ViewType(name, element.HasElements), _context, attrs);
            view.ClassName = name.Substring(name.LastIndexOf('.') + 1);
            Apply(view, attrs);
            if (view is ViewGroup group)
                AddChildren(group, element);
            return view;
        }

        private void AddChildren(ViewGroup parent, XElement element)
        {
            foreach (var child in element.Elements())
                switch (child.Name.LocalName)
                {
                    case "requestFocus":
                    case "fragment":
                        break;
                    case "include":
                        var included = Res.File("layout", ((string)child.Attribute("layout")).Split('/').Last());
                        if (included.Name.LocalName == "merge")
                        {
                            AddChildren(parent, included);
                            break;
                        }
                        var view = Create(included);
                        Apply(view, new AttributeSet(child));
                        parent.AddView(view);
                        break;
                    default:
                        parent.AddView(Create(child));
                        break;
                }
        }

        private static void Apply(View view, AttributeSet attrs)
        {
            if (attrs.Android("id") is string id)
                view.Id = Res.IdOf(id);
            switch (attrs.Android("visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "visible": view.Visibility = ViewStates.Visible; break;
            }
            if (attrs.Android("enabled") == "false")
                view.Enabled = false;
            if (attrs.Android("clickable") is string clickable)
                view.Clickable = clickable == "true";
            if (view is Android.Widget.TextView text)
            {
                if (attrs.Android("text") is string value)
                    text.Text = Res.Text(value);
                if (attrs.Android("hint") is string hint)
                    text.Hint = Res.Text(hint);
                text.Password = attrs.Android("inputType")?.Contains("Password") == true || attrs.Android("password") == "true";
            }
            if (view is Android.Widget.CompoundButton button && attrs.Android("checked") == "true")
                button.Checked = true;
            if (view is Android.Widget.LinearLayout linear && attrs.Android("orientation") == "vertical")
                linear.Orientation = Android.Widget.Orientation.Vertical;
        }

        internal static View Construct(Type type, Context context, IAttributeSet attrs)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var withAttrs = type.GetConstructor(all, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                if (withAttrs != null)
                    return (View)withAttrs.Invoke(new object[] { context, attrs });
                return (View)(type.GetConstructor(all, null, new[] { typeof(Context) }, null)
                    ?? throw new InvalidOperationException($"No (Context, IAttributeSet) constructor in {type.FullName}")).Invoke(new object[] { context });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>The view class a layout element names, e.g. TextView or android.support.v4.widget.DrawerLayout.</summary>
        internal static Type ViewType(string name, bool container)
        {
            lock (Types)
            {
                if (Types.Count == 0)
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        foreach (var type in SafeTypes(assembly).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.FullName != null))
                            Types[type.FullName.ToLowerInvariant()] = type;
                if (Types.TryGetValue(name.ToLowerInvariant(), out var found))
                    return found;
                var shortName = name.Substring(name.LastIndexOf('.') + 1);
                if (Aliases.TryGetValue(shortName, out found))
                    return found;
                foreach (var space in new[] { "android.widget.", "android.views.", "android.support.v7.widget.", "android.support.v4.widget.", "android.support.design.widget." })
                    if (Types.TryGetValue(space + shortName.ToLowerInvariant(), out found))
                        return found;
                return container ? typeof(Android.Widget.FrameLayout) : typeof(View);
            }
        }

        internal static void Forget()
        {
            lock (Types) Types.Clear();
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    public class View : Java.Lang.Object
    {
        private readonly Context _context;

        /*internal*/ public View(Context context) { _context = context; }
        /*internal*/ public View(Context context, IAttributeSet attrs) : this(context) { Attributes = attrs as AttributeSet; }
        /*internal*/ public View(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        public interface IOnClickListener : Android.Runtime.IJavaObject { void OnClick(View v); }
        public interface IOnTouchListener : Android.Runtime.IJavaObject { bool OnTouch(View v, MotionEvent e); }

        public class LongClickEventArgs : EventArgs { }

        public class MeasureSpec : Java.Lang.Object
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>The layout attributes the view was inflated with, or null.</summary>
        internal AttributeSet Attributes { get; }
        /// <summary>The class name the screen shows, as the layout named it.</summary>
        internal string ClassName { get; set; }
        /// <summary>A name to find and show a view by when it has no id (a preference's key).</summary>
        internal string Label { get; set; }
        internal ViewGroup ParentView { get; set; }

        public Context Context => _context;
        public Android.Content.Res.Resources Resources => _context?.Resources ?? Android.Content.Res.Resources.Instance;
        public virtual int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get; set; }
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public virtual bool Clickable { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual Android.Graphics.Drawables.Drawable Background { get; set; }
        public virtual ScrollbarStyles ScrollBarStyle { get; set; }
        public int MeasuredHeight { get; private set; }

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        public virtual void SetBackgroundColor(Android.Graphics.Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);
        public virtual void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) => Background = background;
        public virtual void SetPadding(int left, int top, int right, int bottom) { }
        public virtual void SetOnTouchListener(IOnTouchListener l) { }
        public virtual void StartAnimation(Android.Views.Animations.Animation animation) => animation.Run(this);
        public virtual void ClearAnimation() { }
        public Android.OS.IBinder WindowToken => Android.OS.WindowToken.Instance;
        public bool RequestFocus()
        {
            if (_context is Android.App.Activity activity)
                activity.CurrentFocus = this;
            return Visibility == ViewStates.Visible;
        }
        public bool PostDelayed(Action action, long delayMillis)
        {
            Phone.Current.Looper.Post(action, delayMillis);
            return true;
        }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => MeasuredHeight = heightMeasureSpec & 0x3fffffff;

        /// <summary>A tap: raises Click when the view handles it; false when it doesn't.</summary>
        internal virtual bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        internal bool PerformLongClick()
        {
            if (LongClick == null)
                return false;
            LongClick(this, new LongClickEventArgs());
            return true;
        }

        /// <summary>Shown: visible itself and in each ancestor.</summary>
        internal bool IsShown => Visibility == ViewStates.Visible && (ParentView == null || ParentView.IsShown);

        /// <summary>The view's state as the screen shows it (text, checked, ...).</summary>
        internal virtual string Describe() => "";
    }

    public abstract class ViewGroup : View, IViewManager, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        /*internal*/ protected ViewGroup(Context context) : base(context) { }
        /*internal*/ protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /*internal*/ protected ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }
            internal int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            /*internal*/ public MarginLayoutParams(int width, int height) : base(width, height) { }
            public virtual void SetMargins(int left, int top, int right, int bottom) { }
        }

        internal IReadOnlyList<View> Children => _children;
        public int ChildCount => _children.Count;
        public virtual View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child.ParentView != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            _children.Insert(index < 0 || index > _children.Count ? _children.Count : index, child);
            child.ParentView = this;
        }
        /*internal*/ public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }
        public virtual void RemoveAllViews()
        {
            foreach (var child in _children)
                child.ParentView = null;
            _children.Clear();
        }
        internal void RemoveView(View child)
        {
            if (_children.Remove(child))
                child.ParentView = null;
        }

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }
}
