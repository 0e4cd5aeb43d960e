namespace Core
{
    /// <summary>
    /// What an edit of the settings requires before the next sync; stored under
    /// AppSettings.SettingsFlagKey.
    /// </summary>
    public enum AppSettingsValidationError
    {
        None = 0,
        IndexesRequired = 1,
        ContactsSyncRequired = 2,
        AppointmentsSyncRequired = 3,
        CompleteSyncRequired = 4,
        Address = 5
    }
}
