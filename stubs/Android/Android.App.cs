// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.App.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.App
{
    using Android.Content;
    using Android.OS;
    using Android.Views;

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
        public static Context Context => null;
        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        public virtual Window Window => null;
        public virtual Intent Intent { get; set; }
        public virtual Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }
        public virtual FragmentManager FragmentManager => null;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void SetContentView(int layoutResID) { }
        public T FindViewById<T>(int id) where T : View => null;
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void RunOnUiThread(Action action) { }
        public virtual void Finish() { }
        public virtual void StartActivityForResult(Intent intent, int requestCode) { }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity => null;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        [Obsolete] public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void SetHasOptionsMenu(bool hasMenu) { }
        public string GetString(int resId) => null;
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

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        /*internal*/ public Dialog(Context context) { }
        public event EventHandler CancelEvent;
        public event EventHandler<DialogKeyEventArgs> KeyPress;
        public virtual Window Window => null;
        public bool IsShowing => false;
        public virtual void Show() { }
        public virtual void Dismiss() { }
        public virtual void SetCancelable(bool flag) { }
        public void SetTitle(string title) { }
    }

    public class AlertDialog : Dialog
    {
        /*internal*/ protected AlertDialog(Context context) : base(context) { }
        public void SetMessage(string message) { }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context) { }
        public class DateSetEventArgs : EventArgs
        {
            public DateTime Date { get; }
        }
        public virtual Android.Widget.DatePicker DatePicker => null;
    }

    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context) { }
        public class TimeSetEventArgs : EventArgs
        {
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ActionViewDownloads = "android.intent.action.VIEW_DOWNLOADS";

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) { }
            public virtual Request SetTitle(string title) => this;
            public virtual Request SetDestinationInExternalPublicDir(string dirType, string subPath) => this;
        }

        public virtual long Enqueue(Request request) => 0;
    }

    public class Notification : Java.Lang.Object { }

    public class NotificationManager : Java.Lang.Object
    {
        public virtual void Notify(int id, Notification notification) { }
    }

    [Flags] public enum PendingIntentFlags { }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => null;
    }
}
