using System;
using System.Threading.Tasks;

namespace Core.Helpers
{
    public static class SyncHelper
    {
        private const string SyncVersionKey = "sync_version_key";

        /// <summary>
        /// Data pulled while the database had an older schema lacks the newer columns, so once per
        /// schema version the sync dates go back to the start and the next sync pulls everything.
        /// </summary>
        public static Task<bool> MigrateSync()
        {
            var registry = CoreContext.Current.Registry;
            if (registry.Read(SyncVersionKey, 0) < DatabaseInfo.Version)
            {
                var settings = AppSettings.Instance;
                if (!settings.FirstLogin)
                {
                    settings.ContactSyncDate = DateTime.MinValue;
                    settings.AppointmentSyncDate = DateTime.MinValue;
                    settings.FolderSyncDate = DateTime.MinValue;
                    settings.Save();
                }
                registry.Store(SyncVersionKey, DatabaseInfo.Version);
            }
            return Task.FromResult(true);
        }
    }
}
