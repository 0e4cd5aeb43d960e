/*
 * Adds contact address lookups to the generic Address repository: one synchronous on a
 * caller-supplied connection, one asynchronous that takes no connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain;
using SQLite;


namespace Core.Repository.CustomRepository
{
    public interface IAddressRepository : IRepository<Address>
    {
        List<Address> FindContactAddresses(SQLiteConnection connection, Contact contact, bool localChanges = true);
        Task<List<Address>> FindContactAddressesAsync(Contact contact, bool localChanges = true);
    }
}
