/*
 * The payload's local Id picks the stored appointment, which is reloaded in full, flagged DoneApp,
 * saved locally and then sent to the server.
 */
using Core.Repository;
using Core.Source.Services.EventQueue.PendingOperations;

using Domain;

using Newtonsoft.Json;

using System.Threading.Tasks;

namespace Core.Source.Services.EventQueue.Executors
{
    /// <summary>
    /// Marks the stored appointment done from the app and sends it; an appointment no longer
    /// stored leaves nothing to do.
    /// </summary>
    internal class MarkAppointmentAsDoneExecutor : IPendingOperationExecutor
    {
        public PendingOperationType HandledType => PendingOperationType.MarkAppointmentAsDone;

        public async Task<bool> ExecuteAsync(PendingOperation operation)
        {
            // Only the Id is taken from the payload; the stored row supplies every other value.
            var id = JsonConvert.DeserializeObject<Appointment>(operation.Payload).Id;
            // Returning true lets the queue delete the operation and go on to the next one.
            if (await RepoManager.AppointmentRepo.FindAsync(a => a.Id == id) == null)
                return true;

            var appointment = await RepoManager.AppointmentRepo.FillAppointmentInfo(new Appointment { Id = id });
            appointment.DoneApp = true;
            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                RepoManager.AppointmentRepo.Update(connection, appointment);
                return Task.CompletedTask;
            });

            // False leaves the operation queued and stops the queue, while the local DoneApp flag
            // stays stored.
            return await RepoManager.AppointmentRepo.InstantUpdateAsync(appointment);
        }
    }
}
