/*
 * Sync status of each ISyncEntity; Synced is zero, the default value.
 */
namespace Domain
{
    public enum SyncState
    {
        Synced = 0,
        Created = 1,
        Modified = 2,
        Deleted = 3,
        Pending = 4
    }
}
