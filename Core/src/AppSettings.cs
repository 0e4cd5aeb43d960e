using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Common;
using Core.Repository;
using Core.SAL;
using Domain;

namespace Core
{
    public class AppSettings
    {
        public const string SettingsFlagKey = "app_settings_flag_key";
        public const string DefaultDatabaseId = "1";

        private const string AppSettingsKey = "app_settings_key";
        private static AppSettings _instance;

        // Global
        public DateTime InitialSyncDate { get; set; }
        public bool RememberLogin { get; set; }
        public string ServerAddress { get; set; }
        public string DatabaseId { get; set; }

        // Contacts
        public bool ContactSyncEnabled { get; set; }
        public DateTime ContactSyncDate { get; set; }
        public string ContactIndexKeys { get; set; }
        public ContactSyncType ContactSyncType { get; set; }
        public Permission ContactsModulePermission { get; set; }

        // Appointments
        public Permission AppointmentsModulePermission { get; set; }
        public Permission DocumentsModulePermission { get; set; }
        public Permission CasesModulePermission { get; set; }

        /// <summary>
        /// Tells wheter the app must sync the appointments or not
        /// </summary>
        public bool AppointmentSyncEnabled { get; set; }
        public DateTime AppointmentSyncDate { get; set; }
        public List<int> AppointmentEnabledResources { get; set; }
        public List<int> AppointmentPendingResources { get; set; }
        public DateTime FolderSyncDate { get; set; }
        public bool JudicialDataAccess { get; set; }
        public bool AppointmentCostsMigrationCompleted { get; set; }

        /// <summary>
        /// True while either contact or appointment sync has never completed, that is while its
        /// date is still DateTime.MinValue.
        /// </summary>
        public bool FirstLogin { get { return ContactSyncDate == DateTime.MinValue || AppointmentSyncDate == DateTime.MinValue; } }
        
        private static AbstractRegistry Registry 
        { 
            get 
            { 
                return CoreContext.Current.Registry; 
            } 
        }

        public bool AnyModulesEnabled 
        {
            get
            {
                // HasFlag throws if a permission is null-boxed; with the defaults of int.MaxValue
                // every flag is set.
                return ContactsModulePermission.HasFlag(Permission.Access) || AppointmentsModulePermission.HasFlag(Permission.Access)
                    || DocumentsModulePermission.HasFlag(Permission.Access) || CasesModulePermission.HasFlag(Permission.Access);
            }
        }

        public AuthType AuthType { get; set; }

        public static AppSettings Instance
        {
            get
            {
                // Lazily loaded from the registry; Refresh clears it so the next access reads
                // storage again.
                if (_instance == null)
                    _instance = Read();

                return _instance;
            }
        }

        protected AppSettings()
        {
            Reset();
        }

        public void Refresh()
        {
            _instance = null;
        }

        private static AppSettings Read()
        {
            // When nothing is stored, defaults are built and migrated from LegacySettings if
            // present.
            return Registry.Read<AppSettings>(AppSettingsKey, null) ?? DefaultInstance();
        }

        public void Save()
        {
            // Appointment sync is forced on while a first sync is still pending, whatever the user
            // chose.
            AppointmentSyncEnabled |= FirstLogin;

            // An empty DatabaseId is never stored; it falls back to "1".
            if (string.IsNullOrEmpty(DatabaseId))
                DatabaseId = DefaultDatabaseId;

            Registry.Store(AppSettingsKey, this);
        }

        public void Reset(bool saveChanges = false, bool resetDatabaseId = true)
        {
            // The initial sync window starts on the first day of the month two months back; in May
            // it is 1 March.
            var date = DateTime.Now.AddMonths(-2);
            InitialSyncDate = new DateTime(date.Year, date.Month, 1);
            RememberLogin = false;
            ServerAddress = string.Empty;
            if (resetDatabaseId)
                DatabaseId = DefaultDatabaseId;

            ContactSyncEnabled = false;
            ContactSyncDate = DateTime.MinValue;
            ContactIndexKeys = String.Empty;
            ContactSyncType = ContactSyncType.Server;

            AppointmentSyncEnabled = true;
            AppointmentSyncDate = DateTime.MinValue;
            AppointmentEnabledResources = new List<int>();
            AppointmentPendingResources = new List<int>();

            // Every permission bit is set until real permissions are loaded.
            ContactsModulePermission =
            AppointmentsModulePermission =
            DocumentsModulePermission =
            CasesModulePermission = (Permission)int.MaxValue;

            AuthType = AuthType.TCA;

            if (saveChanges)
                Save();
        }

        /// <summary>
        /// A server address and a database, where "-1" means none is chosen yet.
        /// </summary>
        public bool HasServerSettings()
        {
            return !string.IsNullOrWhiteSpace(ServerAddress) && !string.IsNullOrWhiteSpace(DatabaseId) && DatabaseId != "-1";
        }

