/*
 * The app's launch screen, which signs the user in before it opens the main screen. OnCreate
 * builds the form and registers the report logger. It also routes sync progress into the progress
 * dialog, tries an automatic sign-in from stored credentials when remember-login is on, and wires
 * the buttons to HandleLogin. HandleLogin checks the input, awaits AccountService with the token
 * from the shared cancellation source, and maps each result to navigation or a message. OnPause
 * and the dialog's Back key cancel that token and replace the source. OnResume prompts for server
 * settings, or offers a demo login, when the server data is incomplete.
 */
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Core;
using Core.Repository;
using Core.Source.Common;
using System;
using Domain;
using Android.Support.V7.App;
using CommonDroid.Source.Activities;

namespace CommonDroid.Activities
{
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public sealed class LoginActivity : AppCompatActivity
    {
        private TextView _lblError;
        private Button _loginButton;
        private Button _loginButtonTSID;
        private ImageView _settingsButton;  
        private ImageView _gdprInfoButton;
        private EditText _txtUsername;
        private EditText _txtPassord;
        private ProgressDialog _pd;
        /// <summary>
        /// Shows the remember-login setting; see the Click handler and OnResume for how the two
        /// stay in step.
        /// </summary>
        private CheckBox _cbRememberLogin;
        /// <summary>
        /// Shared by the login attempts; replaced after each Cancel, so a later attempt gets a
        /// fresh token.
        /// </summary>
        private CancellationTokenSource _ctSource = new CancellationTokenSource();

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (ApplicationUtils.DeviceIsTablet())
                Window.SetSoftInputMode(SoftInput.AdjustResize);
            else
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;


            var reporting = new ReportLogger(ApplicationUtils.ReportingSystemAppId);
            try
            {
                // Any exception thrown while registering is swallowed, so the screen setup goes on
                // whether or not the logger was registered.
                Injector.Register<IReportLogger>(() => reporting, LifeStyles.Singleton);
            }
            catch
            {
            }

            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            SetContentView(Resource.Layout.RegistrationLayout);
            _loginButton = FindViewById<Button>(Resource.Id.btnLoginTCA);         
            _loginButtonTSID = FindViewById<Button>(Resource.Id.btnLoginTSID);
            _settingsButton = FindViewById<ImageView>(Resource.Id.btnSettings);
            _gdprInfoButton = FindViewById<ImageView>(Resource.Id.btnGDPR);
            _lblError = FindViewById<TextView>(Resource.Id.lblError);
            _txtUsername = FindViewById<EditText>(Resource.Id.txtUsername);
            _txtPassord = FindViewById<EditText>(Resource.Id.txtPassord);
            _cbRememberLogin = FindViewById<CheckBox>(Resource.Id.cbRememberLogin);
            _pd = new ProgressDialog(this);

            // The dialog starts with the authenticating text; the sync callback below overwrites
            // it as modules are synced.
            _pd.SetMessage(GetString(Resource.String.autenticating));
            // Because the dialog is not cancelable, Back does not dismiss it on its own; the
            // KeyPress handler below turns Back into a cancel of the running login.
            _pd.SetCancelable(false);
            _pd.KeyPress += (sender, e) =>
            {
                if (e.KeyCode == Keycode.Back)
                {
                    StopLoginTaskAndDismissDialog();
                }
            };

            var synchingString = GetString(Resource.String.synching);
            // The callback is stored on the shared CoreContext, so sync progress reports reach
            // this dialog. The text is changed inside RunOnUiThread, so the dialog is touched on
            // the UI thread whatever thread reports the module.
            CoreContext.Current.SyncModuleAction = (e) =>
            {
                RunOnUiThread(() =>
                {
                    string module;
                    switch (e)
                    {
                        case SyncModuleEnum.Appointments:
                            module = GetString(Resource.String.appointments);
                            break;
                        case SyncModuleEnum.Cases:
                            module = GetString(Resource.String.cases);
                            break;
                        case SyncModuleEnum.Resources:
                            module = GetString(Resource.String.resources);
                            break;
                        case SyncModuleEnum.Contacts:
                            module = GetString(Resource.String.contacts);
                            break;
                        default:
                            // Modules without a label here, such as the system tables, leave the
                            // text as it is.
                            return;
                    }
                    // For example, Cases gives the synching text, a space, then the cases label in
                    // lower case.
                    _pd.SetMessage(synchingString + " " + module.ToLower());
                });
            };

            // Automatic sign-in uses the first stored resource whose password is not null. It
            // passes isInitialLogin false, so HandleLogin skips the network, settings and
            // empty-field checks and does not show the dialog. HandleLogin is async void and is
            // not awaited, so OnCreate goes on wiring the form while the login runs.
            if (AppSettings.Instance.RememberLogin)
            {
                var currentResource = await RepoManager.ResourceRepo.FindAsync(r => r.Password != null, true);
                if (currentResource != null)
                {
                    HandleLogin(false, AppSettings.Instance.AuthType, currentResource.Username, currentResource.Password);
                }
            }

			_cbRememberLogin.Click += (sender, e) =>
			{
                // The handler flips the stored setting rather than reading Checked. The two match
                // only because the box is set from the setting below and again in OnResume.
                AppSettings.Instance.RememberLogin = !AppSettings.Instance.RememberLogin;
				AppSettings.Instance.Save();
			};

			_cbRememberLogin.Checked = AppSettings.Instance.RememberLogin;

			// A second lookup with the same filter, used only to prefill the username. When
			// remember-login is off or nothing is stored, the username and password come from the
			// launching intent's extras, if it carries them.
			var currentResourceTcaTsId = await RepoManager.ResourceRepo.FindAsync(r => r.Password != null, true);
			if ((currentResourceTcaTsId != null) && AppSettings.Instance.RememberLogin)
			{
				_txtUsername.Text = currentResourceTcaTsId.Username;
			}
			else if (Intent != null)
			{
				_txtUsername.Text = Intent.GetStringExtra(UIUtils.UsernameBundleKey);
				_txtPassord.Text = Intent.GetStringExtra(UIUtils.PasswordBundleKey);
			}

			// The TCA and TSID buttons differ only in the AuthType they pass; both read the
			// current field values when clicked.
			_loginButton.Click += (s, e) =>
			{
				HandleLogin(true, AuthType.TCA, _txtUsername.Text, _txtPassord.Text);
			};

         
            _loginButtonTSID.Click += (s, e) =>
            {
                HandleLogin(true, AuthType.TSID, _txtUsername.Text, _txtPassord.Text);
            };
                   

            _settingsButton.Click += (s, e) =>
            {
                StartActivity(typeof(SettingsActivity));
            };

            _txtPassord.EditorAction += (sender, e) =>
            {
                // Pressing Done on the password keyboard signs in with TCA, the same as the TCA
                // button.
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
					HandleLogin(true, AuthType.TCA, _txtUsername.Text, _txtPassord.Text);
                }
            };

