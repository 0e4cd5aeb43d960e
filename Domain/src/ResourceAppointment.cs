/*
 * Join row linking a Resource to an Appointment by local ids, with sync fields.
 */
using SQLite;
using System;

namespace Domain
{
    public class ResourceAppointment : ISyncEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ServerId { get; set; }
        public int ResourceId { get; set; }
        public int AppointmentId { get; set; }

        public SyncState State { get; set; }
        public System.DateTime ModifiedDate { get; set; }
    }
}
