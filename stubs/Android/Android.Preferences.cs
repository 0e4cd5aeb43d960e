// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Preferences, with the
// preference screen built from the app's xml resource and kept in the default SharedPreferences.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Preferences
{
    public sealed class PreferenceManager : Java.Lang.Object
    {
        internal static string DefaultName { get; set; } = "app_preferences";
        /// <summary>
        /// The context is ignored and the store is picked by DefaultName; Android names the default
        /// store after the context's package.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => Android.Content.SharedPreferences.Get(DefaultName);
    }

    public class Preference : Java.Lang.Object
    {
        public interface IOnPreferenceChangeListener : Android.Runtime.IJavaObject
        {
            bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue);
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            internal PreferenceClickEventArgs(Preference preference) { Preference = preference; }
            public Preference Preference { get; }
        }

        /*missing-code*/ public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        internal string Kind { get; set; }
        internal string Title { get; set; }
        internal string Default { get; set; }
        internal List<Preference> Children { get; } = new List<Preference>();

        public virtual string Key { get; set; }
        public string Summary { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(null);
        /*missing-code*/ public IOnPreferenceChangeListener OnPreferenceChangeListener { get; set; }


        /// <summary>A change the user makes: the listener may refuse it; else it is stored.</summary>
        internal void Change(object value)
        {
            if (OnPreferenceChangeListener?.OnPreferenceChange(this, Java.Lang.Object.Box(value)) == false)
                return;
            ((Android.Content.SharedPreferences.Editor)SharedPreferences.Edit()).Put(Key, value).Commit();
        }

        /// <summary>A tap on the preference's row.</summary>
        internal void Click(Context context)
        {
            if (!Enabled)
                return;
            // With a PreferenceClick handler set, the toggle or text dialog is skipped; Android
            // runs the preference's own click action first and then calls the listener.
            if (PreferenceClick != null)
                PreferenceClick(this, new PreferenceClickEventArgs(this));
            else if (this is TwoStatePreference twoState)
                Change(!twoState.Checked);
            else if (this is EditTextPreference text)
                text.ShowDialog(context);
        }

        internal string Describe() =>
            $"\"{Title}\"" + (Summary != null ? $" summary=\"{Summary}\"" : "")
            + (this is TwoStatePreference twoState ? (twoState.Checked ? " [x]" : " [ ]") : "")
            + (this is EditTextPreference e ? $" value=\"{e.Text}\"" : "") + (Enabled ? "" : " (disabled)");
    }

    // real chains: PreferenceScreen : PreferenceGroup : Preference; EditTextPreference : DialogPreference : Preference
    public sealed class PreferenceScreen : Preference
    {
        /// <summary>
        /// Gives top-level preferences and their direct children only, so FindPreference misses
        /// deeper ones, where Android's search goes down every nested group.
        /// </summary>
        internal IEnumerable<Preference> All => Children.SelectMany(c => new[] { c }.Concat(c.Children));
    }

    // real chain: CheckBoxPreference, SwitchPreference : TwoStatePreference : Preference
    public class TwoStatePreference : Preference
    {
        public virtual bool Checked
        {
            get => SharedPreferences.GetBoolean(Key, Default == "true");
            set => ((Android.Content.SharedPreferences.Editor)SharedPreferences.Edit()).Put(Key, value).Commit();
        }
    }

    public class EditTextPreference : Preference
    {
        public virtual string Text
        {
            get => SharedPreferences.GetString(Key, Default);
            set => ((Android.Content.SharedPreferences.Editor)SharedPreferences.Edit()).Put(Key, value).Commit();
        }

        internal void ShowDialog(Context context)
        {
            var input = new Android.Widget.EditText(context) { Text = Text ?? "", ClassName = "EditText", Id = Res.Id("Id", "edit", true) };
            var dialog = new Android.App.AlertDialog(context) { Content = input };
            dialog.SetTitle(Title);
            dialog.Buttons.Add(("positive", "OK", () =>
            {
                dialog.Dismiss();
                Change(input.Text);
            }));
            dialog.Buttons.Add(("negative", "Cancel", dialog.Dismiss));
            dialog.Show();
        }
    }

    public abstract class PreferenceFragment : Android.App.Fragment
    {
        public virtual void AddPreferencesFromResource(int preferencesResId)
        {
            PreferenceScreen = new PreferenceScreen();
            Fill(PreferenceScreen, Res.File("xml", Res.Name("Xml", preferencesResId)));
        }

        public Preference FindPreference(string key) => PreferenceScreen?.All.FirstOrDefault(p => p.Key == key);
        public virtual PreferenceScreen PreferenceScreen { get; set; }

        private static void Fill(Preference group, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var attrs = new AttributeSet(child);
                var kind = child.Name.LocalName;
                // The type is picked from the element's name alone (an EditTextPreference suffix,
                // CheckBox or Switch in it, else a plain Preference); Android instantiates the
                // class the element names.
                var preference = kind.EndsWith("EditTextPreference") ? new EditTextPreference()
                    : kind.Contains("CheckBox") || kind.Contains("Switch") ? new TwoStatePreference() : new Preference();
                preference.Kind = kind;
                preference.Key = Res.Text(attrs.Android("key"));
                preference.Title = Res.Text(attrs.Android("title"));
                preference.Summary = Res.Text(attrs.Android("summary"));
                preference.Default = Res.Text(attrs.Android("defaultValue"));
                preference.Enabled = attrs.Android("enabled") != "false";
                group.Children.Add(preference);
                Fill(preference, child);
            }
        }

        internal override View CreateView(Android.App.Activity activity)
        {
            var list = new Android.Widget.LinearLayout(activity) { ClassName = "PreferenceScreen" };
            foreach (var preference in PreferenceScreen?.All ?? Enumerable.Empty<Preference>())
                list.AddView(new PreferenceRow(activity, preference));
            return list;
        }

        /// <summary>A preference's row on the screen, found by its key.</summary>
        private sealed class PreferenceRow : View
        {
            private readonly Preference _preference;

            public PreferenceRow(Context context, Preference preference) : base(context)
            {
                _preference = preference;
                Label = preference.Key;
                ClassName = preference.Kind;
                Click += (s, e) => _preference.Click(Context);
            }

            internal override string Describe() => _preference.Describe();
        }
    }
}
