/*
 * Internal executor contract: each implementation names the PendingOperationType it handles and
 * runs an operation asynchronously, returning a bool result.
 */
using Core.Source.Services.EventQueue.PendingOperations;

using System.Threading.Tasks;

namespace Core.Source.Services.EventQueue.Executors
{
    internal interface IPendingOperationExecutor
    {
        PendingOperationType HandledType { get; }
        Task<bool> ExecuteAsync(PendingOperation operation);
    }
}
