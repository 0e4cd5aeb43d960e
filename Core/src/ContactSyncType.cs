namespace Core
{
    /// <summary>
    /// Sent to the server as "syncType"; Native sends the index keys as well.
    /// </summary>
    public enum ContactSyncType
    {
        NoContacts = 0,
        Server = 1,
        ServerReadOnly = 2,
        Native = 3
    }
}
