/*
 * Screen-level helpers for logging out to the login screen, downloading a document through the
 * system download manager, warning when the network is missing, opening the resource picker and
 * finishing a pull-to-refresh sync. Logout removes the stored user when asked, turns off
 * remembered login and starts the login activity as a fresh task. A download registers a
 * DownloadBroadCastReceiver. When the completion broadcast arrives, that receiver opens the
 * downloads list, posts a notification and unregisters itself.
 */
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using CommonDroid.Activities;
using Core;
using Core.Repository;
using Core.SAL;
using Domain;
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using Core.Extensions;
using Core.Utils;
using Environment = Android.OS.Environment;

namespace CommonDroid.Utils
{
    public static class UIUtils
    {
        /// <summary>
        /// Intent extra keys under which Logout passes credentials to LoginActivity.
        /// </summary>
        public const string UsernameBundleKey = "username_bundle_key";
        public const string PasswordBundleKey = "password_bundle_key";

        #region Members

        private static bool displayingNetworkRequiredDialog = false;

        #endregion
        #region Methods

        public static void LogoutWithDialog(Activity context, bool retainServerAddress, int logoutMessageId, bool resetUser = false, string username = null, string password = null)
        {
            // The confirmation is not modal. Only Yes calls Logout, and No just closes the dialog.
            DialogUtils.ShowDialog(context, logoutMessageId, null, false, Resource.String.yes, Resource.String.no,
                () => Logout(context, retainServerAddress, resetUser, username, password));
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it. The login activity starts
        /// only after the current user has been removed.
        /// </summary>
        public static async void Logout(Activity context, bool retainServerAddress, bool resetUser = false, string username = null, string password = null)
        {
            if (resetUser)
                await RepoManager.ResourceRepo.RemoveCurrentUser(retainServerAddress);

            var intent = new Intent(context, typeof(LoginActivity));
            // Credentials are passed on only when the user was reset and both values are
            // non-empty.
            if (resetUser && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                intent.PutExtra(UsernameBundleKey, username);
                intent.PutExtra(PasswordBundleKey, password);
            }

            // RememberLogin is cleared and saved on every logout, whether or not the user was
            // reset.
            AppSettings.Instance.RememberLogin = false;
            AppSettings.Instance.Save();

            // ClearTask together with NewTask removes the existing activities, so the login screen
            // becomes the only one and back cannot return here.
            intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);

            context.StartActivity(intent);
            context.Finish();  
        }

