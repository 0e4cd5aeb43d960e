using SQLite;
using System;

namespace Domain
{
    /// <summary>
    /// A cost logged against an appointment, linked both by local AppointmentId and by
    /// AppointmentServerId.
    /// </summary>
    public class AppointmentCost : ISyncEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        // Global Primary Key
        public int ServerId { get; set; }
        // Synching Information
        public SyncState State { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        // Primary key of the appointment that supports the costs
        public int AppointmentId { get; set; }
        // Server primary key of the appointment that supports the costs
        public int AppointmentServerId { get; set; }
        // Primary key of resource that supports the costs
        public int ResourceId { get; set; }
        // Costs description
        public string Description { get; set; }
        // Costs date
        public DateTime Date { get; set; }
        // Unit of measure of the costs
        public int UnitType { get; set; }
        // Order of costs
        public int Order { get; set; }
        // Quantity of costs
        public decimal Qty { get; set; }
        // Edit permissions
        public bool Editable { get; set; }

        /// <summary>
        /// New costs default to today, a quantity of 1, unit type 2 and editable.
        /// </summary>
        public AppointmentCost()
        {
            Date = System.DateTime.Today;
            Qty = 1;
            UnitType = 2;
            Editable = true;
        }
    }
}
