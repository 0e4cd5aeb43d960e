using System;
using System.Collections.Generic;
using SQLite;

namespace Domain
{
    /// <summary>
    /// Server-owned record with no sync state; it is only read from the server, not tracked for
    /// local changes.
    /// </summary>
    public class Folder : IServerEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        // Global Primary Key
        public int ServerId { get; set; }
        // Folder number
        public string Number { get; set; }
        // Display name
        public string Name { get; set; }
        // The person responsible. This is the id of the record of the Table Contacts (There should be a specified type)
        public string Responsible { get; set; }
        // Status of the record
        public string Status { get; set; }
        // The record subject
        public string Subject { get; set; }
        // Category of the case
        public string Category { get; set; }
        // Protokoll number
        public string Protocol { get; set; }
        // Start date (Date of writing) of the record
        public DateTime StartDate { get; set; }
        // Note id (Attributes table)
        public int NoteId { get; set; }
        // A note description
        public string Note { get; set; }
        // Type of associated folder
        public string Type { get; set; }
        /// <summary>
        /// Ignored members are filled after loading and are never stored locally.
        /// </summary>
        [Ignore]
        public string TypeDescription{ get; set; }
        [Ignore]
        public JudicialData JudicialData { get; set; }
        [Ignore]
        public List<CaseReferent> Referents { get; set; }
        public override string ToString()
        {
            return this.Name;
        }
    }
}
