using SQLite;
using System;
using System.Collections.Generic;

namespace Domain
{
    /// <summary>
    /// A person or company stored in a local SQLite table and synced through ServerId, State and
    /// ModifiedDate. Related addresses, linked and related contacts and the preferential contact
    /// live only in memory, since they are marked [Ignore]. Both the display text and the sort key
    /// are built from LastName followed by Name. Clone copies one contact onto another, optionally
    /// keeping the destination's local keys.
    /// </summary>
    public class Contact : ISyncEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        // Global Primary Key
        public int ServerId { get; set; }
        // Contact name/description
        public string Name { get; set; }
        // Contact last name
        public string LastName { get; set; }
        // Contact e-mail address
        public string Email { get; set; }
        // Contact company name
        public string Company { get; set; }
        // Contact title
        public string Title { get; set; }
        // Type of contact
        public ContactType Type { get; set; }
        // Contact general note
        public string Note { get; set; }
        // Contact primary key of preferential linked contact
        public int PreferentialContactId { get; set; }
        // Contact note from other table elements_attributes, atribute 'NOTE'
        public int NoteId { get; set; }
        // Synching Information
        public SyncState State { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        // If it is possible to change the contact
        public bool Editable { get; set; }
        // It prevents included user to have access to the block details
        public bool BlockDetailsAccess { get; set; }

        /// <summary>
        /// Members marked [Ignore] get no column in the SQLite table, so they are empty after a
        /// plain load unless something assigns them.
        /// </summary>
        [Ignore]
        public List<KeyValuePair<Contact,string>> LinkedContacts { get; set; }
        [Ignore]
        public List<Address> Addresses { get; set; }
        [Ignore]
        public Contact PreferentialContact { get; set; }
        [Ignore]
        public List<RelatedContact> RelatedContacts { get; set; }
        /// <summary>
        /// Returns a new key selector each time, so sorting by it orders contacts by the "LastName
        /// Name" text from ToString.
        /// </summary>
        public static Func<Contact, string> OrderCriteria
        {
            get { return c => c.ToString(); }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.LastName, this.Name);
        }

        /// <summary>
        /// Same as ToString without the space. For example, LastName "X" and Name "Y" give "XY"
        /// rather than "X Y", and a null part formats as empty.
        /// </summary>
        public string ToAlphabetIndexerString()
        {
            return string.Format("{0}{1}", this.LastName, this.Name);
        }

        /// <summary>
        /// With cloneIds false the destination keeps its own Id and PreferentialContactId, while
        /// ServerId and every other field are overwritten. The destination is returned.
        /// </summary>
        public static Contact Clone(Contact source, Contact destination, bool cloneIds = true)
        {
            if (cloneIds)
            {
                destination.Id = source.Id;
                destination.PreferentialContactId = source.PreferentialContactId;
            }

            destination.ServerId = source.ServerId;
            destination.Name = source.Name;
            destination.LastName = source.LastName;
            destination.Email = source.Email;
            destination.Company = source.Company;
            destination.Title = source.Title;
            destination.Type = source.Type;
            destination.Note = source.Note;
            destination.NoteId = source.NoteId;
            // Lists and PreferentialContact are assigned by reference, so afterwards source and
            // destination share the same collection objects, and a change through one shows
            // through the other.
            destination.Addresses = source.Addresses;
            destination.PreferentialContact = source.PreferentialContact;
            destination.RelatedContacts = source.RelatedContacts;
            destination.LinkedContacts = source.LinkedContacts;
            destination.ModifiedDate = source.ModifiedDate;
            destination.State = source.State;
            destination.Editable = source.Editable;
            destination.BlockDetailsAccess = source.BlockDetailsAccess;
            return destination;
        }
    }

    /// <summary>
    /// Values are explicit, so they stay fixed even if the members are reordered.
    /// </summary>
    public enum ContactType
    {
        Company = 0,
        Male = 1,
        Female = 2,
    }
}
