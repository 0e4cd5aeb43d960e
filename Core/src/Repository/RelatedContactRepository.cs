using System.Collections.Generic;
using System.Linq;
using Domain;
using Core.SAL.DTO;
using SQLite;


namespace Core.Repository
{
    internal class RelatedContactRepository : BaseSyncRepository<RelatedContact, LinkRelationDto>, IRelatedContactRepository
    {
        /// <summary>
        /// Returns at most pageSize contacts whose references are still pending, i.e. the next batch
        /// waiting to be resolved.
        /// </summary>
        public List<RelatedContact> GetPendingRelatedContactsPage(SQLiteConnection connection, int pageSize)
        {
            return Query(connection, rc => rc.State == SyncState.Pending, true).Take(pageSize).ToList();
        }
    }
}
