// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Views.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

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
        public virtual void SetSoftInputMode(SoftInput mode) { }
        public virtual void AddFlags(WindowManagerFlags flags) { }
    }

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

    public class MenuInflater : Java.Lang.Object
    {
        public virtual void Inflate(int menuRes, IMenu menu) { }
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        public virtual View Inflate(int resource, ViewGroup root) => null;
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) => null;
    }

    public class View : Java.Lang.Object
    {
        /*internal*/ public View(Android.Content.Context context) { }
        /*internal*/ public View(Android.Content.Context context, Android.Util.IAttributeSet attrs) { }
        /*internal*/ public View(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle) { }

        public interface IOnClickListener : Android.Runtime.IJavaObject { void OnClick(View v); }
        public interface IOnTouchListener : Android.Runtime.IJavaObject { bool OnTouch(View v, MotionEvent e); }

        public class LongClickEventArgs : EventArgs { }

        public class MeasureSpec : Java.Lang.Object
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => 0;
        }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public Android.Content.Context Context => null;
        public Android.Content.Res.Resources Resources => null;
        public virtual int Id { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual bool Clickable { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual Android.Graphics.Drawables.Drawable Background { get; set; }
        public virtual ScrollbarStyles ScrollBarStyle { get; set; }
        public int MeasuredHeight => 0;

        public View FindViewById(int id) => null;
        public T FindViewById<T>(int id) where T : View => null;
        public virtual void SetBackgroundColor(Android.Graphics.Color color) { }
        public virtual void SetBackgroundResource(int resid) { }
        public virtual void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) { }
        public virtual void SetPadding(int left, int top, int right, int bottom) { }
        public virtual void SetOnTouchListener(IOnTouchListener l) { }
        public virtual void StartAnimation(Android.Views.Animations.Animation animation) { }
        public virtual void ClearAnimation() { }
        public bool RequestFocus() => true;
        public bool PostDelayed(Action action, long delayMillis) => true;
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
    }

    public abstract class ViewGroup : View, IViewManager, IViewParent
    {
        /*internal*/ protected ViewGroup(Android.Content.Context context) : base(context) { }
        /*internal*/ protected ViewGroup(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        /*internal*/ protected ViewGroup(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            /*internal*/ public MarginLayoutParams(int width, int height) : base(width, height) { }
            public virtual void SetMargins(int left, int top, int right, int bottom) { }
        }

        public int ChildCount => 0;
        public virtual View GetChildAt(int index) => null;
        public virtual void AddView(View child) { }
        public virtual void AddView(View child, int index) { }
        /*internal*/ public virtual void AddView(View child, LayoutParams @params) { }
        public virtual void RemoveAllViews() { }
    }
}
