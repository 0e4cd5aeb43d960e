// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V7.App.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Support.V7.App
{
    /// <summary>
    /// Imitates the support action bar and alert dialog. SetSupportActionBar wraps a toolbar in an
    /// action bar whose title and up flag are stored on that toolbar. AlertDialog.Builder collects
    /// a title, message, view, buttons and a list adapter, and Create builds a dialog whose buttons
    /// and rows dismiss it before calling their handler.
    /// </summary>
    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract string Title { get; set; }
        public virtual void SetHomeButtonEnabled(bool enabled) { }
        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
    }

    /// <summary>The action bar drawn by a toolbar set with SetSupportActionBar.</summary>
    internal sealed class ToolbarActionBar : ActionBar
    {
        private readonly Android.Support.V7.Widget.Toolbar _toolbar;

        public ToolbarActionBar(Android.Support.V7.Widget.Toolbar toolbar) { _toolbar = toolbar; }
        public override string Title
        {
            get => _toolbar.Title;
            set => _toolbar.Title = value;
        }
        public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => _toolbar.HomeAsUp = showHomeAsUp;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private Android.Support.V7.Widget.Toolbar _toolbar;

        public virtual ActionBar SupportActionBar { get; private set; }
        public virtual void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            _toolbar = toolbar;
            toolbar.Host = this;
            SupportActionBar = new ToolbarActionBar(toolbar);
        }

        internal override Android.Support.V7.Widget.Toolbar ActionBarToolbar => _toolbar;
    }

    // real chain: AlertDialog : AppCompatDialog : Android.App.Dialog
    public class AlertDialog : Android.App.Dialog
    {
        /*internal*/ protected AlertDialog(Context context) : base(context) { }

        /// <summary>The list rows (SetAdapter) and what picking one does.</summary>
        internal Android.Widget.IListAdapter Adapter { get; private set; }
        internal Action<int> PickRow { get; private set; }

        internal override IEnumerable<string> Describe() =>
            base.Describe().Concat(Enumerable.Range(0, Adapter?.Count ?? 0).Select(i => $"row {i}: " + ((Adapter.GetView(i, null, null) as Android.Widget.TextView)?.Text ?? "")));

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private string _title;
            private string _message;
            private Android.Views.View _view;
            private readonly List<(string Which, string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new List<(string, string, EventHandler<DialogClickEventArgs>)>();
            private Android.Widget.IListAdapter _adapter;
            private IDialogInterfaceOnClickListener _listener;

            public Builder(Context context) { _context = context; }
            public virtual Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }
            public virtual Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }
            public virtual Builder SetView(Android.Views.View view)
            {
                _view = view;
                return this;
            }
            /// <summary>
            /// Each call appends another button here, so two calls give two positive buttons; the
            /// support builder keeps only the last positive button set.
            /// </summary>
            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.Add(("positive", text, handler));
                return this;
            }
            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.Add(("negative", text, handler));
                return this;
            }
            public virtual Builder SetAdapter(Android.Widget.IListAdapter adapter, IDialogInterfaceOnClickListener listener)
            {
                _adapter = adapter;
                _listener = listener;
                return this;
            }

            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(_context) { Message = _message, Content = _view, Adapter = _adapter };
                dialog.SetTitle(_title);
                foreach (var (which, text, handler) in _buttons)
                    dialog.Buttons.Add((which, text, () =>
                    {
                        dialog.Dismiss();
                        handler?.Invoke(dialog, new DialogClickEventArgs(which == "positive" ? -1 : -2));
                    }));
                dialog.PickRow = row =>
                {
                    dialog.Dismiss();
                    _listener?.OnClick(dialog, row);
                };
                return dialog;
            }
        }
    }
}
