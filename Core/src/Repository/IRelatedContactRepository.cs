/*
 * Related-contact storage that reads pending related contacts in pages of the given size.
 */
using System.Collections.Generic;

using Domain;

using SQLite;

namespace Core.Repository
{
    public interface IRelatedContactRepository : IRepository<RelatedContact>
    {
        List<RelatedContact> GetPendingRelatedContactsPage(SQLiteConnection connection, int pageSize);
    }
}
