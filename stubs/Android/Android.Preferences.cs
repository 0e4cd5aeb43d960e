// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Preferences.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Preferences
{
    using Android.Content;

    public sealed class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => null;
    }

    public class Preference : Java.Lang.Object
    {
        public interface IOnPreferenceChangeListener : Android.Runtime.IJavaObject
        {
            bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue);
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public Preference Preference { get; }
        }

        /*missing-code*/ public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public virtual string Key { get; set; }
        public string Summary { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual ISharedPreferences SharedPreferences => null;
    }

    // real chains: PreferenceScreen : PreferenceGroup : Preference; EditTextPreference : DialogPreference : Preference
    public sealed class PreferenceScreen : Preference { }
    public class EditTextPreference : Preference { public virtual string Text { get; set; } }

    public abstract class PreferenceFragment : Android.App.Fragment
    {
        public virtual void AddPreferencesFromResource(int preferencesResId) { }
        public Preference FindPreference(string key) => null;
        public virtual PreferenceScreen PreferenceScreen { get; set; }
    }
}
