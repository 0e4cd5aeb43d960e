/*
 * Address repository that inherits sync-state tracking and adds lookups of the addresses that
 * belong to one contact.
 */
namespace Core.Repository.CustomRepository
{
    using Domain;
    using SAL.DTO;
    using SQLite;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    internal class AddressRepository : BaseSyncRepository<Address, AddressDto>, IAddressRepository
    {
        /// <summary>
        /// Matches on the contact's local Id; with localChanges true, addresses marked Deleted are
        /// left out.
        /// </summary>
        public List<Address> FindContactAddresses(SQLiteConnection connection, Contact contact, bool localChanges = true)
        {
            return Where(connection, address => address.ContactId == contact.Id, localChanges);
        }

        public Task<List<Address>> FindContactAddressesAsync(Contact contact, bool localChanges = true)
        {
            return WhereAsync(address => address.ContactId == contact.Id, localChanges);
        }
    }
}
