/*
 * Builds and shows the app's dialogs: plain alert dialogs with an optional title, message and up
 * to two buttons, a text-input dialog, a progress dialog, two list dialog fragments and a titled
 * item menu. The ShowDialog overloads that take resource ids turn each id into a string, or null
 * when absent, and pass them to the string overload, which adds only the non-null parts. The
 * shorter overloads fill missing callbacks with DelegateUtils.Void. Dialog fragments are shown
 * through ShowFragmentDialog, which uses a tag so that a new dialog replaces an earlier one with
 * the same tag. Both fragments keep a full item list and a filtered list that the search box
 * rewrites and the adapter displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Extensions;
using Core.Utils;
using Core.Extensions;
using ProgressDialog = Android.App.ProgressDialog;

namespace CommonDroid.Utils
{
    public static class DialogUtils
    {
        /// <summary>
        /// Fragment tags for ShowFragmentDialog. A dialog shown under a tag replaces any fragment
        /// already holding that tag, so different dialogs need different values.
        /// </summary>
        public const string ResourceFragmentTag = "1";
        public const string CategoryFragmentTag = "2";
        public const string SelectContactFragmentTag = "3";
        public const string AppointmentCategoryChooserFragmentTag = "4";
        public const string AppointmentFolderChooserFragmentTag = "5";

        /// <summary>
        /// Each resource id is resolved through ctx.GetString. A null id becomes a null string,
        /// which the string overload treats as "leave this part out". For example, a null
        /// negativeButtonTextResId gives a dialog with only the positive button.
        /// </summary>
        public static AlertDialog ShowDialog(Context ctx, int? messageResId, int? titleResId, bool isModal,
            int? positiveButtonTextResId, int? negativeButtonTextResId, Action onPositiveButtonListener, Action onNegativeButtonListener)
        {
            var message = messageResId.HasValue ? ctx.GetString(messageResId.Value) : null;
            var title = titleResId.HasValue ? ctx.GetString(titleResId.Value) : null;
            var positiveButtonTextRes = positiveButtonTextResId.HasValue ? ctx.GetString(positiveButtonTextResId.Value) : null;
            var negativeButtonTextRes = negativeButtonTextResId.HasValue ? ctx.GetString(negativeButtonTextResId.Value) : null;
            return ShowDialog(ctx, message, title, isModal, positiveButtonTextRes, negativeButtonTextRes, onPositiveButtonListener, onNegativeButtonListener);
        }

        public static AlertDialog ShowDialog(Context ctx, int? messageResId, int? titleResId, bool isModal,
            int? positiveButtonTextResId, int? negativeButtonTextResId, Action onPositiveButtonListener, Action onNegativeButtonListener, Action onCancel)
        {
            var dialog = ShowDialog(ctx, messageResId, titleResId, isModal, positiveButtonTextResId, negativeButtonTextResId, onPositiveButtonListener, onNegativeButtonListener);
            // The cancel handler is attached after the dialog is already shown. Back press or an
            // outside touch can cancel it only when the dialog is cancelable, that is when isModal
            // is false. Button presses dismiss the dialog rather than cancel it.
            dialog.CancelEvent += (sender, e) => onCancel();
            return dialog;
        }

        public static AlertDialog ShowDialog(Context ctx, string message, string title,
            bool isModal, string positiveButtonTextRes)
        {
            // Single-button dialog built from plain strings. No negative button text is passed, so
            // the negative callback is never wired.
            return ShowDialog(ctx, message, title, isModal, positiveButtonTextRes, null, DelegateUtils.Void, DelegateUtils.Void);
        }


        public static AlertDialog ShowDialog(Context ctx, int? messageResId, int? titleResId, bool isModal,
            int? positiveButtonTextResId, int? negativeButtonTextResId, Action onPositiveButtonListener)
        {
            // The negative callback defaults to a no-op. It runs only if a negative text id is
            // also given.
            return ShowDialog(ctx, messageResId, titleResId, isModal, positiveButtonTextResId, negativeButtonTextResId, onPositiveButtonListener, DelegateUtils.Void);
        }

        public static AlertDialog ShowDialog(Context ctx, int? messageResId, int? titleResId, bool isModal,
            int? positiveButtonTextResId)
        {
            // Information dialog with at most one button, whose press only closes the dialog.
            return ShowDialog(ctx, messageResId, titleResId, isModal, positiveButtonTextResId, null, DelegateUtils.Void, DelegateUtils.Void);
        }

        public static AlertDialog ShowDialog(Context ctx, string message, string title, bool isModal,
            string positiveButtonTextRes, string negativeButtonTextRes, Action onPositiveButtonListener, Action onNegativeButtonListener)
        {
            // Each null text skips its builder call, so the dialog may have no title, no message
            // or no buttons.
            var builder = new AlertDialog.Builder(ctx);

            if (message != null)
                builder.SetMessage(message);

            if (title != null)
                builder.SetTitle(title);

            if (positiveButtonTextRes != null)
                builder.SetPositiveButton(positiveButtonTextRes, (sender, e) => onPositiveButtonListener());

            if (negativeButtonTextRes != null)
                builder.SetNegativeButton(negativeButtonTextRes, (sender, e) => onNegativeButtonListener());

            var dialog = builder.Create();
            // isModal is inverted into cancelability. A modal dialog ignores back press and
            // outside touches, so a modal dialog with no button text can only be closed from code.
            dialog.SetCancelable(!isModal);
            dialog.Show();

            // The shown dialog is returned so callers can attach events to it or dismiss it.
            return dialog;
        }

        /// <summary>
        /// Shows the dialog at once and returns it, and the caller must dismiss it when the work
        /// ends. cancelable defaults to true, which lets back press close it.
        /// </summary>
        public static ProgressDialog ShowProgressDialog(Context context, string message, bool cancelable = true)
        {
            var progressDialog = new ProgressDialog(context);
            progressDialog.SetMessage(message);
            progressDialog.SetCancelable(cancelable);
            progressDialog.Show();
            return progressDialog;
        }

        public static void ShowTextInputDialog(Context ctx, string title, string hint, string initialValue, bool isModal,
            string positiveButtonTextRes, string negativeButtonTextRes, Action<string> onPositiveButtonListener)
        {
            ShowTextInputDialog(ctx, title, hint, initialValue, isModal, positiveButtonTextRes, negativeButtonTextRes, onPositiveButtonListener, DelegateUtils.Void);
        }

        public static void ShowTextInputDialog(Context ctx, string title, string hint, string initialValue, bool isModal,
            string positiveButtonTextRes, string negativeButtonTextRes, Action<string> onPositiveButtonListener, Action onNegativeButtonListener)
        {
            // Same layout rules as ShowDialog: a null title or null button text leaves that part
            // out.
            var builder = new AlertDialog.Builder(ctx);

            if (title != null)
                builder.SetTitle(title);

            // The EditText starts filled with initialValue. The hint shows only while the text is
            // empty.
            var input = new EditText(ctx) { Hint = hint, Text = initialValue };

            builder.SetView(input);

            if (positiveButtonTextRes != null)
                builder.SetPositiveButton(positiveButtonTextRes, (sender, e) => onPositiveButtonListener(input.Text));

            if (negativeButtonTextRes != null)
                builder.SetNegativeButton(negativeButtonTextRes, (sender, e) => onNegativeButtonListener());

            var dialog = builder.Create();
            dialog.SetCancelable(!isModal);
            // Unlike ShowDialog, this method does not return the dialog, so callers cannot dismiss
            // it from code.
            dialog.Show();
        }

        public static void ShowFragmentDialog(DialogFragment fragment, FragmentActivity activity, string fragmentTag)
        {
            // Removing any earlier fragment with this tag and showing the new one happen in the
            // same transaction.
            var ft = activity.SupportFragmentManager.BeginTransaction();
            var prev = activity.SupportFragmentManager.FindFragmentByTag(fragmentTag);
            // Removing the old fragment first keeps two dialogs with the same tag from stacking.
            if (prev != null)
                ft.Remove(prev);
            // The transaction goes on the back stack, so popping it reverses both the removal and
            // the show.
            ft.AddToBackStack(null);

            // Show adds the fragment under fragmentTag and commits the transaction.
            fragment.Show(ft, fragmentTag);
        }

        /// <summary>
        /// Multi-select list dialog. Each item pairs a value with a checked flag, the list can be
        /// searched by text, and the OK button reports the final state of every item.
        /// </summary>
        public sealed class CheckBoxListViewDialogFragment<T> : DialogFragment
        {
            private bool _isModal;
            private CheckBoxListAdapter<T> _adapter;

            private readonly Context _context;
            /// <summary>
            /// _objects holds every item. _filteredObjects holds the visible subset and shares the
            /// same Pair instances, so a checkbox change made through the filtered list also shows
            /// up in _objects.
            /// </summary>
            private readonly List<Pair<T, bool>> _objects;
            private readonly List<Pair<T, bool>> _filteredObjects;
            private readonly string _title;
            private readonly Func<T, string> _itemConverter;
            private readonly Action<IList<KeyValuePair<T, bool>>> _onOkPressed;

            private readonly bool _showFastScroll;
            private readonly bool _showSearchByText;

            public CheckBoxListViewDialogFragment(Context ctx, IList<KeyValuePair<T, bool>> list, bool isModal,
                bool showFastScroll, bool showSearchByText, string title, Func<T, string> itemConverter, Action<IList<KeyValuePair<T, bool>>> onOkPressed)
            {
                _context = ctx;
                _isModal = isModal;
                _title = title;
                _onOkPressed = onOkPressed;
                _showFastScroll = showFastScroll;
                _showSearchByText = showSearchByText;
                _itemConverter = itemConverter;

                _objects = new List<Pair<T, bool>>();

                // The input pairs are copied into new mutable Pairs, so toggling rows does not
                // alter the caller's list.
                foreach (var pair in list)
                {
                    _objects.Add(new Pair<T, bool> { First = pair.Key, Second = pair.Value });
                }

                // The filter starts with all items, in input order.
                _filteredObjects = new List<Pair<T, bool>>();
                foreach (Pair<T, bool> o in _objects)
                {
                    _filteredObjects.Add(o);
                }
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = inflater.Inflate(Resource.Layout.dialog_listview, container, false);

                var listView = view.FindViewById<ListView>(Resource.Id.listView);
                var buttonOk = view.FindViewById<Button>(Resource.Id.dialog_ok_Btn);
                var search = view.FindViewById<SearchView>(Resource.Id.search);

                // OK reports states from _objects, not from the filtered list, so items hidden by
                // a search are still reported with their last state.
                buttonOk.Click += (sender, e) =>
                {
                    // With no items or no callback, the dialog just closes.
                    if (_objects == null || _onOkPressed == null)
                    {
                        this.TryDismiss();
                        return;
                    }

                    var itemStates = new List<KeyValuePair<T, bool>>();

                    _objects.ForEach(o =>
                    {
                        itemStates.Add(new KeyValuePair<T, bool>(o.First, o.Second));
                    });

                    _onOkPressed(itemStates);

                    this.TryDismiss();
                };

                // Dialog may be null. In that case the window and title setup is skipped.
                if (Dialog != null)
                {
                    // AdjustNothing keeps the window from resizing when the keyboard opens for the
                    // search box.
                    Dialog.Window.SetSoftInputMode(SoftInput.AdjustNothing);

                    if (_title != null)
                        Dialog.SetTitle(_title);
                }

                // Fast scroll is forced always visible, with the scrollbar drawn over the list
                // content.
                if (_showFastScroll)
                {
                    listView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                    listView.FastScrollAlwaysVisible = true;
                    listView.FastScrollEnabled = true;
                }

                if (_showSearchByText)
                {
                    search.Visibility = ViewStates.Visible;
                    search.QueryTextChange += (sender, e) =>
                    {
                        // If the event, the list or the adapter is missing, the dialog closes
                        // instead of filtering.
                        if (e == null || _objects == null || _adapter == null)
                        {
                            this.TryDismiss();
                            return;
                        }


                        string queryString = e.NewText;
                        // Items are matched on the text from _itemConverter by case-insensitive
                        // substring, and matches keep their order from _objects. For example, the
                        // query "an" keeps "Plan" and "Analysis".
                        var result = _objects.Where(item => _itemConverter(item.First).ContainsIgnoreCase(queryString))
                            .ToList();
                        // The filtered list is cleared and refilled in place, then
                        // NotifyDataSetChanged tells the adapter to redraw.
                        _filteredObjects.Clear();
                        _filteredObjects.AddRange(result);

                        _adapter.NotifyDataSetChanged();
                    };
                }

                listView.ItemClick += (sender, e) =>
                {
                    // The click toggles the row's checkbox itself. Its new state is then written
                    // to the Pair at the clicked position of the filtered list, which is the list
                    // the visible rows come from.
                    var checkBox = e.View.FindViewById<CheckBox>(Resource.Id.cb_text);
                    checkBox.Toggle();
                    int pos = e.Position;
                    _filteredObjects[pos].Second = checkBox.Checked;
                };

                // The adapter is created after the handlers are attached. The search handler reads
                // _adapter only when it runs, so it sees this instance.
                _adapter = new CheckBoxListAdapter<T>(_context, _filteredObjects, _itemConverter);
                listView.Adapter = _adapter;

                return view;
            }
        }

        /// <summary>
        /// Single-choice list dialog. Tapping a row reports that item and closes the dialog, so the
        /// OK button is hidden.
        /// </summary>
        public sealed class ListViewDialogFragment<T> : DialogFragment
        {
            private Context _context;
            private IList<T> _objects;
            private IList<T> _filteredObjects;
            private bool _isModal;
            private string _title;
            private Action<T, int> _onOkPressed;
            private Func<T, string> _toString;
            private ListViewDialogAdapter<T> _adapter;
            private bool _showFastScroll;
            private bool _showSearchByText;

            public ListViewDialogFragment(Context ctx, IList<T> list, bool isModal, bool showFastScroll,
                string title, bool showSearchByText, Action<T, int> onOkPressed, Func<T, string> toString = null)
            {
                _context = ctx;
                // The list is kept by reference as the full set, and a copy of its items seeds the
                // filtered list.
                _objects = list;
                _isModal = isModal;
                _title = title;
                _onOkPressed = onOkPressed;
                // Without a toString delegate, items are shown and searched through their own ToString().
                _toString = toString ?? (obj => obj.ToString());
                _showFastScroll = showFastScroll;
                _showSearchByText = showSearchByText;

                _filteredObjects = new List<T>();
                foreach (T o in _objects)
                {
                    _filteredObjects.Add(o);
                }

            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = inflater.Inflate(Resource.Layout.dialog_listview, container, false);

                var search = view.FindViewById<SearchView>(Resource.Id.search);
                var listView = view.FindViewById<ListView>(Resource.Id.listView);
                var buttonOk = view.FindViewById<Button>(Resource.Id.dialog_ok_Btn);

                buttonOk.Visibility = ViewStates.Gone;

                // Dialog is used here without a null check. AdjustResize shrinks the window when
                // the keyboard opens.
                Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);

                if (_title != null)
                    Dialog.SetTitle(_title);

                if (_showFastScroll)
                {
                    listView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                    listView.FastScrollAlwaysVisible = true;
                    listView.FastScrollEnabled = true;
                }

                if (_showSearchByText)
                {
                    search.Visibility = ViewStates.Visible;
                    search.QueryTextChange += (sender, e) =>
                    {
                        string queryString = e.NewText;
                        // Same case-insensitive substring match as the checkbox dialog, here
                        // applied to the _toString output.
                        List<T> result = _objects.Where(item => _toString(item).ContainsIgnoreCase(queryString)).ToList();
                        _filteredObjects.Clear();
                        _filteredObjects.AddRange(result);

                        _adapter.NotifyDataSetChanged();
                    };
                }

                listView.ItemClick += (sender, e) =>
                {
                    int pos = e.Position;

                    // pos is the index in the filtered list, not in the original list. For
                    // example, if a search leaves one match, that item is reported with index 0.
                    _onOkPressed(_filteredObjects[pos], pos);
                    Dismiss();
                    // Dispose runs right after Dismiss and clears the fields and the adapter, so
                    // this fragment instance is not reused afterwards.
                    Dispose();
                };

                _adapter = new ListViewDialogAdapter<T>(_context, _filteredObjects, _toString);
                listView.Adapter = _adapter;

                return view;
            }

            /// <summary>
            /// Drops the references to the context, the lists, the title and the callback, and
            /// disposes the adapter before releasing it.
            /// </summary>
            public void Dispose()
            {
                _context = null;
                _objects = null;
                _filteredObjects = null;
                _title = null;
                _onOkPressed = null;
                if (_adapter != null)
                {
                    _adapter.Dispose();
                    _adapter = null;
                }
            }
        }

        /// <summary>
        /// Titled list of strings shown in an AlertDialog. The instance is its own click listener,
        /// so a tap passes the item's index to onItemClick. Show must be called to display it.
        /// </summary>
        public sealed class ContextualMenu : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            private readonly Action<int> _onItemClick;
            private readonly AlertDialog _alertDialog;

            public ContextualMenu(Context ctx, string title, List<string> items, bool isModal, Action<int> onItemClick)
            {
                _onItemClick = onItemClick;

                var builder = new AlertDialog.Builder(ctx);
                // In OnClick, which is the index of the tapped row in items.
                builder.SetAdapter(new ArrayAdapter<string>(ctx, global::Android.Resource.Layout.SimpleListItem1, items), this);
                _alertDialog = builder.Create();
                _alertDialog.SetCancelable(!isModal);
                _alertDialog.SetTitle(title);
            }

            public void OnClick(IDialogInterface dialog, int which)
            {
                _onItemClick(which);
            }

            public void Show()
            {
                _alertDialog.Show();
            }
        }
    }
}
