/*
 * Folder storage with reads by page number and size, and deletion of unlinked folders on a
 * connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Domain;

using SQLite;

namespace Core.Repository
{
    public interface IFolderRepository : IRepository<Folder>
    {
        void DeleteUnlinkedFolders(SQLiteConnection connection);
        Task<List<Folder>> GetPageAsync(int requestedPage, int pageSize);
    }
}
