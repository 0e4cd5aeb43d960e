/*
 * Holds one contact detail in a local SQLite table, with an auto-increment local Id, and ties it
 * to the server copy through ServerId, State and ModifiedDate from ISyncEntity. AddressType
 * decides how the entry is read. For postal addresses the Street, City, ZipCode and Prov fields
 * carry the data, while for the other types ToString shows only PhoneNumber. Clone copies the
 * stored fields from one instance onto another and can keep the destination's own local keys.
 */
using SQLite;
using System.Text;

namespace Domain
{
    public class Address : ISyncEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ServerId { get; set; }
        public int ContactId { get; set; }
        public string Description { get; set; }
        public AddressType AddressType { get; set; }
        public string PhoneNumber { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Prov { get; set; }
        public string Nation { get; set; }
        public bool Preferential { get; set; }
        public SyncState State { get; set; }
        public System.DateTime ModifiedDate { get; set; }

        public Address() { }
        public Address(AddressType type, string description)
        {
            this.AddressType = type;
            this.Description = description;
        }

        /// <summary>
        /// Copies field by field onto destination and returns it. With cloneIds false the
        /// destination keeps its own Id and ContactId, but ServerId and State are still copied. A
        /// null source or destination throws NullReferenceException.
        /// </summary>
        public static Address Clone(Address source, Address destination, bool cloneIds = true)
        {
            if (cloneIds)
            {
                destination.Id = source.Id;
                destination.ContactId = source.ContactId;
            }
            destination.ServerId = source.ServerId;
            destination.Description = source.Description;
            destination.AddressType = source.AddressType;
            destination.PhoneNumber = source.PhoneNumber;
            destination.Street = source.Street;
            destination.ZipCode = source.ZipCode;
            destination.City = source.City;
            destination.Prov = source.Prov;
            destination.Nation = source.Nation;
            destination.Preferential = source.Preferential;
            destination.State = source.State;
            destination.ModifiedDate = source.ModifiedDate;
            return destination;
        }

        public override string ToString()
        {
            // Non-postal types return PhoneNumber unchanged, which may be null, while a postal
            // entry with all parts empty returns an empty string.
            string result = PhoneNumber;
            if (AddressType == AddressType.Address)
            {
                StringBuilder strBld = new StringBuilder();
                if (!string.IsNullOrEmpty(this.Street))
                {
                    strBld.Append(this.Street);
                }
                if (!string.IsNullOrEmpty(this.City))
                {
                    // Separators go in only after earlier text, so missing fields leave no leading
                    // punctuation. For example, Street "Main 1", City "Town", ZipCode "100" and
                    // Prov "PR" give "Main 1, Town - 100 (PR)", and Prov alone gives "PR".
                    if (strBld.ToString() != string.Empty)
                    {
                        strBld.Append(", ");
                    }
                    strBld.Append(this.City);
                }
                if (!string.IsNullOrEmpty(this.ZipCode))
                {
                    if (strBld.ToString() != string.Empty)
                    {
                        strBld.Append(" - ");
                    }
                    strBld.Append(this.ZipCode);
                }
                if (!string.IsNullOrEmpty(this.Prov))
                {
                    if (strBld.ToString() != string.Empty)
                    {
                        strBld.Append(string.Format(" ({0})", this.Prov));
                    }
                    else
                    {
                        strBld.Append(this.Prov);
                    }
                }

                result = strBld.ToString();
            }

            return result;
        }
    }

    /// <summary>
    /// Phone through WebSite take the implicit values 1 to 6, so inserting or reordering members
    /// changes their numbers.
    /// </summary>
    public enum AddressType
    {
        Address = 0,
        Phone,
        Mobile,
        Email,
        Fax,
        Skype,
        WebSite
    }
}
