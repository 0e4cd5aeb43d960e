// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V4.App.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Support.V4.App
{
    using Android.OS;
    using Android.Views;

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity => null;
        public Bundle Arguments { get; set; }
        public FragmentManager ChildFragmentManager => null;
        public Android.Content.Res.Resources Resources => null;
        public virtual View View => null;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnDestroyView() { }
        [Obsolete] public virtual void OnAttach(Android.App.Activity activity) { }

        public string GetString(int resId) => null;
        public virtual void StartActivity(Android.Content.Intent intent) { }
    }

    public class DialogFragment : Fragment
    {
        public virtual Android.App.Dialog Dialog => null;
        public virtual void Show(FragmentManager manager, string tag) { }
        public virtual int Show(FragmentTransaction transaction, string tag) => 0;
        public virtual void Dismiss() { }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public virtual FragmentManager SupportFragmentManager => null;
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        public abstract FragmentTransaction BeginTransaction();
        public abstract Fragment FindFragmentByTag(string tag);
        public abstract void PopBackStack();
        public abstract int BackStackEntryCount { get; }
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Remove(Fragment fragment);
        public abstract FragmentTransaction AddToBackStack(string name);
        public abstract FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit);
        public abstract int Commit();
    }

    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) { }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Android.Content.Context context) { }
            public virtual Builder SetContentTitle(string title) => this;
            public virtual Builder SetContentText(string text) => this;
            public virtual Builder SetSmallIcon(int icon) => this;
            public virtual Builder SetContentIntent(Android.App.PendingIntent intent) => this;
            public virtual Builder SetAutoCancel(bool autoCancel) => this;
            public virtual Android.App.Notification Build() => null;
        }
    }
}
