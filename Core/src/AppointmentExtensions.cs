using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Exceptions;
using Core.Repository;
using Domain;
using SQLite;

namespace Core
{
    public static class AppointmentExtensions
    {
        /// <summary>
        /// Stores the edited appointment with its resources, then sends it to the server at once.
        /// A choice left null, the resources included, keeps the links already stored. The
        /// appointment is handed back with its resource links. Throws InstantSyncException when
        /// the server did not take it; the local change stays for the next sync.
        /// </summary>
        public static async Task Save(this Appointment appointment, bool wasDone, Folder folder, Contact contact, Contact person, List<Resource> newResources)
        {
            if (folder != null)
                appointment.FolderId = folder.ServerId;
            if (contact != null)
                appointment.ContactId = contact.ServerId;
            if (person != null)
                appointment.PersonId = person.ServerId;
            appointment.CompletedFromMobile = !wasDone && appointment.DoneApp;
            var isNew = appointment.Id == 0;

            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                if (appointment.Id == 0)
                {
                    if (!PermissionsHelper.CanCreateAppointments())
                        throw new InvalidOperationException();
                    RepoManager.AppointmentRepo.Add(connection, appointment, true);
                }
                else
                {
                    RepoManager.AppointmentRepo.Update(connection, appointment, true);
                }
                if (newResources != null)
                    SaveResources(connection, appointment, newResources, isNew);
                return Task.CompletedTask;
            });

            var synced = appointment.ServerId == 0
                ? await RepoManager.AppointmentRepo.InstantAddAsync(appointment)
                : await RepoManager.AppointmentRepo.InstantUpdateAsync(appointment);
            appointment.ResourceAppointments = await RepoManager.ResourceAppointmentRepo.WhereAsync(ra => ra.AppointmentId == appointment.Id);
            if (!synced)
                throw new InstantSyncException();
        }

        /// <summary>
        /// Links to resources no longer chosen are deleted, chosen resources without a link get
        /// one; links hold the resource's server id and the appointment's local id. The chooser
        /// lists only the colleagues, so the current user's own link is kept, and a new
        /// appointment gets it.
        /// </summary>
        private static void SaveResources(SQLiteConnection connection, Appointment appointment, List<Resource> resources, bool isNew)
        {
            var links = RepoManager.ResourceAppointmentRepo.Where(connection, ra => ra.AppointmentId == appointment.Id, true);
            var resourceIds = resources.Select(r => r.ServerId).ToList();
            var userId = CoreContext.Current.CurrentUser.ServerId;
            if (isNew || links.Any(ra => ra.ResourceId == userId))
                resourceIds.Add(userId);
            resourceIds = resourceIds.Distinct().ToList();

            RepoManager.ResourceAppointmentRepo.Delete(connection, links.Where(ra => !resourceIds.Contains(ra.ResourceId)).ToList(), true);
            RepoManager.ResourceAppointmentRepo.Add(connection, resourceIds
                .Where(id => links.All(ra => ra.ResourceId != id))
                .Select(id => new ResourceAppointment { ResourceId = id, AppointmentId = appointment.Id })
                .ToList(), true);
        }

        /// <summary>
        /// Deletes the appointment locally and on the server. Throws InstantSyncException when the
        /// server did not take it; the local delete stays for the next sync.
        /// </summary>
        public static async Task Delete(this Appointment appointment)
        {
            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                RepoManager.AppointmentRepo.Delete(connection, appointment, true);
                return Task.CompletedTask;
            });

            if (!await RepoManager.AppointmentRepo.InstantDeleteAsync(appointment))
                throw new InstantSyncException();
        }

        /// <summary>
        /// Costs are linked to the appointment's server id, and absences carry none.
        /// </summary>
        public static bool CanHaveAppointmentCost(this Appointment appointment)
        {
            return appointment.ServerId > 0 && appointment.Type != AppointmentType.Absence;
        }

        /// <summary>
        /// Once the server marks the appointment done, the app can no longer change it.
        /// </summary>
        public static bool IsDoneAppEditable(this Appointment appointment)
        {
            return !appointment.Done;
        }

        /// <summary>
        /// Past appointments are kept.
        /// </summary>
        public static bool IsEresable(this Appointment appointment)
        {
            return appointment.AppointmentDate >= DateTime.Today;
        }

        /// <summary>
        /// Only a hearing is postponed.
        /// </summary>
        public static bool IsPostponedDateAppEditable(this Appointment appointment)
        {
            return appointment.Type == AppointmentType.Hearing;
        }

        /// <summary>
        /// Days since the appointment's day: positive when it is overdue, negative while it is
        /// still ahead.
        /// </summary>
        public static int NotificationDayCounter(this Appointment appointment)
        {
            return (DateTime.Today - appointment.AppointmentDate).Days;
        }
    }
}
