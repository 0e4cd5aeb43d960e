// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V7.App.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Support.V7.App
{
    using Android.Content;

    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract string Title { get; set; }
        public virtual void SetHomeButtonEnabled(bool enabled) { }
        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public virtual ActionBar SupportActionBar => null;
        public virtual void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { }
    }

    // real chain: AlertDialog : AppCompatDialog : Android.App.Dialog
    public class AlertDialog : Android.App.Dialog
    {
        /*internal*/ protected AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public virtual Builder SetTitle(string title) => this;
            public virtual Builder SetMessage(string message) => this;
            public virtual Builder SetView(Android.Views.View view) => this;
            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public virtual Builder SetAdapter(Android.Widget.IListAdapter adapter, IDialogInterfaceOnClickListener listener) => this;
            public virtual AlertDialog Create() => null;
        }
    }
}