        /// <summary>
        /// The stored resources other than the signed-in user, each paired with whether its
        /// appointments are synced: with refreshList the ones waiting for their first pull,
        /// otherwise the enabled ones. For the pulls (no showResourceCode, no refreshList) the
        /// user comes first and flagged, since the user's own appointments are always synced; in
        /// a first sync the user is known only from the login.
        /// </summary>
        public async Task<List<KeyValuePair<Resource, bool>>> GetSyncResources(bool refreshList, bool showResourceCode)
        {
            var user = CoreContext.Current.CurrentUser
                ?? (SyncManager.LoggedInUserId is int userId ? new Resource { ServerId = userId } : null);
            var selected = refreshList ? AppointmentPendingResources : AppointmentEnabledResources;

            var resources = (await RepoManager.ResourceRepo.GetAllAsync())
                .Where(r => r.ServerId != user?.ServerId)
                .Select(r => new KeyValuePair<Resource, bool>(r, selected.Contains(r.ServerId)))
                .ToList();
            if (!refreshList && !showResourceCode && user != null)
                resources.Insert(0, new KeyValuePair<Resource, bool>(user, true));
            return resources;
        }

        /// <summary>
        /// Compares the edited copy with these settings and tells what its changes require. An
        /// edit that requires nothing is stored at once; for the others StoreFlag stores it. The
        /// server and database change only before the first login, so they need no resync.
        /// </summary>
        public AppSettingsValidationError Validate(AppSettings edited)
        {
            var serverChanged = edited.ServerAddress != ServerAddress || edited.DatabaseId != DatabaseId;
            if (serverChanged && !IsValidServerAddress(edited.ServerAddress))
                return AppSettingsValidationError.Address;

            var contactsChanged = edited.ContactSyncType != ContactSyncType;
            // The edited copy's pending list holds every resource chosen, enabled or not yet pulled.
            var resourcesChanged = !new HashSet<int>(edited.AppointmentPendingResources).SetEquals(AppointmentEnabledResources.Union(AppointmentPendingResources));

            var result = AppSettingsValidationError.None;
            if (contactsChanged && resourcesChanged)
                result = AppSettingsValidationError.CompleteSyncRequired;
            else if (contactsChanged)
                result = AppSettingsValidationError.ContactsSyncRequired;
            else if (resourcesChanged)
                result = AppSettingsValidationError.AppointmentsSyncRequired;
            else if (edited.ContactIndexKeys != ContactIndexKeys)
                result = AppSettingsValidationError.IndexesRequired;

            if (result == AppSettingsValidationError.None)
            {
                CopyEditableValues(edited);
                Save();
            }
            return result;
        }

        /// <summary>
        /// Stores the edited copy and the flag that makes the next sync do what the edit
        /// requires. Resources that stay chosen stay enabled, newly chosen ones wait for their
        /// first pull, and the others are dropped with their appointments at that sync.
        /// </summary>
        public void StoreFlag(AppSettingsValidationError flag, AppSettings edited)
        {
            CopyEditableValues(edited);
            if (flag == AppSettingsValidationError.AppointmentsSyncRequired || flag == AppSettingsValidationError.CompleteSyncRequired)
            {
                var chosen = edited.AppointmentPendingResources;
                AppointmentPendingResources = chosen.Except(AppointmentEnabledResources).ToList();
                AppointmentEnabledResources = AppointmentEnabledResources.Intersect(chosen).ToList();
            }
            Save();
            Registry.Store(SettingsFlagKey, flag);
            Refresh();
        }

        private void CopyEditableValues(AppSettings edited)
        {
            InitialSyncDate = edited.InitialSyncDate;
            RememberLogin = edited.RememberLogin;
            ServerAddress = edited.ServerAddress;
            DatabaseId = edited.DatabaseId;
            ContactSyncEnabled = edited.ContactSyncEnabled;
            ContactIndexKeys = edited.ContactIndexKeys;
            ContactSyncType = edited.ContactSyncType;
            AppointmentSyncEnabled = edited.AppointmentSyncEnabled;
        }

        /// <summary>
        /// The address as CoreContext.CompleteServerUrl completes it must be an absolute http or
        /// https URL with a host.
        /// </summary>
        private static bool IsValidServerAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address) || address.Trim().Contains(" "))
                return false;

            var text = address.Trim();
            if (!text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !text.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                text = "https://" + text;

            return Uri.TryCreate(text, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host);
        }

        /// <summary>
        /// Migration values override the defaults and are saved right away, so the legacy settings
        /// are read only once.
        /// </summary>
        private static AppSettings DefaultInstance()
        {
            var instance = new AppSettings();

            var legacySettings = LegacySettings;

            if (legacySettings == null)
                return instance;

            // A legacy start date of DateTime.MinValue keeps the computed two-month default.
            if (legacySettings.FromSyncDate != DateTime.MinValue)
                instance.InitialSyncDate = legacySettings.FromSyncDate;
            instance.RememberLogin = legacySettings.RememberLogin;
            instance.ServerAddress = legacySettings.ServerAddress;
            instance.DatabaseId = legacySettings.DatabaseId;
            instance.ContactSyncDate = legacySettings.LastSyncDate;
            instance.ContactSyncEnabled = false;
            instance.AppointmentSyncDate = legacySettings.LastSyncDate;
            instance.AppointmentSyncEnabled = legacySettings.Synchronize;

            instance.Save();

            return instance;
        }

        public interface ISettings
        {
            bool Synchronize { get; }
            bool UseMobileNetwork { get; }
            bool RememberLogin { get; }
            string ServerAddress { get; }
            DateTime FromSyncDate { get; }
            DateTime LastSyncDate { get; }
            string DatabaseId { get; }
            ISettings ReadSettings();
        }

        public static ISettings LegacySettings { get; set; }
    }
}
