// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.App.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.Device;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : System.Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : System.Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
    }

    public class Application : ContextWrapper
    {
        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public static Context Context { get; internal set; }
        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        private FragmentManager _fragmentManager;

        internal Android.Widget.FrameLayout ContentRoot { get; }
        internal bool Resumed { get; private set; }
        internal bool Destroyed { get; private set; }

        public Activity() { ContentRoot = new Android.Widget.FrameLayout(this) { ClassName = GetType().Name }; }

        public virtual Window Window { get; } = new PhoneWindow();
        /// <summary>The view with focus: the one last typed into or asked for focus.</summary>
        public View CurrentFocus { get; internal set; }
        public virtual Intent Intent { get; set; }
        public virtual Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }
        public virtual FragmentManager FragmentManager => _fragmentManager ?? (_fragmentManager = new PlatformFragmentManager(this));

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();

        public virtual void SetContentView(int layoutResID)
        {
            ContentRoot.RemoveAllViews();
            new Inflater(this).Inflate(layoutResID, ContentRoot, true);
        }

        public T FindViewById<T>(int id) where T : View => ContentRoot.FindViewById<T>(id);
        /// <summary>
        /// Always reports success for any feature and leaves the window as it is, whereas Android
        /// returns false when the feature cannot be enabled.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void RunOnUiThread(Action action)
        {
            if (Phone.Current.Looper.IsCurrentThread)
                action();
            else
                Phone.Current.Looper.Post(action);
        }
        public virtual void Finish() => Phone.Current.Finish(this);
        /// <summary>
        /// The request code is dropped and the activity is only started, so OnActivityResult never
        /// gets a result here, unlike Android.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        /// <summary>
        /// Always passes a null bundle, so saved state is never restored, unlike Android, which
        /// passes the saved bundle when an activity is recreated.
        /// </summary>
        internal void PerformCreate() => OnCreate(null);

        internal void PerformResume()
        {
            Resumed = true;
            OnResume();
            (_fragmentManager as PlatformFragmentManager)?.Fragments.ForEach(f => f.OnResume());
        }

        internal void PerformPause()
        {
            Resumed = false;
            OnPause();
            (_fragmentManager as PlatformFragmentManager)?.Fragments.ForEach(f => f.OnPause());
        }

        internal virtual void PerformDestroy()
        {
            Destroyed = true;
            foreach (var dialog in Phone.Current.Dialogs.Where(d => d.Context == this).ToList())
                dialog.Dismiss();
        }

        /// <summary>An options (action bar) menu item chosen: the activity first, then its fragments with a menu.</summary>
        internal bool SelectOptionsItem(IMenuItem item) =>
            OnOptionsItemSelected(item) || ((_fragmentManager as PlatformFragmentManager)?.Fragments.Any(f => f.HasOptionsMenu && f.OnOptionsItemSelected(item)) ?? false);

        /// <summary>The toolbar set as the action bar, or null.</summary>
        internal virtual Android.Support.V7.Widget.Toolbar ActionBarToolbar => null;
    }

    /// <summary>A platform fragment (only PreferenceFragment is used), hosted by Activity.FragmentManager.</summary>
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; private set; }
        internal bool HasOptionsMenu { get; private set; }
        internal View View { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        [Obsolete] public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
        public string GetString(int resId) => Android.Content.Res.Resources.Instance.GetString(resId);

        internal virtual View CreateView(Activity activity) => null;

#pragma warning disable CS0612
        internal void Attach(Activity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach(activity);
            OnCreate(null);
            View = CreateView(activity);
            if (View != null)
                container.AddView(View);
            if (HasOptionsMenu && activity.ActionBarToolbar != null)
                OnCreateOptionsMenu(activity.ActionBarToolbar.Menu, new MenuInflater(activity));
            if (activity.Resumed)
                OnResume();
        }
#pragma warning restore CS0612

        internal void Detach()
        {
            if (Activity.Resumed)
                OnPause();
            View?.ParentView?.RemoveView(View);
            Activity = null;
        }
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        public abstract FragmentTransaction BeginTransaction();
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag);
        public abstract int Commit();
    }

    internal sealed class PlatformFragmentManager : FragmentManager
    {
        private readonly Activity _activity;

        public PlatformFragmentManager(Activity activity) { _activity = activity; }

        internal List<Fragment> Fragments { get; } = new List<Fragment>();

        public override FragmentTransaction BeginTransaction() => new Transaction(this);

        private sealed class Transaction : FragmentTransaction
        {
            private readonly PlatformFragmentManager _manager;
            private readonly List<(int Container, Fragment Fragment)> _replacements = new List<(int, Fragment)>();

            public Transaction(PlatformFragmentManager manager) { _manager = manager; }

            /// <summary>
            /// The tag is ignored, unlike Android, which keeps it so FindFragmentByTag can find the
            /// fragment.
            /// </summary>
            public override FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
            {
                _replacements.Add((containerViewId, fragment));
                return this;
            }

            public override int Commit()
            {
                Phone.Current.Looper.Post(() =>
                {
                    if (_manager._activity.Destroyed)
                        return;
                    foreach (var (container, fragment) in _replacements)
                    {
                        var view = _manager._activity.FindViewById<ViewGroup>(container);
                        foreach (var old in _manager.Fragments.Where(f => f.View?.ParentView == view).ToList())
                        {
                            old.Detach();
                            _manager.Fragments.Remove(old);
                        }
                        _manager.Fragments.Add(fragment);
                        fragment.Attach(_manager._activity, view);
                    }
                });
                // Always 0, unlike Android, which returns a negative number when the transaction
                // was not added to the back stack.
                return 0;
            }
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        /*internal*/ public Dialog(Context context) { Context = context; }

        public event EventHandler CancelEvent;
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        internal Context Context { get; }
        internal string Title { get; private set; }
        internal string Message { get; set; }
        internal View Content { get; set; }
        internal bool Cancelable { get; private set; } = true;
        /// <summary>The buttons, "positive" and "negative", with what pressing them does.</summary>
        internal List<(string Which, string Text, Action Press)> Buttons { get; } = new List<(string, string, Action)>();
        internal Action Dismissed { get; set; }

        public virtual Window Window { get; } = new PhoneWindow();
        public bool IsShowing { get; private set; }
        public virtual void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            Phone.Current.Dialogs.Add(this);
        }
        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Phone.Current.Dialogs.Remove(this);
            Dismissed?.Invoke();
        }
        public virtual void SetCancelable(bool flag) => Cancelable = flag;
        public void SetTitle(string title) => Title = title;

        /// <summary>The Back key while the dialog is shown: its key listener, else a cancel when it is cancelable.</summary>
        internal void PressBack()
        {
            if (KeyPress != null)
                KeyPress(this, new DialogKeyEventArgs(Keycode.Back));
            else if (Cancelable)
            {
                CancelEvent?.Invoke(this, EventArgs.Empty);
                Dismiss();
            }
        }

        internal virtual IEnumerable<string> Describe()
        {
            if (Message != null)
                yield return $"message \"{Message}\"";
        }
    }

    public class AlertDialog : Dialog
    {
        /*internal*/ protected internal AlertDialog(Context context) : base(context) { }
        public void SetMessage(string message) => Message = message;
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }

    public class DatePickerDialog : AlertDialog
    {
        private readonly EventHandler<DateSetEventArgs> _callBack;
        private DateTime _date;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _callBack = callBack;
            _date = new DateTime(year, 1, 1).AddMonths(monthOfYear).AddDays(dayOfMonth - 1);
            DatePicker = new Android.Widget.DatePicker(context);
        }

        public class DateSetEventArgs : EventArgs
        {
            internal DateSetEventArgs(DateTime date) { Date = date; }
            public DateTime Date { get; }
        }

        public virtual Android.Widget.DatePicker DatePicker { get; }

        /// <summary>The user sets the date and presses OK.</summary>
        internal void Pick(DateTime date)
        {
            _date = date.Date;
            Dismiss();
            _callBack?.Invoke(this, new DateSetEventArgs(_date));
        }

        internal override IEnumerable<string> Describe() => base.Describe().Append($"date picker {_date:yyyy-MM-dd}");
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly EventHandler<TimeSetEventArgs> _callBack;
        private TimeSpan _time;

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _callBack = callBack;
            // is24HourView is ignored, whereas Android uses it to choose which clock the picker
            // shows.
            _time = new TimeSpan(hourOfDay, minute, 0);
        }

        public class TimeSetEventArgs : EventArgs
        {
            internal TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }
            public int HourOfDay { get; }
            public int Minute { get; }
        }

        internal void Pick(int hourOfDay, int minute)
        {
            _time = new TimeSpan(hourOfDay, minute, 0);
            Dismiss();
            _callBack?.Invoke(this, new TimeSetEventArgs(hourOfDay, minute));
        }

        internal override IEnumerable<string> Describe() => base.Describe().Append($"time picker {_time:hh\\:mm}");
    }

    /// <summary>Fetches each request over HTTP into the data folder's public directory, then broadcasts ActionDownloadComplete.</summary>
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ActionViewDownloads = "android.intent.action.VIEW_DOWNLOADS";
        internal static readonly DownloadManager Instance = new DownloadManager();
        private static readonly HttpClient Http = new HttpClient();
        private long _nextId;

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) { Uri = uri; }
            internal Android.Net.Uri Uri { get; }
            internal string Title { get; private set; }
            internal string Destination { get; private set; }
            internal Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
            public virtual Request SetTitle(string title)
            {
                Title = title;
                return this;
            }
            public virtual Request AddRequestHeader(string header, string value)
            {
                Headers[header] = value;
                return this;
            }
            public virtual Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                Destination = Path.Combine(dirType, subPath);
                return this;
            }
        }

        public virtual long Enqueue(Request request)
        {
            var id = ++_nextId;
            var looper = Phone.Current.Looper;
            var path = Path.Combine(Phone.Current.DataFolder, request.Destination ?? Path.GetFileName(request.Uri.ToString()));
            looper.OperationStarted();
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var message = new HttpRequestMessage(HttpMethod.Get, request.Uri.ToString());
                    foreach (var header in request.Headers)
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    var response = (await Http.SendAsync(message)).EnsureSuccessStatusCode();
                    File.WriteAllBytes(path, await response.Content.ReadAsByteArrayAsync());
                    // The broadcast intent carries no download id, unlike Android, which adds the
                    // id as the EXTRA_DOWNLOAD_ID extra.
                    looper.Post(() => Phone.Current.Broadcast(new Intent(ActionDownloadComplete)));
                }
                catch (Exception e)
                {
                    // A failed download shows a toast and sends no broadcast, whereas Android
                    // broadcasts ActionDownloadComplete for failed downloads as well.
                    looper.Post(() => Phone.Current.ShowToast($"download failed: {e.Message}"));
                }
                finally
                {
                    looper.OperationCompleted();
                }
            });
            return id;
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification(string text) { Text = text; }
        internal string Text { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// The id is ignored, so a repeated id adds another entry instead of updating the earlier
        /// notification as Android does.
        /// </summary>
        public virtual void Notify(int id, Notification notification) => Phone.Current.Notifications.Add(notification.Text);
    }

    [Flags] public enum PendingIntentFlags { }

    public sealed class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// All arguments are ignored and the result launches nothing, unlike Android, whose pending
        /// intent starts the given activity.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }
}
