/*
 * Extends the Contact repository with instant-sync support against ContactDto and with filling of
 * a contact's related data. It adds connection-bound calls for id maps, paged pending contacts and
 * matching existing contacts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Core.SAL.DTO;

using Domain;

using SQLite;

namespace Core.Repository.CustomRepository
{
    public interface IContactRepository : IRepository<Contact>, IInstantSyncRepository<Contact, ContactDto>
    {
        /// <summary>
        /// fillChild and localChanges both default to true; callers pass false to opt out.
        /// </summary>
        Task<Contact> FillContactInfos(Contact contact, bool fillChild = true, bool localChanges = true);
        Task<List<Contact>> GetAllListContacts();
        List<ContactIdMap> GetContactsIdMap(SQLiteConnection connection);
        /// <summary>
        /// pageSize bounds how many contacts one call returns.
        /// </summary>
        List<Contact> GetPendingContactsPage(SQLiteConnection connection, int pageSize);
        IEnumerable<Contact> GetExistingContacts(SQLiteConnection connection, List<Contact> contacts);
    }
}
