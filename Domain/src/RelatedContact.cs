/*
 * Links a parent contact to another contact with a description, kept in SQLite and synced through
 * ServerId, State and ModifiedDate.
 */
using SQLite;
using System;

namespace Domain
{
    public class RelatedContact : ISyncEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ServerId { get; set; }
        // Linked contact id
        public int ParentId { get; set; }
        // Id contact
        public int RelatedContactId { get; set; }
        // Description
        public string Description { get; set; }
        // Synching Information
        public SyncState State { get; set; }
        public System.DateTime ModifiedDate { get; set; }
    }
}
