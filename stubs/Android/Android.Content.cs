// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Content.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string DownloadService = "download";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public virtual Android.Content.Res.Resources Resources => null;
        public virtual Context ApplicationContext => null;
        public virtual ContentResolver ContentResolver => null;
        public virtual Android.Content.Res.Resources.Theme Theme => null;
        public virtual Java.Lang.Object GetSystemService(string name) => null;
        public string GetString(int resId) => null;
        public virtual void StartActivity(Intent intent) { }
        public void StartActivity(Type type) { }
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => null;
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) { }
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => null;
        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => null;
    }

    public class ContextWrapper : Context
    {
        /*internal*/ public ContextWrapper() { }
        /*internal*/ public ContextWrapper(IntPtr h, Android.Runtime.JniHandleOwnership t) { }
    }

    public abstract class ContentResolver : Java.Lang.Object { }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 268435456, ClearTask = 32768 }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action) { }
        public Intent(Context packageContext, Type type) { }
        public virtual string Action { get; set; }
        public virtual Intent AddFlags(ActivityFlags flags) => this;
        public virtual Intent PutExtra(string name, string value) => this;
        public virtual Intent PutExtra(string name, int value) => this;
        public virtual string GetStringExtra(string name) => null;
        public virtual int GetIntExtra(string name, int defaultValue) => defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Clear();
        bool Commit();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Android.Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject { }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs { }

    public class DialogKeyEventArgs : EventArgs
    {
        public Android.Views.Keycode KeyCode { get; }
    }
}