        public static void DownloadDocument(this Context ctx, Document document)
        {
            // Without storage permission, the method asks for it and returns. The user must start
            // the download again after granting it.
            if(ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                Toast.MakeText(ctx, Resource.String.validationStoragePermission, ToastLength.Long).Show();
                // This cast requires ctx to be an Activity.
                ActivityCompat.RequestPermissions((Activity)ctx, new[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
                return;
            }

            // The confirmation dialog is modal, so only OK or Cancel closes it.
            DialogUtils.ShowDialog(ctx, Resource.String.downloadMsg, null, true, Resource.String.ok, Resource.String.cancel,
                () =>
                {
                    DownloadManager dm = (DownloadManager)ctx.GetSystemService(Context.DownloadService);

                    // The repository supplies the download URL and the Authorization header value.
                    // The file is saved under the document's name in the public Downloads folder.
                    var request = new DownloadManager.Request(Android.Net.Uri.Parse(RepoManager.DocumentRepo.DownloadPath(document)));
                    request.AddRequestHeader("Authorization", RepoManager.DocumentRepo.DownloadAuthorization());
                    request.SetTitle(document.Name);
                    request.SetDestinationInExternalPublicDir(Environment.DirectoryDownloads, document.Name);

                    dm.Enqueue(request);

                    // A new receiver is registered for each download, and it unregisters itself in
                    // OnReceive.
                    ctx.RegisterReceiver(new DownloadBroadCastReceiver(dm, ctx), new IntentFilter(DownloadManager.ActionDownloadComplete));

                    Toast.MakeText(ctx, Resource.String.downloadStartedMsg, ToastLength.Long).Show();
                });
        }

        public static void NetworkRequiredDialog(Activity activity)
        {
            // A static flag stops several network dialogs from stacking. Both of the modal
            // dialog's buttons (Settings, Cancel) reset it.
            if (displayingNetworkRequiredDialog)
                return;

            displayingNetworkRequiredDialog = true;
            DialogUtils.ShowDialog(activity, Resource.String.networkRequired, Resource.String.noNetwork
                , true, Resource.String.settings, Resource.String.cancel,
                () => { displayingNetworkRequiredDialog = false; activity.StartActivityForResult(new Intent(Settings.ActionSettings), 0); },
                () => displayingNetworkRequiredDialog = false,
                () => displayingNetworkRequiredDialog = false);
        }

        public static void ShowResourcesSelector(FragmentActivity ctx, List<KeyValuePair<Domain.Resource, bool>> resources, Action<IList<KeyValuePair<Domain.Resource, bool>>> onResourcesSelected)
        {
            var title = ApplicationUtils.Context.GetString(Resource.String.changeResources);

            var fragment = new DialogUtils.CheckBoxListViewDialogFragment<Domain.Resource>(ctx, resources, false, false, true, title, item => item.ToString(), onResourcesSelected);
            DialogUtils.ShowFragmentDialog(fragment, ctx, DialogUtils.ResourceFragmentTag);
        }

        /// <summary>
        /// Used as a SwipeRefreshLayout refresh handler, and sender must be that layout.
        /// </summary>
        public static async void Swipe_RefreshListener(object sender, SyncModuleEnum syncModule, Action afterSyncDataCode, Action onError = null)
        {
            var widget = (SwipeRefreshLayout)sender;

            var result = await SyncManager.SynchronizeAsync(false, syncModule);
            // A network failure and an exception each show their own toast and call onError if one
            // is given. Any other result counts as success and runs afterSyncDataCode.
            if (result == LoginResultEnum.SyncFailedForNetworkError)
            {
                Toast.MakeText(widget.Context, Resource.String.checkconnectivity, ToastLength.Long).Show();
                if (onError != null) onError();
            }
            else if (result == LoginResultEnum.SyncFailedForException)
            {
                Toast.MakeText(widget.Context, Resource.String.unhandlerException, ToastLength.Long).Show();
                if (onError != null) onError();
            }
            else
            {
                afterSyncDataCode();
            }

            // The refresh spinner is stopped after whichever branch ran.
            widget.Refreshing = false;
        }


        #endregion
    }

    /// <summary>
    /// Acts on the first download-complete broadcast it receives. It opens the system downloads
    /// list, shows a notification and unregisters itself through the context it was registered on.
    /// </summary>
    class DownloadBroadCastReceiver : BroadcastReceiver
    {

        private readonly DownloadManager _dm;
        private readonly Context _ctx;

        public DownloadBroadCastReceiver(DownloadManager dm, Context ctx)
        {
            _dm = dm;
            _ctx = ctx;
        }
        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            if (DownloadManager.ActionDownloadComplete == action)
            {
                Intent viewIntent = new Intent(DownloadManager.ActionViewDownloads);
                context.StartActivity(viewIntent);

                var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                var notificationBuilder = new NotificationCompat.Builder(context).SetContentTitle(context.GetString(Resource.String.downloadCompleted))
                                                .SetContentText(context.GetString(Resource.String.downloadClickToOpen))
                                                .SetSmallIcon(global::Android.Resource.Drawable.StatSysDownload)
                                                .SetContentIntent(PendingIntent.GetActivity(context, 0, new Intent(DownloadManager.ActionViewDownloads), 0))
                                                .SetAutoCancel(true);

                // Notification id 0 means a later completion replaces this notification instead of
                // adding another.
                notificationManager.Notify(0, notificationBuilder.Build());

                // Unregistering through _ctx matches the RegisterReceiver call in
                // DownloadDocument, so each receiver handles a single completion.
                _ctx.UnregisterReceiver(this);
            }
        }
    }
}
