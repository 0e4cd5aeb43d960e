/*
 * Local folder queries: pruning folders that no appointment references, and reading folders a page
 * at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Common;
using Domain;
using Core.Repository;
using SQLite;

namespace Core.Repository
{
    internal class FolderRepository : BaseRepository<Folder>, IFolderRepository
    {
        public void DeleteUnlinkedFolders(SQLiteConnection connection)
        {
            // A folder survives while some Appointment row's FolderId equals its ServerId;
            // JudicialData rows are matched the same way on their own FolderId.
            string deleteFolders = "DELETE FROM Folder WHERE ServerId NOT IN " +
                                        "(SELECT DISTINCT FolderId FROM Appointment)";

            string deleteJudicialFolders = "DELETE FROM JudicialData WHERE FolderId NOT IN " +  
                                        "(SELECT DISTINCT FolderId FROM Appointment)";

            connection.Execute(deleteJudicialFolders);
            connection.Execute(deleteFolders);
        }

        public Task<List<Folder>> GetPageAsync(int requestedPage, int pageSize)
        {
            // Pages are zero-based: page 2 with size 20 skips 40 rows and returns rows 41 to 60.
            int skip = requestedPage * pageSize;
            int take = pageSize;
            return ReadConnection.Table<Folder>().Skip(skip).Take(take).ToListAsync();
        }
    }
}
