/*
 * Runs the pending-operation queue with a logged-in user and a server that cannot be reached, and
 * checks which queued operations survive. Appointments are stored through the repository and
 * enqueued, then ExecutePendingOperationsAsync runs. The queue's table is then read straight from
 * the database file to see what is left and in which order.
 */
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Repository;
using Core.Source.Services.EventQueue;
using Core.Source.Services.EventQueue.PendingOperations;
using Domain;
using SQLite;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Operations kept for a later sync, against a server address where nothing listens.
    /// </summary>
    public class EventQueueTests
    {
        public EventQueueTests()
        {
            CoreTestContext.Start();
            AppSettings.Instance.ServerAddress = "http://127.0.0.1:9";
            CoreContext.Current.CurrentUser = new Resource { ServerId = 12, Username = "Avvocato", Password = "token" };
        }

        private static int[] QueuedAppointmentIds()
        {
            // A separate connection on the same file reads the rows in Id order and turns each
            // JSON payload back into an Appointment, so the result lists the queued local ids in
            // queue order.
            using (var connection = new SQLiteConnection(CoreTestContext.DatabaseFile, true))
            {
                return connection.Table<PendingOperation>().OrderBy(o => o.Id).ToList()
                    .Select(o => Newtonsoft.Json.JsonConvert.DeserializeObject<Appointment>(o.Payload).Id).ToArray();
            }
        }

        private static async Task<Appointment> StoredAppointment(int serverId)
        {
            // The tests enqueue this same object and look it up again by the local Id it holds
            // after the add.
            var appointment = new Appointment { ServerId = serverId, Description = "Udienza" };
            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                RepoManager.AppointmentRepo.Add(connection, appointment, false);
                return Task.CompletedTask;
            });
            return appointment;
        }

        [Fact]
        public async Task AnOperationThatFails_StaysQueuedWithThoseAfterIt()
        {
            var first = await StoredAppointment(900);
            var second = await StoredAppointment(901);
            await EventQueue.Current.Enqueue(PendingOperationType.MarkAppointmentAsDone, first);
            await EventQueue.Current.Enqueue(PendingOperationType.MarkAppointmentAsDone, second);

            await EventQueue.Current.ExecutePendingOperationsAsync();

            // The first send fails and both operations stay queued in their order; the first one's
            // local change is applied (done, state Modified), while the second one's is not.
            Assert.Equal(new[] { first.Id, second.Id }, QueuedAppointmentIds());
            var stored = await RepoManager.AppointmentRepo.FindAsync(a => a.Id == first.Id);
            Assert.True(stored.DoneApp);
            Assert.Equal(SyncState.Modified, stored.State);
            Assert.False((await RepoManager.AppointmentRepo.FindAsync(a => a.Id == second.Id)).DoneApp);
        }

        [Fact]
        public async Task AnOperationOnAGoneAppointment_LeavesTheQueue()
        {
            var gone = await StoredAppointment(900);
            await EventQueue.Current.Enqueue(PendingOperationType.MarkAppointmentAsDone, gone);
            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                RepoManager.AppointmentRepo.Delete(connection, gone, false);
                return Task.CompletedTask;
            });

            await EventQueue.Current.ExecutePendingOperationsAsync();

            // An operation whose appointment was deleted locally is dropped from the queue instead
            // of being kept for a later try.
            Assert.Empty(QueuedAppointmentIds());
        }
    }
}
