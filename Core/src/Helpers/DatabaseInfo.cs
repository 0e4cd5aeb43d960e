namespace Core.Helpers
{
    /// <summary>
    /// Schema version of the app against the one the device's database has reached, kept in the
    /// registry.
    /// </summary>
    public static class DatabaseInfo
    {
        private const string DeviceVersionKey = "database_version_key";

        /// <summary>
        /// The last step of DatabaseHelper.Migrate.
        /// </summary>
        public const int Version = 10;

        public static int CurrentDeviceVersion
        {
            get { return CoreContext.Current.Registry.Read(DeviceVersionKey, 0); }
            set { CoreContext.Current.Registry.Store(DeviceVersionKey, value); }
        }

        public static bool MustUpdate => CurrentDeviceVersion < Version;
    }
}
