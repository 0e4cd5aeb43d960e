using Core.Repository;
using Core.Source.Services.EventQueue.Executors;
using Core.Source.Services.EventQueue.PendingOperations;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Source.Services.EventQueue
{
    /// <summary>
    /// Operations that failed for want of a network, stored in the database and run again in
    /// their order before each sync.
    /// </summary>
    public class EventQueue
    {
        public static EventQueue Current { get; } = new EventQueue();

        private readonly List<IPendingOperationExecutor> _executors = new List<IPendingOperationExecutor>
        {
            new MarkAppointmentAsDoneExecutor()
        };

        public Task Enqueue(PendingOperationType type, object payload)
        {
            var operation = new PendingOperation { Type = type, Payload = JsonConvert.SerializeObject(payload) };
            return ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                RepoManager.PendingOperationRepo.Add(connection, operation);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Stops at the first operation that fails, so that it and the ones after it keep their
        /// order for the next run.
        /// </summary>
        public async Task ExecutePendingOperationsAsync()
        {
            PendingOperation operation;
            while ((operation = await RepoManager.PendingOperationRepo.GetNextPendingOperation()) != null)
            {
                var executor = _executors.First(e => e.HandledType == operation.Type);
                if (!await executor.ExecuteAsync(operation))
                    return;

                await ConnectionManager.Current.RunInTransactionAsync(connection =>
                {
                    RepoManager.PendingOperationRepo.Delete(connection, operation);
                    return Task.CompletedTask;
                });
            }
        }
    }
}
