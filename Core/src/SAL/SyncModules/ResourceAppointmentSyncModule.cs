/*
 * Syncs appointment-resource links, acting only on links the server reports as deleted; the add,
 * update and delete-all hooks do nothing. BeforeSync builds a filter of enabled resources, which
 * AddCustomParams sends as JSON. DeleteEntities turns the server appointment ids of deleted links
 * into local appointment ids, removes the matching local links and records whether any were
 * removed. PostSync then deletes appointments left without links. UpdateSettings is empty, so this
 * module never changes AppointmentSyncDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Repository;
using Core.SAL.DTO;
using Domain;
using Newtonsoft.Json;
using SQLite;

namespace Core.SAL.SyncModules
{
    internal class ResourceAppointmentSyncModule : AbstractSyncModule<LinkAppointmentDto, ResourceAppointment>
    {
        /// <summary>
        /// Built in BeforeSync and serialized in AddCustomParams.
        /// </summary>
        private AppointmentFilter _appointmentFilter;
        //Objects's flags
        private bool _hasDeletedLinks;
        protected override string Action { get { return "appointmentLinks"; } }

        protected override async Task BeforeSync(SQLiteConnection connection, int userId)
        {
            // Only resources whose Value is true are kept in AvailableResources.
            _appointmentFilter = new AppointmentFilter
            {
                AvailableResources =
                (
                    (await AppSettings.Instance.GetSyncResources(false, false))
                    .Where(r => r.Value == true)
                ).ToList(),
            };
        }

        protected override Task AddCustomParams(SQLiteConnection connection, List<KeyValuePair<string, string>> parameters, bool firstTime, AppSettings settings)
        {
            if (AppSettings.Instance.InitialSyncDate != DateTime.MinValue)
            {
                parameters.Add(new KeyValuePair<string, string>("fromSyncDate", AppSettings.Instance.InitialSyncDate.ToString("s")));
            }
            parameters.Add(new KeyValuePair<string, string>("appointmentFilter", JsonConvert.SerializeObject(_appointmentFilter)));

            return Task.CompletedTask;
        }

        protected override Task DeleteExistingEntities(SQLiteConnection connection) { return Task.CompletedTask; }

        protected override Task AddNewEntities(SQLiteConnection connection, List<ResourceAppointment> newEntities) { return Task.CompletedTask; }

        protected override Task UpdateExistingEntities(SQLiteConnection connection, List<ResourceAppointment> modifiedEntities) { return Task.CompletedTask; }

        protected override Task DeleteEntities(SQLiteConnection connection, List<ResourceAppointment> deletedEntities)
        {
            // An empty list returns early.
            if (deletedEntities?.Count == 0)
                return Task.CompletedTask;

            // AppointmentId in a deleted link holds the server appointment id, so local
            // appointments are found by their ServerId.
            var appointmentServerIds = deletedEntities.Select(ra => ra.AppointmentId).ToList();
            var homonymAppointments = RepoManager.AppointmentRepo.Where(connection, app => appointmentServerIds.Contains(app.ServerId), false);
            var homonymAppointmentsLocalIds = homonymAppointments.Select(ra => ra.Id);
            // ToDictionary throws if two local appointments share a ServerId.
            var homonymAppointmentsIdMap = homonymAppointments.ToDictionary(app => app.ServerId, app => app.Id);

            // Stored links reference appointments by local id, so they are looked up with the
            // local ids found above.
            var registeredResourceAppointments = RepoManager.ResourceAppointmentRepo.Where(connection, ra => homonymAppointmentsLocalIds.Contains(ra.AppointmentId), false);

            if (registeredResourceAppointments?.Count == 0)
                return Task.CompletedTask;

            var resourceAppointmentsToDelete = new List<ResourceAppointment>();

            foreach (var deletedResourceAppointment in deletedEntities)
            {
                if (homonymAppointmentsIdMap.ContainsKey(deletedResourceAppointment.AppointmentId))
                {
                    // Example: a deleted link with AppointmentId 900 and ResourceId 4 maps to the
                    // local appointment with ServerId 900, say Id 31. Every local link with
                    // AppointmentId 31 and ResourceId 4 is then removed.
                    var foundResourceAppointment = registeredResourceAppointments.Where(ra => ra.AppointmentId == homonymAppointmentsIdMap[deletedResourceAppointment.AppointmentId] && ra.ResourceId == deletedResourceAppointment.ResourceId)?.ToList();
                    if (foundResourceAppointment?.Count > 0)
                        resourceAppointmentsToDelete.AddRange(foundResourceAppointment);
                }
            }

            // Recorded so PostSync cleans up appointments only when a link was actually removed.
            _hasDeletedLinks = resourceAppointmentsToDelete.Count > 0;

            RepoManager.ResourceAppointmentRepo.Delete(connection, resourceAppointmentsToDelete, false);

            return Task.CompletedTask;
        }

        protected override Task PostSync(SQLiteConnection connection)
        {
            if (_hasDeletedLinks)
            {
                // Runs after all deletions, so appointments that lost their last link are removed
                // in one pass.
                RepoManager.AppointmentRepo.DeleteUnlinkedAppointments(connection);
            }
            return Task.CompletedTask;
        }

        protected override DateTime ModuleLastSyncDate(AppSettings settings) { return settings.AppointmentSyncDate; }

        protected override void UpdateSettings(SyncManager.LoginResultDto loginInfo, AppSettings settings) { }
    }
}
