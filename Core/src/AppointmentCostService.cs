/*
 * Edits one cost line on one appointment and then sends the parent appointment to the server.
 * Initialize must run first to set the owning appointment's local id and the cost object. Save and
 * delete then write the cost together with its parent appointment row in one local transaction.
 * After that, SyncParentAppointment rebuilds the appointment and pushes it. The transaction has
 * already committed by then, so a failed push raises InstantSyncException but the local change
 * stays stored.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using Core.Common;
using Core.Repository;
using Domain;
using Core.Utils;

namespace Core
{
    public class AppointmentCostService
    {
        /// <summary>
        /// Local id of the owning appointment, not its server id. It is used to look up the
        /// appointment row and becomes the cost's AppointmentId.
        /// </summary>
        private int _appointmentId;
        public AppointmentCost AppointmentCost { get; private set; }

        public void Initialize(int appointmentId, AppointmentCost appointmentCost)
        {
            this._appointmentId = appointmentId;
            AppointmentCost = appointmentCost;
        }

        /// <summary>
        /// An Id above zero means the cost already has a stored row, so saving updates it; zero or
        /// below means it is inserted. Reads AppointmentCost, so Initialize must have supplied one.
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return AppointmentCost.Id > 0;
            }
        }

        public async Task DeleteAppointmentCostAsync()
        {
            // Loaded before the transaction so the parent row can be rewritten inside it, next to
            // the deletion.
            Domain.Appointment appointmentInDb = await RepoManager.AppointmentRepo.FindAsync(app => app.Id == _appointmentId, true);

            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                RepoManager.AppointmentCostRepo.Delete(connection, AppointmentCost, true);
                RepoManager.AppointmentRepo.Update(connection, appointmentInDb, true);

                return Task.CompletedTask;
            });

            await SyncParentAppointment();
        }

        /// <summary>
        /// Copies the inputs onto the held cost and fills its ownership fields from the current
        /// user and the parent appointment. It then inserts or updates the cost, and finally pushes
        /// the parent appointment.
        /// </summary>
        public async Task SaveAppointmentCostAsync(String description, decimal qty, DateTime date)
        {
            this.AppointmentCost.Description = description;
            this.AppointmentCost.Qty = qty;
            this.AppointmentCost.Date = date;
            // Fixed unit type and editable flag for every cost saved through this method.
            this.AppointmentCost.UnitType = 2;
            this.AppointmentCost.Editable = true;

            Domain.Appointment appointmentInDb = await RepoManager.AppointmentRepo.FindAsync(app => app.Id == _appointmentId, true);
            this.AppointmentCost.ResourceId = CoreContext.Current.CurrentUser.ServerId;
            this.AppointmentCost.AppointmentId = _appointmentId;
            this.AppointmentCost.AppointmentServerId = appointmentInDb.ServerId;

            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                // Decided from the Id the cost arrived with: Id 15 updates that row, Id 0 adds a
                // new one.
                if (this.IsUpdating)
                {
                    RepoManager.AppointmentCostRepo.Update(connection, this.AppointmentCost, true);
                }
                else
                {
                    RepoManager.AppointmentCostRepo.Add(connection, this.AppointmentCost, true);
                }

                RepoManager.AppointmentRepo.Update(connection, appointmentInDb, true);

                return Task.CompletedTask;
            });

            await SyncParentAppointment();

        }

        private async Task SyncParentAppointment() 
        {
            // Passes a stub carrying only the local id to FillAppointmentInfo and sends whatever
            // it returns, read after the commit above.
            var filledAppointmentInDb = await RepoManager.AppointmentRepo.FillAppointmentInfo(new Domain.Appointment { Id = _appointmentId }, false);
            // A server id of zero means the server has no copy of this appointment yet, so it is
            // added; otherwise it is updated.
            bool instantSyncSucceeded = filledAppointmentInDb.ServerId == 0
                ? await RepoManager.AppointmentRepo.InstantAddAsync(filledAppointmentInDb)
                : await RepoManager.AppointmentRepo.InstantUpdateAsync(filledAppointmentInDb);

            if (!instantSyncSucceeded)
            {
                throw new Exceptions.InstantSyncException();
            }
        }
    }
}
