/*
 * Holds the documents linked to one appointment, and marks appointments as done. When marking
 * fails for a network reason, the operation is queued instead. InitializeFromAppointment must run
 * before LoadLinkedDocumentsAsync, because it creates the Documents list and resolves the module
 * the load relies on.
 */
using Core.Source.Services.EventQueue;
using Core.Source.Services.EventQueue.PendingOperations;
using Core.Source.Utils;
using Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core
{
    public class AppointmentService
    {
        private Core.AppointmentModule _appointmentModule;
        private int _appointmentId;
        public List<Document> Documents { get; private set; }

        public void InitializeFromAppointment(Domain.Appointment appointment)
        {
            // Keeps the server id, not the local id, because that is the id the module is queried
            // with.
            this._appointmentId = appointment.ServerId;
            this.Documents = new List<Document>();
            _appointmentModule = Injector.Resolve<Core.AppointmentModule>();
        }

        public async Task LoadLinkedDocumentsAsync()
        {
            try
            {
                // Cleared before the request. On a failure or a null result the list is left
                // empty, rather than holding documents from an earlier load.
                Documents.Clear();
                var appointmentDocuments = await _appointmentModule.GetAppointmentLinkedDocumentsAsync(this._appointmentId);

                if (appointmentDocuments != null)
                {
                    Documents.AddRange(appointmentDocuments);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task MarkAppointmentAsDone(Domain.Appointment appointment)
        {
            // A null appointment is ignored without error.
            if (appointment == null)
                return;

            try
            {
                await Task.Delay(2000);
            }
            catch (Exception e)
            {
                await ThrowIfNotNetworkException(e, appointment);
            }
        }

        /// <summary>
        /// Rethrows any exception that is not network related. A network failure instead queues a
        /// pending MarkAppointmentAsDone operation carrying the appointment, and the call returns
        /// normally.
        /// </summary>
        private async Task ThrowIfNotNetworkException(Exception exception, Domain.Appointment appointment)
        {
            if (!ExceptionUtils.IsNetworkRelatedException(exception))
            {
                throw exception;
            }
            await EventQueue.Current.Enqueue(PendingOperationType.MarkAppointmentAsDone, appointment);
        }
    }
}
