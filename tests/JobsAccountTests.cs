/*
 * Drives the Android app on a simulated phone through text commands such as type, tap, button,
 * menu, nav, row, pick, back and refresh, against the replacement server. The assertions look at
 * the current activity, the toasts, the open dialog, the rendered screen text, the stored settings
 * and the server's store. Small helpers store the server address before logging in, restart the
 * process on the same data folder, and read the sync flag that the settings screen leaves for the
 * next login.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Android.Device;
using CommonDroid.Activities;
using CommonDroid.Source.Activities;
using Core;
using Core.Repository;
using Server;
using Resource = CommonDroid.Resource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Log in, settings, GDPR and session expiry (J2–J16) on the device against the replacement
    /// server, done as a user does them.
    /// </summary>
    public class JobsAccountTests : IDisposable
    {
        private readonly AppSession _session = new AppSession(login: false);
        /// <summary>
        /// Set only by Restart and disposed before the session, because by then Restart has already
        /// disposed the session's first phone.
        /// </summary>
        private Phone _restarted;

        public void Dispose()
        {
            _restarted?.Dispose();
            _session.Dispose();
        }

        /// <summary>
        /// Texts are looked up through the current activity's resources, so the assertions follow
        /// the app's strings rather than literals.
        /// </summary>
        private string S(int id) => _session.Phone.Activity.GetString(id);

        /// <summary>
        /// The address must be stored before logging in; the returned value is the screen text
        /// after the attempt, which callers use to check the error label.
        /// </summary>
        private string LogIn(string username = "Avvocato", string password = "DEFAULT_PASSWORD")
        {
            _session.SetServerAddress();
            return _session.LogIn(username, password);
        }

        /// <summary>The app's process ends and starts again on the same data folder.</summary>
        private Phone Restart()
        {
            // The folder is read before the phone is disposed, and the static Mapper is reset so
            // the new start can configure it again. The new phone then runs the app's assembly on
            // the same files, as a process restart would.
            var folder = _session.Phone.DataFolder;
            _session.Phone.Dispose();
            AutoMapper.Mapper.Reset();
            return _restarted = Phone.Start(folder, typeof(aldaVik.DallaTecApp).Assembly);
        }

        /// <summary>
        /// Reads the flag that StoreFlag writes, or None when the key has never been stored.
        /// </summary>
        private static AppSettingsValidationError SyncFlag =>
            CoreContext.Current.Registry.Read(AppSettings.SettingsFlagKey, AppSettingsValidationError.None);

        [Fact]
        public async Task J2_LogInWithTheKeyboardsDoneSyncsAndShowsTheUserInTheDrawer()
        {
            _session.SetServerAddress();

            // The keyboard's done action on the password field is enough to log in.
            _session.Run("type txtUsername Avvocato", "type txtPassord DEFAULT_PASSWORD", "done txtPassord");

            Assert.IsType<MainActivity>(_session.Phone.Activity);
            Assert.Contains("lblUserName \"(AVV)  Mario Rossi\"", _session.Run("nav"));
            Assert.Equal("Avvocato", (await RepoManager.ResourceRepo.GetUserAsync()).Username);
            Assert.NotEmpty(await RepoManager.AppointmentRepo.GetAllAsync());
            // After login and sync, the server is expected to hold no session for the user with id
            // 12; the store is read under its lock.
            lock (_session.Server.Store)
                Assert.DoesNotContain(_session.Server.Store.Sessions.Values, s => s.UserId == 12);
        }

        [Fact]
        public void J2_WrongPasswordShowsTheErrorLabelAndToast()
        {
            // A wrong password shows the same message in the error label and in a toast, and
            // leaves no dialog open.
            var screen = LogIn(password: "sbagliata");

            Assert.IsType<LoginActivity>(_session.Phone.Activity);
            Assert.Contains($"lblError \"{S(Resource.String.wrongUsernameOrPassword)}\"", screen);
            Assert.Equal(S(Resource.String.wrongUsernameOrPassword), _session.Phone.Toasts.Last());
            Assert.Null(_session.Phone.Dialog);
        }

        [Fact]
        public void J2_EmptyFieldAsksForUsernameAndPassword()
        {
            LogIn(password: "");

            Assert.IsType<LoginActivity>(_session.Phone.Activity);
            Assert.Equal(S(Resource.String.usernameAndPassswordFieldsRequired), _session.Phone.Toasts.Last());
        }

        [Fact]
        public void J2_LoginLimitToastsTheServersNumber()
        {
            // This account hits the server's login limit, and the toast formats the limit string
            // with 2.
            LogIn("Praticante", "praticante");

            Assert.IsType<LoginActivity>(_session.Phone.Activity);
            Assert.Equal(string.Format(S(Resource.String.limitOfLogins), 2), _session.Phone.Toasts.Last());
            Assert.Null(_session.Phone.Dialog);
        }

        [Fact]
        public void J2_UnreachableServerReportsAnErrorAndClosesTheProgress()
        {
            _session.SetServerAddress();
            // Stopping the server after its address is stored makes the request fail; the generic
            // error toast appears and the progress dialog is closed.
            _session.Server.Dispose();

            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");

            Assert.IsType<LoginActivity>(_session.Phone.Activity);
            Assert.Equal(S(Resource.String.error), _session.Phone.Toasts.Last());
            Assert.Null(_session.Phone.Dialog);
        }

        [Fact]
        public void J3_LogInWithTsidUsesTheTsidAuthType()
        {
            _session.SetServerAddress();

            _session.Run("type txtUsername Avvocato", "type txtPassord DEFAULT_PASSWORD", "tap btnLoginTSID");

            Assert.IsType<MainActivity>(_session.Phone.Activity);
            // The TSID button is expected to store AuthType.TSID in the settings.
            Assert.Equal(AuthType.TSID, AppSettings.Instance.AuthType);
        }

        [Fact]
        public void J4_RememberedUserIsLoggedInAtTheNextStart()
        {
            _session.SetServerAddress();
            _session.Run("tap cbRememberLogin");
            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");

            // With remember-me ticked, the restarted process goes straight to the main screen
            // without errors.
            var phone = Restart();

            Assert.IsType<MainActivity>(phone.Activity);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void J5_RememberMeIsStoredAndShownAgain()
        {
            _session.SetServerAddress();

            // The checkbox is stored as soon as it is tapped and shown ticked after a restart, and
            // unticking it on the restarted phone clears it.
            _session.Run("tap cbRememberLogin");
            Assert.True(AppSettings.Instance.RememberLogin);
            Assert.Contains("cbRememberLogin [x]", Restart().Screen());

            _restarted.Run("tap cbRememberLogin");
            Assert.False(AppSettings.Instance.RememberLogin);
        }

        [Fact]
        public async Task J6_DemoLogsInOnTheDemoServer()
        {
            // The demo uses a TLS server, so its certificate is added to the current user's root
            // store only for the tap on the dialog's positive button, and is removed in finally
            // even if the tap throws.
            using var demo = ReplacementServer.Start(tls: true);
            var certificate = X509Certificate2.CreateFromPem(File.ReadAllText(demo.CertificateFile));
            using var trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            trusted.Open(OpenFlags.ReadWrite);
            trusted.Add(certificate);
            try
            {
                _session.Run("button positive");
            }
            finally
            {
                trusted.Remove(certificate);
            }

            Assert.IsType<MainActivity>(_session.Phone.Activity);
            // The demo login stores DemoHost as the server address.
            Assert.Equal(ReplacementServer.DemoHost, AppSettings.Instance.ServerAddress);
            Assert.Equal("Avvocato", (await RepoManager.ResourceRepo.GetUserAsync()).Username);
        }

        [Fact]
        public async Task J7_AnotherUserIsSwitchedToAfterConfirmingAndLogsInPrefilled()
        {
            LogIn();
            // Logging out from settings and confirming keeps the stored user, so logging in as a
            // different user first asks to change user.
            _session.Run("nav", "menu nav_settings", "tap pref_logout", "button positive");

            var screen = _session.LogIn("Segreteria", "DEFAULT_PASSWORD");
            Assert.Contains(S(Resource.String.changeUserMessage), screen);
            _session.Run("button positive");

            // Confirming the change removes the stored user; the next dialog and the save lead to
            // a login screen with the new username filled in.
            Assert.Null(await RepoManager.ResourceRepo.GetUserAsync());
            screen = _session.Run("button positive", "menu saveOption");
            Assert.Contains("txtUsername \"Segreteria\"", screen);
            _session.Run("tap btnLoginTCA");
            Assert.Contains("lblUserName \"(SEG)  Giulia Verdi\"", _session.Run("nav"));
        }

        [Fact]
        public void J8_GdprInformationOpensAndGoesBack()
        {
            _session.SetServerAddress();

            // The GDPR button opens its information screen, and home returns to the login screen.
            Assert.Contains(S(Resource.String.GDPRInfo_Activity_Title), _session.Run("tap btnGDPR"));
            Assert.IsType<GDPRInfoActivity>(_session.Phone.Activity);

            _session.Run("menu home");
            Assert.IsType<LoginActivity>(_session.Phone.Activity);
        }

        [Fact]
        public void J9_SettingsOpenFromTheGearAndTheDrawer()
        {
            _session.SetServerAddress();
            // Before login, settings open from the gear button; after login they open from the
            // drawer, and the address preference shows the server's base URL as its summary.
            Assert.Contains("pref_server_address", _session.Run("tap btnSettings"));
            _session.Run("menu home");
            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");

            var screen = _session.Run("nav", "menu nav_settings");

            Assert.IsType<SettingsActivity>(_session.Phone.Activity);
            Assert.Contains($"pref_server_address \"{S(Resource.String.serverPreferences_title)}\" summary=\"{_session.Server.BaseUrl}\"", screen);
            _session.Run("menu home");
            Assert.IsType<MainActivity>(_session.Phone.Activity);
        }

        [Fact]
        public async Task J10_DatabaseIsChangedAfterLoggingOutTheStoredUser()
        {
            LogIn();

            // Changing the database requires a logout; confirming removes the stored user but
            // keeps the server address.
            var screen = _session.Run("nav", "menu nav_settings", "tap pref_database_id");
            Assert.Contains(S(Resource.String.RequiredLogoutToModifyConnection), screen);
            _session.Run("button positive");

            Assert.Null(await RepoManager.ResourceRepo.GetUserAsync());
            Assert.Equal(_session.Server.BaseUrl, AppSettings.Instance.ServerAddress);
            // The id is then typed as 2 in its input and saved, and the next login still reaches
            // the main screen.
            _session.Run("button positive", "tap pref_database_id", "type - 2", "button positive", "menu saveOption");
            Assert.Equal("2", AppSettings.Instance.DatabaseId);
            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");
            Assert.IsType<MainActivity>(_session.Phone.Activity);
        }

        [Fact]
        public void J10_InvalidServerAddressIsRefusedOnSave()
        {
            // The negative button of the first dialog opens settings; an invalid address typed
            // there is refused on save, settings stay open, and no address is stored.
            var screen = _session.Run("button negative", "tap pref_server_address", "type - non valido", "button positive", "menu saveOption");

            Assert.Contains(S(Resource.String.InvalidServerAddress), screen);
            Assert.IsType<SettingsActivity>(_session.Phone.Activity);
            Assert.True(string.IsNullOrEmpty(AppSettings.Instance.ServerAddress));
        }

        [Fact]
        public void J10_BackClosesTheAddressInputAndTheLogoutQuestion()
        {
            // Back closes the address input with no dialog left, and later closes the logout
            // question while staying in settings.
            _session.Run("button negative", "tap pref_server_address", "back");
            Assert.Null(_session.Phone.Dialog);

            _session.Run("menu home");
            LogIn();
            _session.Run("nav", "menu nav_settings", "tap pref_logout", "back");

            Assert.Null(_session.Phone.Dialog);
            Assert.IsType<SettingsActivity>(_session.Phone.Activity);
        }

        [Fact]
        public void J11_SyncOptionsThatNeedNoResyncAreStoredOnSave()
        {
            LogIn();

            // Remember-password and enabling contact sync are stored on save, the app returns to
            // the main screen, and no sync flag is left.
            _session.Run("nav", "menu nav_settings", "tap pref_remember_password", "tap pref_contacts_sync_enabled", "menu saveOption");

            Assert.IsType<MainActivity>(_session.Phone.Activity);
            Assert.True(AppSettings.Instance.RememberLogin);
            Assert.True(AppSettings.Instance.ContactSyncEnabled);
            Assert.Equal(AppSettingsValidationError.None, SyncFlag);
        }

        [Fact]
        public void J12_ChosenResourcesArePulledAtTheNextLogin()
        {
            LogIn();
            var screen = _session.Run("nav", "menu nav_settings", "tap pref_resources_to_sync");
            // The picker shows a resource unticked and leaves out the logged-in user.
            Assert.Contains("cb_text [ ] \"(ANN)  Anna Neri\"", screen);
            Assert.DoesNotContain("Mario Rossi", screen);

            screen = _session.Run("row 2");
            Assert.Contains("cb_text [x] \"(ANN)  Anna Neri\"", screen);
            // Confirming the picker and the save prompt stores resource 15 as pending and flags an
            // appointments sync.
            _session.Run("tap dialog_ok_Btn", "menu saveOption", "button positive");
            Assert.Equal(new[] { 15 }, AppSettings.Instance.AppointmentPendingResources);
            Assert.Equal(AppSettingsValidationError.AppointmentsSyncRequired, SyncFlag);

            // The next login syncs the pending resource: it moves into the enabled list, the
            // pending list empties, and the flag is cleared.
            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");

            Assert.IsType<MainActivity>(_session.Phone.Activity);
            Assert.Equal(new[] { 15 }, AppSettings.Instance.AppointmentEnabledResources);
            Assert.Empty(AppSettings.Instance.AppointmentPendingResources);
            Assert.Equal(AppSettingsValidationError.None, SyncFlag);
        }

        [Fact]
        public async Task J13_SavingAChangeThatNeedsAResyncStoresItAndLogsOut()
        {
            LogIn();

            // Enabling contact sync and picking the entry at index 1 changes the type's summary;
            // saving then asks for confirmation because a resync is needed.
            var screen = _session.Run("nav", "menu nav_settings", "tap pref_contacts_sync_enabled", "tap pref_contacts_sync_type", "pick 1");
            Assert.Contains($"summary=\"{S(Resource.String.contactNativeSourceBoth)}\"", screen);
            screen = _session.Run("menu saveOption");
            Assert.Contains(S(Resource.String.dialogSavePrompt), screen);
            _session.Run("button positive");

            // Confirming stores ServerReadOnly with a contacts sync flag and logs out; a contact
            // added on the server after that must appear locally after the next login, which also
            // clears the flag.
            Assert.IsType<LoginActivity>(_session.Phone.Activity);
            Assert.Equal(ContactSyncType.ServerReadOnly, AppSettings.Instance.ContactSyncType);
            Assert.Equal(AppSettingsValidationError.ContactsSyncRequired, SyncFlag);
            lock (_session.Server.Store)
                _session.Server.Store.SaveContact(new ContactDto { Cognome = "Gallo", Nome = "Sara", PersonaFisica = "S" });

            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");

            Assert.IsType<MainActivity>(_session.Phone.Activity);
            Assert.Contains(await RepoManager.ContactRepo.GetAllAsync(), c => c.LastName == "Gallo");
            Assert.Equal(AppSettingsValidationError.None, SyncFlag);
        }

        [Fact]
        public async Task J14_LogoutReturnsToTheLoginScreenWithRememberMeOff()
        {
            _session.SetServerAddress();
            _session.Run("tap cbRememberLogin");
            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");

            var screen = _session.Run("nav", "menu nav_settings", "tap pref_logout");
            Assert.Contains(S(Resource.String.logoutFromApplicationMessage), screen);
            // Logging out unticks remember-me but keeps the stored user.
            screen = _session.Run("button positive");

            Assert.IsType<LoginActivity>(_session.Phone.Activity);
            Assert.Contains("cbRememberLogin [ ]", screen);
            Assert.False(AppSettings.Instance.RememberLogin);
            Assert.Equal("Avvocato", (await RepoManager.ResourceRepo.GetUserAsync()).Username);
        }

        [Fact]
        public void J15_ExpiredSessionReturnsToTheLoginScreenWithTheNotice()
        {
            LogIn();
            // After the password is changed on the server, a refresh gesture is expected to end
            // the session, returning to the login screen with the expired notice and remember-me
            // off.
            lock (_session.Server.Store)
                _session.Server.Store.Users.Single(u => u.Username == "Avvocato").Password = "cambiata";

            _session.Run("refresh srl_parent");

            Assert.IsType<LoginActivity>(_session.Phone.Activity);
            Assert.Equal(S(Resource.String.session_expired_error_message), _session.Phone.Toasts.Last());
            Assert.False(AppSettings.Instance.RememberLogin);
        }

        [Fact]
        public void J16_AnUnexpectedAnswerIsReportedToTheCrashReporting()
        {
            // A web server that is not the app's: its answer is no JSON the login can read.
            _session.Run("button negative", "tap pref_server_address", "type - " + _session.Server.BaseUrl + "/altro",
                "button positive", "menu saveOption");

            // Logging in against that address toasts the generic error and writes an exception
            // line to analytics.log in the data folder.
            _session.LogIn("Avvocato", "DEFAULT_PASSWORD");

            Assert.Equal(S(Resource.String.error), _session.Phone.Toasts.Last());
            Assert.Contains("Exception: ", File.ReadAllText(Path.Combine(_session.Phone.DataFolder, "analytics.log")));
        }
    }
}
