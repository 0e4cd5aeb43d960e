// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Content, with
// SharedPreferences kept as files in the device's data folder.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Device;

namespace Android.Content
{
    /// <summary>
    /// Imitates Android's Context, intents, the clipboard, broadcast receivers and shared
    /// preferences on top of the Phone device. Starting activities and registering receivers go to
    /// Phone.Current, and preferences are XML files under its data folder, cached by name.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string DownloadService = "download";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Android.Content.Res.Resources.Theme Theme => Android.Content.Res.Resources.Theme.Instance;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Android.Views.Inflater(this);
                case DownloadService: return Android.App.DownloadManager.Instance;
                case NotificationService: return new Android.App.NotificationManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case ClipboardService: return ClipboardManager.Instance;
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                default: return null;
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // Always returns null, where Android returns a matching sticky broadcast if one
            // exists.
            Phone.Current.Receivers.Add((receiver, filter, this));
            return null;
        }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Current.Receivers.RemoveAll(r => r.Receiver == receiver);
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) =>
            new Android.Content.Res.TypedArray(attrs.Select(a => (set as Android.Util.AttributeSet)?.Get(Android.Content.Res.Res.NameOrNull("Attribute", a))).ToArray());
    }

    public class ContextWrapper : Context
    {
        /*internal*/ public ContextWrapper() { }
        /*internal*/ public ContextWrapper(IntPtr h, Android.Runtime.JniHandleOwnership t) { }
    }

    public abstract class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new Resolver();
        private sealed class Resolver : ContentResolver { }
    }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 268435456, ClearTask = 32768 }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();
        public ClipData PrimaryClip { get; set; }
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string text) { Text = text; }
        internal string Text { get; }
        /// <summary>
        /// The label is dropped here, where Android keeps it in the clip's description.
        /// </summary>
        public static ClipData NewPlainText(string label, string text) => new ClipData(text);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        private readonly Android.OS.Bundle _extras = new Android.OS.Bundle();
        private readonly Android.Net.Uri _data;

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            _data = uri;
        }
        public Intent(Context packageContext, Type type) { Component = type; }

        /// <summary>The activity class this intent starts inside the app; null for an intent that leaves it.</summary>
        internal Type Component { get; }
        internal ActivityFlags Flags { get; private set; }

        public virtual string Action { get; set; }
        public virtual Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
        public virtual Intent PutExtra(string name, string value)
        {
            _extras.PutString(name, value);
            return this;
        }
        public virtual Intent PutExtra(string name, int value)
        {
            _extras.PutInt(name, value);
            return this;
        }
        public virtual string GetStringExtra(string name) => _extras.GetString(name);
        public virtual int GetIntExtra(string name, int defaultValue) => _extras.GetInt(name, defaultValue);

        public override string ToString() =>
            string.Join(" ", new[] { Action, _data?.ToString(), Component?.Name }.Concat(_extras.Values.Select(e => $"{e.Key}={e.Value}")).Where(s => s != null));
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        internal string Action { get; }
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

    /// <summary>A preferences file, shared_prefs/NAME.xml in the device's data folder, in Android's format.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Stores = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();
        private readonly string _path;

        private SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var e in XDocument.Load(path).Root.Elements())
                _values[(string)e.Attribute("name")] = e.Name.LocalName == "boolean" ? (object)((string)e.Attribute("value") == "true") : e.Value;
        }

        internal static SharedPreferences Get(string name)
        {
            lock (Stores)
            {
                if (!Stores.TryGetValue(name, out var store))
                    Stores[name] = store = new SharedPreferences(Path.Combine(Phone.Current.DataFolder, "shared_prefs", name + ".xml"));
                return store;
            }
        }

        internal static void Forget()
        {
            lock (Stores) Stores.Clear();
        }

        /// <summary>
        /// A value of the other type gives the default here, where Android throws
        /// ClassCastException.
        /// </summary>
        public bool GetBoolean(string key, bool defValue) => _values.TryGetValue(key, out var v) && v is bool b ? b : defValue;
        public string GetString(string key, string defValue) => _values.TryGetValue(key, out var v) && v is string s ? s : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);
        /// <summary>
        /// Held strongly and kept with duplicates, so a listener added twice is told twice; Android
        /// holds listeners weakly and tells each one once.
        /// </summary>
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => _listeners.Add(listener);
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => _listeners.Remove(listener);

        internal sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _store;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private bool _clear;

            public Editor(SharedPreferences store) { _store = store; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            internal ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }
            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (_store._values)
                {
                    if (_clear)
                        _store._values.Clear();
                    foreach (var change in _changes)
                        if (change.Value == null)
                            _store._values.Remove(change.Key);
                        else
                            _store._values[change.Key] = change.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(_store._path));
                    new XDocument(new XElement("map", _store._values.Select(v => v.Value is bool b
                        ? new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", b ? "true" : "false"))
                        : new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(_store._path);
                }
                // Every key put is reported here, even when its value did not change, where
                // Android reports only the keys whose value changed.
                foreach (var key in _changes.Keys)
                    foreach (var listener in _store._listeners.ToList())
                        if (Phone.Current.Looper.IsCurrentThread)
                            listener.OnSharedPreferenceChanged(_store, key);
                        else
                            Phone.Current.Looper.Post(() => listener.OnSharedPreferenceChanged(_store, key));
                // Always true; a failed write throws instead, where Android's commit returns
                // false.
                return true;
            }
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject { }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) { Which = which; }
        internal int Which { get; }
    }

    public class DialogKeyEventArgs : EventArgs
    {
        internal DialogKeyEventArgs(Android.Views.Keycode keyCode) { KeyCode = keyCode; }
        public Android.Views.Keycode KeyCode { get; }
    }
}
