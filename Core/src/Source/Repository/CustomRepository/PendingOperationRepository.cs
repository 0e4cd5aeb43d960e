using Core.Repository;
using Core.Source.Services.EventQueue.PendingOperations;

using System.Threading.Tasks;

namespace Core.Source.Repository.CustomRepository
{
    internal class PendingOperationRepository : BaseRepository<PendingOperation>, IPendingOperationRepository
    {
        /// <summary>
        /// The oldest operation, or null when the queue is empty.
        /// </summary>
        public Task<PendingOperation> GetNextPendingOperation()
        {
            return ReadConnection.Table<PendingOperation>().OrderBy(o => o.Id).FirstOrDefaultAsync();
        }
    }
}
