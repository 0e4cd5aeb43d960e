/*
 * A user of the system with credentials, a display signature and separate permission flags for
 * contacts, appointments and documents. The SQLite table holds one row per ServerId.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Domain
{
    public class Resource
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// A unique index, so inserting a second row with the same ServerId fails.
        /// </summary>
        [Unique]
        public int ServerId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        // Resource name
        public string Name { get; set; }
        // Resource signature
        public string Signature { get; set; }
        // Contacts permission flags
        public Permission ContactsPermissionFlags { get; set; }
        // Appointments permission flags
        public Permission AppointmentsPermissionFlags { get; set; }
        // Documents permission flags
        public Permission DocumentsPermissionFlags { get; set; }
        
        /// <summary>
        /// For example, Signature "AB" and Name "N" give "(AB)  N", with two spaces.
        /// </summary>
        public override string ToString()
        {
            return String.Format("({0})  {1}", this.Signature, this.Name);
        }

        /// <summary>
        /// Treats resources as equal only by local Id and ignores all other fields. Equals throws
        /// on null arguments.
        /// </summary>
        public class ResourceComparer : IEqualityComparer<Resource>
        {
            public bool Equals(Resource x, Resource y)
            {
                if (x.Id == y.Id)
                {
                    return true;
                }
                return false;
            }
            public int GetHashCode(Resource obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }
}