            _gdprInfoButton.Click += (s, e) =>
            {
                GDPRInfoActivity.NewInstance(this);
            };
                             
        }


        /// <summary>
        /// Refreshes the checkbox, because the setting may have changed while this screen was
        /// paused. The two server checks below exclude each other: the first needs an address, the
        /// second needs none.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (_cbRememberLogin != null)
            {
                _cbRememberLogin.Checked = Core.AppSettings.Instance.RememberLogin;
            }

            // A database id of "-1" alongside a set server address shows a warning whose only
            // action opens the settings.
            if (!string.IsNullOrEmpty(Core.AppSettings.Instance.ServerAddress) && Core.AppSettings.Instance.DatabaseId == "-1")
            {
                DialogUtils.ShowDialog(this, Resource.String.serverAddressIsRequired, Resource.String.warning, true, Resource.String.settings, null, () =>
                {
                    StartActivity(typeof(SettingsActivity));
                });
            }

            if (string.IsNullOrEmpty(Core.AppSettings.Instance.ServerAddress))
            {
                // With no server address, a welcome dialog offers a demo login (DemoLogin) or the
                // settings screen.
                DialogUtils.ShowDialog(this, Resource.String.serverAddressIsRequired, Resource.String.welcome, false, Resource.String.demo, Resource.String.settings, DemoLogin, () =>
                {
                    StartActivity(typeof(SettingsActivity));
                });
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Leaving the screen, for instance to open settings, cancels any login still in
            // progress and closes the dialog.
            StopLoginTaskAndDismissDialog();
        }


        /// <summary>
        /// Only a user-started login (isInitialLogin true) runs the checks, in this order: network,
        /// server settings (which opens SettingsActivity), hiding the keyboard, and non-empty
        /// fields. Each check returns before the dialog is shown. The token is read from _ctSource
        /// at call time, so a later Stop cancels this call.
        /// </summary>
        async void HandleLogin(bool isInitialLogin, AuthType authType, string username, string password)
        {
            if (isInitialLogin)
            {
                if (!NetworkUtils.IsOnline())
                {
                    ToastUtils.ShowShort(Resource.String.networkIsRequired);
                    return;
                }

                if (!AppSettings.Instance.HasServerSettings())
                {
                    StartActivity(typeof(SettingsActivity));
                    return;
                }

                ApplicationUtils.HideKeyboard(this);

                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    ToastUtils.ShowShort(Resource.String.usernameAndPassswordFieldsRequired);
                    return;
                }

                _pd.Show();
            }

            // Both the automatic and the manual paths end here; the result decides the navigation
            // or message.
            var result = await AccountService.Instance.Login(_ctSource.Token, isInitialLogin, authType, username, password);

            switch (result)
            {
                case LoginResultEnum.Success:
                    // Success leaves the dialog showing and goes straight on to MainActivity,
                    // which finishes this activity.
                    StartMainActivity();
                    break;

                case LoginResultEnum.WrongLogin:
                    _pd.Dismiss();
                    _lblError.Text = GetString(Resource.String.wrongUsernameOrPassword);
                    ToastUtils.ShowShort(Resource.String.wrongUsernameOrPassword);
                    break;

                case LoginResultEnum.Error:
                    _pd.Dismiss();
                    ToastUtils.ShowShort(Resource.String.error);
                    break;

                case LoginResultEnum.NoData:
                    _pd.Dismiss();
                    // The no-data message appears only for a manual login; after an automatic
                    // login the dialog is simply dismissed. The text depends on the application
                    // type.
                    if (isInitialLogin)
                    {
                        int stringRes = CoreContext.Current.ApplicationType == Domain.ApplicationType.Native_DallaTec ?
                                        Resource.String.noDefaultDataDallatec : Resource.String.noDefaultDataFinance;
                        ToastUtils.ShowShort(stringRes);
                    }
                    break;

                case LoginResultEnum.LimitOfAccessReached:
                    _pd.Dismiss();
                    // The limit string is used as a format pattern, and
                    // CoreContext.Current.MaxAllowedLogins fills its first placeholder.
                    string toastMessage = string.Format(GetString(Resource.String.limitOfLogins), CoreContext.Current.MaxAllowedLogins);
                    ToastUtils.ShowShort(toastMessage);
                    break;

                case LoginResultEnum.ChangeUserAct:
                    _pd.Dismiss();
                    // The typed username and password are passed on to the logout dialog, so the
                    // user can change user with the same credentials.
                    UIUtils.LogoutWithDialog(this, true, Resource.String.changeUserMessage, true, username, password);
                    break;
            }
        }

        void StartMainActivity()
        {
            ApplicationUtils.HideKeyboard(this);
            StartActivity(typeof(MainActivity));
            // Finish takes this activity off the back stack, so Back from the main screen does not
            // come back to the login form.
            Finish();
        }

        void StopLoginTaskAndDismissDialog()
        {
            if (_pd != null && _pd.IsShowing)
            {
                _pd.Dismiss();
            }

            // Calls already awaiting keep the old token, which is now cancelled. The new source
            // gives the next attempt a token that is not cancelled.
            _ctSource.Cancel();
            _ctSource = new CancellationTokenSource();
        }


        private void DemoLogin()
        {
            // The key of the default credentials is used as the username and the value as the
            // password. The demo login goes through the full set of manual-login checks.
            var cred = CoreContext.Current.DefaultUserCredentials;
            HandleLogin(true, AuthType.TCA, cred.Key, cred.Value);
        }

        private void OpenSystemSettings()
        {
            StartActivityForResult(new Android.Content.Intent(Android.Provider.Settings.ActionSettings), 0);
        }

        private void OpenSettings()
        {
            StartActivity(typeof(SettingsActivity));
        }
    }
}
