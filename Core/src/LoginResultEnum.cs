namespace Core
{
    /// <summary>
    /// Outcome of a login or sync run. Values up to LimitOfAccessReached are also the codes the
    /// server sends in a bad request's Cause, so they must not be renumbered.
    /// </summary>
    public enum LoginResultEnum
    {
        Success = 0,
        WrongLogin = 1,
        Error = 2,
        NoData = 3,
        LimitOfAccessReached = 4,
        NoAvailableModules = 5,
        ConnectionError = 6,
        InvalidDataError = 7,
        BadUriFormat = 8,
        DatabaseMigrationFailed = 9,
        SyncMigrationFailed = 10,
        SyncFailedForNetworkError = 11,
        SyncFailedForException = 12,
        ChangeUserAct = 13,
        ServerAddressOrCredentialsInvalid = 14
    }
}
