using System;
using System.Collections.Generic;
using Core.Common;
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
                return ContactsModulePermission.HasFlag(Permission.Sync) || AppointmentsModulePermission.HasFlag(Permission.Sync)
                    || DocumentsModulePermission.HasFlag(Permission.Sync) || CasesModulePermission.HasFlag(Permission.Sync);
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

        public void Reset(bool saveChanges = false)
        {
            // The initial sync window starts on the first day of the month two months back; in May
            // it is 1 March.
            var date = DateTime.Now.AddMonths(-2);
            InitialSyncDate = new DateTime(date.Year, date.Month, 1);
            RememberLogin = false;
            ServerAddress = string.Empty;
            DatabaseId = DefaultDatabaseId;

            ContactSyncEnabled = false;
            ContactSyncDate = DateTime.MinValue;
            ContactIndexKeys = String.Empty;
            ContactSyncType = ContactSyncType.Referenced;

            AppointmentSyncEnabled = true;
            AppointmentSyncDate = DateTime.MinValue;
            AppointmentEnabledResources = new List<int>();
            AppointmentPendingResources = new List<int>();

            // Every permission bit is set until real permissions are loaded.
            ContactsModulePermission =
            AppointmentsModulePermission =
            DocumentsModulePermission =
            CasesModulePermission = (Permission)int.MaxValue;

            AuthType = AuthType.Standard;

            if (saveChanges)
                Save();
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
