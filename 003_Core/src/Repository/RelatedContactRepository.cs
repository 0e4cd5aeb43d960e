using System.Collections.Generic;
using System.Linq;
using Core.Domain;
using Core.SAL.DTO;
using SQLite;


namespace Core.Repository
{
    internal class RelatedContactRepository : BaseSyncRepository<RelatedContact, LinkRelationDto>, IRelatedContactRepository
    {
        /// <summary>
        /// Returns at most pageSize contacts still in the Updating state, i.e. the next batch
        /// waiting to be sent.
        /// </summary>
        public List<RelatedContact> GetPendingRelatedContactsPage(SQLiteConnection connection, int pageSize)
        {
            return Query(connection, rc => rc.State == ItemState.Updating, true).Take(pageSize).ToList();
        }
    }
}
