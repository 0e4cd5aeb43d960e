/*
 * Internal repository for PendingOperation items that adds one async call returning the next
 * pending operation.
 */
using Core.Repository;
using Core.Source.Services.EventQueue.PendingOperations;

using System.Threading.Tasks;

namespace Core.Source.Repository.CustomRepository
{
    internal interface IPendingOperationRepository : IRepository<PendingOperation>
    {
        Task<PendingOperation> GetNextPendingOperation();
    }
}
