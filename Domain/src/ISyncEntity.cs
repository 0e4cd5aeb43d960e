using System;

namespace Domain
{
    /// <summary>
    /// Entities whose local changes are sent back to the server.
    /// </summary>
    public interface ISyncEntity
    {
        // Global Primary Key
        int ServerId { get; set; }
        // Synching info
        SyncState State { get; set; }
        DateTime ModifiedDate { get; set; }
    }
}
