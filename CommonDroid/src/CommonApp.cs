/*
 * Abstract Android application base that sets up shared services at process start. OnCreate
 * publishes the context and reporting id, then initializes CoreContext with the app type, the
 * documents folder and the Android ID. It goes on to register the registry and settings, install
 * certificate validation and subscribe to session expiry, which reopens the login screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using CommonDroid.Utils;
using CommonDroid.Activities;
using Core;
using Core.Repository;
using Domain;
using Android.Content;
using System.Security.Cryptography.X509Certificates;
using Core.Common;

namespace CommonDroid
{
    /// <summary>
    /// Use this class as your main application. Configure any aditional per-app setting you may need
    /// </summary>
    public abstract class CommonApp : Application
    {
        /// <summary>
        /// The application type
        /// </summary>
        protected abstract ApplicationType ApplicationType { get; }

        /// <summary>
        /// The MOBILE CENTER app id for crash reporting
        /// </summary>
        protected abstract string ReportingSystemAppId { get; }

        protected CommonApp(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            ApplicationUtils.Context = this;
            ApplicationUtils.ReportingSystemAppId = ReportingSystemAppId;

            // The third argument is this device's Android ID, read from the secure settings
            // through the content resolver.
            CoreContext.Current.Initialize(
                ApplicationType,
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                global::Android.Provider.Settings.Secure.GetString(ContentResolver, global::Android.Provider.Settings.Secure.AndroidId)
            );
            Injector.Register<AbstractRegistry, global::CommonDroid.Utils.Registry>(() => new global::CommonDroid.Utils.Registry(Android.App.Application.Context, null), LifeStyles.Singleton);
            AppSettings.LegacySettings = AndroidSettings.GetInstance();
            
            HttpUtils.AcceptValidCertificatesOnly();
           
            
            CoreContext.Current.OnSessionExpired += OnSessionExpired;
        }
        public void OnSessionExpired()
        {
            Intent intent = new Intent(Application.Context.ApplicationContext, typeof(LoginActivity));
            // NewTask is needed to start an activity from the application context, and ClearTask
            // removes the existing screens so Back cannot return to them.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(intent);
            try
            {
                // The toast is posted to the main looper one second later, so it can be raised
                // from any thread and shows after the login screen opens; any failure here is
                // ignored.
                new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() => Android.Widget.Toast.MakeText(Android.App.Application.Context.ApplicationContext, 
                    CommonDroid.Resource.String.session_expired_error_message, Android.Widget.ToastLength.Long)?.Show(), 1000);
            }
            catch (Exception)
            {
            }
        }
    }
}
