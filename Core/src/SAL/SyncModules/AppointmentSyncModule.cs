/*
 * Synchronises appointments between the local SQLite store and the server by filling in the hooks
 * of AbstractSyncModule for the "appointments" action. BeforeSync builds a filter of enabled
 * resources, and AddCustomParams sends that filter with every request. On the first pass it also
 * uploads unsynced local appointments as three JSON lists: new, modified and deleted. Downloaded
 * appointments are then inserted, merged or removed together with their resource links and costs,
 * and server ids are translated to local row ids on the way. PostSync clears local Created and
 * Deleted markers, and UpdateSettings stores the new sync date.
 */
using AutoMapper;
using Core.Repository;
using Core.SAL.DTO;
using Core.Utils;
using Domain;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.SAL.SyncModules
{
    class AppointmentSyncModule : AbstractSyncModule<AppointmentDto, Appointment>
    {
        /// <summary>
        /// Set in BeforeSync and serialised in AddCustomParams, so BeforeSync has to run first or
        /// the filter is sent as JSON null.
        /// </summary>
        AppointmentFilter _appointmentFilter;

        protected override string Action => "appointments";

        /// <summary>
        /// This per-module date is the one UpdateSettings writes back.
        /// </summary>
        protected override DateTime ModuleLastSyncDate(AppSettings settings)
        {
            return settings.AppointmentSyncDate;
        }

        protected override async Task BeforeSync(SQLiteConnection connection, int userId)
        {
            // The filter lists only resources whose Value flag is true.
            _appointmentFilter = new AppointmentFilter
            {
                AvailableResources = (await AppSettings.Instance.GetSyncResources(false, false)).Where(r => r.Value).ToList()
            };
        }

        protected override Task DeleteExistingEntities(SQLiteConnection connection)
        {
            RepoManager.AppointmentRepo.DeleteAll(connection, localChanges: true);
            RepoManager.ResourceAppointmentRepo.DeleteAll(connection, localChanges: true);
            return Task.CompletedTask;
        }

        protected override async Task AddCustomParams(
            SQLiteConnection connection,
            List<KeyValuePair<string, string>> parameters,
            bool firstTime,
            AppSettings settings)
        {
            // Local changes are packed only on the first pass, while later passes send just the
            // optional date and the filter.
            if (firstTime)
            {
                var appointmentsToSync = RepoManager.AppointmentRepo.Where(connection, a => a.State != SyncState.Synced);
                var appointmentsToAdd = new List<AppointmentDto>();
                var appointmentsToUpdate = new List<AppointmentDto>();
                var appointmentsToDelete = new List<AppointmentDto>();

                foreach (var appointment in appointmentsToSync)
                {
                    var fullSyncApp = await RepoManager.AppointmentRepo.FillAppointmentInfo(appointment, localChanges: false);
                    // Created rows that already hold a server id are skipped, so they go into none
                    // of the three upload lists.
                    if (fullSyncApp.State == SyncState.Created && fullSyncApp.ServerId != 0)
                    {
                        continue;
                    }
                    var appointmentDto = Mapper.Map<Appointment, AppointmentDto>(fullSyncApp);

                    if (!appointment.Costs.IsNullOrEmpty())
                    {
                        appointment.Costs.RemoveAll(ac => ac.State == SyncState.Synced);
                    }

                    // States other than Created, Modified and Deleted are mapped but land in no
                    // list.
                    switch (fullSyncApp.State)
                    {
                        case SyncState.Created:
                            appointmentsToAdd.Add(appointmentDto);
                            break;

                        case SyncState.Modified:
                            appointmentsToUpdate.Add(appointmentDto);
                            break;

                        case SyncState.Deleted:
                            appointmentsToDelete.Add(appointmentDto);
                            break;
                    }
                }

                // All three keys are sent even when a list is empty, which serialises to "[]".
                parameters.Add(new KeyValuePair<string, string>
                    ("newValues", JsonConvert.SerializeObject(appointmentsToAdd)));
                parameters.Add(new KeyValuePair<string, string>
                    ("modifiedValues", JsonConvert.SerializeObject(appointmentsToUpdate)));
                parameters.Add(new KeyValuePair<string, string>
                    ("deletedValues", JsonConvert.SerializeObject(appointmentsToDelete)));
            }
            // MinValue is treated as "no initial date". The "s" format gives the sortable
            // yyyy-MM-ddTHH:mm:ss pattern.
            if (AppSettings.Instance.InitialSyncDate != DateTime.MinValue)
            {
                parameters.Add(new KeyValuePair<string, string>
                    ("fromSyncDate", AppSettings.Instance.InitialSyncDate.ToString("s")));
            }
            // Unlike the upload lists, the filter is sent on every pass.
            parameters.Add(new KeyValuePair<string, string>
                ("appointmentFilter", JsonConvert.SerializeObject(_appointmentFilter)));
        }

        protected override Task AddNewEntities(SQLiteConnection connection, List<Appointment> newEntities)
        {
            var appointmentsToAdd = new List<Appointment>();
            var resourceAppointmentsToAdd = new List<ResourceAppointment>();
            var appointmentsCostsToAdd = new List<AppointmentCost>();

            // Appointments already stored locally under the same server id are skipped below, so a
            // repeated download does not duplicate rows.
            var existingAppointmentsToSync = GetExistingAppointmentsToSync(connection, newEntities);

            foreach (var newAppointment in newEntities)
            {
                if (existingAppointmentsToSync.ContainsKey(newAppointment.ServerId)) continue;
                if (!newAppointment.ResourceAppointments.IsNullOrEmpty())
                    resourceAppointmentsToAdd.AddRange(newAppointment.ResourceAppointments);
                if (!newAppointment.Costs.IsNullOrEmpty())
                    appointmentsCostsToAdd.AddRange(newAppointment.Costs);
                appointmentsToAdd.Add(newAppointment);
            }
            // The dictionary below reads app.Id after this call, so it relies on Add having set
            // each local Id.
            RepoManager.AppointmentRepo.Add(connection, appointmentsToAdd, false);

            // Maps server id to local id, so server 501 stored as local row 12 gives 501 -> 12.
            // ToDictionary throws if two added appointments share a ServerId.
            var localAppointmentIdDictionary = appointmentsToAdd.ToDictionary(app => app.ServerId, app => app.Id);

            // Set local Appointment Ids
            foreach (var resourceAppointment in resourceAppointmentsToAdd)
            {
                // Here the incoming AppointmentId holds the parent's server id and is replaced by
                // the local id. A link whose parent was skipped as already existing has no key and
                // throws KeyNotFoundException.
                resourceAppointment.AppointmentId = localAppointmentIdDictionary[resourceAppointment.AppointmentId];
            }
            RepoManager.ResourceAppointmentRepo.Add(connection, resourceAppointmentsToAdd, false);

            foreach (var ac in appointmentsCostsToAdd)
            {
                // Costs carry the parent's server id in AppointmentServerId, so that field stays
                // intact and only AppointmentId is set to the local id.
                ac.AppointmentId = localAppointmentIdDictionary[ac.AppointmentServerId];
            }
            RepoManager.AppointmentCostRepo.Add(connection, appointmentsCostsToAdd, false);

            return Task.CompletedTask;
        }

        protected override async Task UpdateExistingEntities(SQLiteConnection connection, List<Appointment> modifiedEntities)
        {
            // These are the local appointments keyed by server id, which decide per row between
            // merging and inserting.
            var existingAppointmentsToSync = GetExistingAppointmentsToSync(connection, modifiedEntities);

            Appointment localAppointment = null;

            var appointmentsToAdd = new List<Appointment>();
            var appointmentsToUpdate = new List<Appointment>();

            List<ResourceAppointment> localAppointmentResourceAppointments = null;
            var resourceAppointmentsToAdd = new List<ResourceAppointment>();
            var resourceAppointmentsToDelete = new List<ResourceAppointment>();

            AppointmentCost localAppointmentCost = null;
            List<AppointmentCost> localAppointmentCosts = null;
            var appointmentsCostsToDelete = new List<AppointmentCost>();
            var appointmentsCostsToUpdate = new List<AppointmentCost>();
            var appointmentsCostsToAdd = new List<AppointmentCost>();

            foreach (var modifiedAppointment in modifiedEntities)
            {
                // Appointments the server reports as modified but which are missing locally are
                // inserted through AddNewEntities at the end.
                if (!existingAppointmentsToSync.ContainsKey(modifiedAppointment.ServerId))
                {
                    appointmentsToAdd.Add(modifiedAppointment);
                    continue;
                }

                localAppointment = existingAppointmentsToSync[modifiedAppointment.ServerId];
                localAppointmentResourceAppointments = RepoManager.ResourceAppointmentRepo.Where(
                    connection,
                    ra => ra.AppointmentId == localAppointment.Id);

                // A null or empty server list removes every local link of this appointment.
                if (modifiedAppointment.ResourceAppointments == null || modifiedAppointment.ResourceAppointments.Count == 0)
                {
                    resourceAppointmentsToDelete.AddRange(localAppointmentResourceAppointments);
                }
                else
                {
                    foreach (var modifiedRa in modifiedAppointment.ResourceAppointments)
                    {
                        //Add the missing ra
                        if (localAppointmentResourceAppointments.SingleOrDefault(rc => rc.ServerId == modifiedRa.ServerId) == null)
                        {
                            // New links point at the local appointment Id rather than the server
                            // id.
                            modifiedRa.AppointmentId = localAppointment.Id;
                            resourceAppointmentsToAdd.Add(modifiedRa);
                        }
                    }

                    // Delete the non existing ra
                    var allIds = modifiedAppointment.ResourceAppointments.Select(a => a.ServerId).ToList();
                    // For local links 7 and 8 and server links 8 and 9, link 9 is added above and
                    // link 7 is deleted here, while link 8 is left untouched.
                    resourceAppointmentsToDelete.AddRange(localAppointmentResourceAppointments.Where(a => !allIds.Contains(a.ServerId)).ToList());
                }

                // Sync Appointment Costs
                localAppointmentCosts = RepoManager.AppointmentCostRepo.Where(connection, ac => ac.AppointmentServerId
                                             == modifiedAppointment.ServerId, true);

                // With no incoming costs, every local cost of this appointment is deleted.
                if (modifiedAppointment.Costs.IsNullOrEmpty())
                {
                    if (!localAppointmentCosts.IsNullOrEmpty())
                        appointmentsCostsToDelete.AddRange(localAppointmentCosts);
                }
                else
                {
                    foreach (var modifiedAc in modifiedAppointment.Costs)
                    {
                        // Every incoming cost gets the local appointment Id, whether it is added
                        // or updated.
                        modifiedAc.AppointmentId = localAppointment.Id;

                        // SingleOrDefault throws if two local costs share the same ServerId.
                        localAppointmentCost = localAppointmentCosts?.SingleOrDefault(ac => ac.ServerId == modifiedAc.ServerId);
                        if (localAppointmentCost == null)
                        {
                            appointmentsCostsToAdd.Add(modifiedAc);
                        }
                        else
                        {
                            // Taking the local row's Id makes the update target that existing row.
                            modifiedAc.Id = localAppointmentCost.Id;
                            appointmentsCostsToUpdate.Add(modifiedAc);
                        }
                    }

                    // Local costs whose server id is absent from the incoming list are removed.
                    if (!localAppointmentCosts.IsNullOrEmpty())
                    {
                        var modifiedAcIds = modifiedAppointment.Costs.Select(a => a.ServerId).ToList();
                        appointmentsCostsToDelete.AddRange(
                            localAppointmentCosts.Where(ac => !modifiedAcIds.Contains(ac.ServerId)).ToList());
                    }
                }

                // The merged result of Appointment.Clone from the server copy and the local row is
                // what gets written.
                appointmentsToUpdate.Add(Appointment.Clone(modifiedAppointment, localAppointment, false));
            }

            // Writes are batched after the loop: resource links are deleted before new ones are
            // added, and costs are deleted, then updated, then added.
            RepoManager.AppointmentRepo.Update(connection, appointmentsToUpdate, false);
            RepoManager.ResourceAppointmentRepo.Delete(connection, resourceAppointmentsToDelete, false);
            RepoManager.ResourceAppointmentRepo.Add(connection, resourceAppointmentsToAdd, false);

            RepoManager.AppointmentCostRepo.Delete(connection, appointmentsCostsToDelete, false);
            RepoManager.AppointmentCostRepo.Update(connection, appointmentsCostsToUpdate, false);
            RepoManager.AppointmentCostRepo.Add(connection, appointmentsCostsToAdd, false);

            if (appointmentsToAdd.Count > 0)
            {
                // AddNewEntities queries existing appointments again and skips any that are
                // present by then.
                await AddNewEntities(connection, appointmentsToAdd);
            }
        }

        protected override Task DeleteEntities(SQLiteConnection connection, List<Appointment> deletedEntities)
        {
            var appointmentsToDelete = new List<Appointment>();
            foreach (var appointment in deletedEntities)
            {
                // Matching is by server id. Deletions for appointments that are not stored locally
                // are ignored.
                var localDeletedAppointment = RepoManager.AppointmentRepo.Find(connection, a => a.ServerId == appointment.ServerId);
                if (localDeletedAppointment != null)
                {
                    appointmentsToDelete.Add(localDeletedAppointment);
                }
            }
            RepoManager.AppointmentRepo.Delete(connection, appointmentsToDelete, false);

            return Task.CompletedTask;
        }

        protected override Task PostSync(SQLiteConnection connection)
        {
            // Runs after the download. Locally deleted rows are marked Synced; rows still Created are
            // removed. Both are taken to be covered by the server's response by now.
            var syncedApps = RepoManager.AppointmentRepo.Where(connection, a => a.State == SyncState.Created || a.State == SyncState.Deleted);

            if (syncedApps.Count > 0)
            {
                var deletedApps = syncedApps.Where(a => a.State == SyncState.Deleted).ToList();
                foreach (var deletedApp in deletedApps)
                {
                    deletedApp.State = SyncState.Synced;
                }
                RepoManager.AppointmentRepo.Update(connection, deletedApps);

                // Rows that were just switched to Synced no longer match here, so only the Created
                // rows are deleted.
                var newApps = syncedApps.Where(a => a.State == SyncState.Created).ToList();
                RepoManager.AppointmentRepo.Delete(connection, newApps);
            }
            return Task.CompletedTask;
        }

        protected override void UpdateSettings(SyncManager.LoginResultDto loginInfo, AppSettings settings)
        {
            // The server-supplied date is stored here and read back through ModuleLastSyncDate.
            settings.AppointmentSyncDate = loginInfo.NewSyncDate;
        }

        /// <summary>
        /// Returns local appointments keyed by ServerId for the server ids in the batch, or null
        /// for a null or empty batch. Duplicate ids in the batch are collapsed before querying, but
        /// ToDictionary throws if two local rows share a ServerId.
        /// </summary>
        private static Dictionary<int, Appointment> GetExistingAppointmentsToSync(SQLiteConnection connection, List<Appointment> appointmentsToSync)
        {
            if (appointmentsToSync.IsNullOrEmpty()) return null;

            var modifiedAppointmentsServerIds = appointmentsToSync.Select(f => f.ServerId).Distinct().ToList();

            var existingAppointmentsToSync = RepoManager.AppointmentRepo.Query(connection, j => modifiedAppointmentsServerIds.Contains(j.ServerId), true);
            return existingAppointmentsToSync.ToDictionary(a => a.ServerId, a => a);
        }
    }
}
