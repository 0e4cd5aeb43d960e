/*
 * Brings in appointments for resources that are pending appointment access. It reuses the
 * appointment sync but reports no earlier sync date and deletes no local appointments. BeforeSync
 * builds a filter of the resources enabled for sync, which AddCustomParams then serializes. After
 * the sync, UpdateSettings moves the pending resources into the enabled list, so they are migrated
 * once. SyncManager runs this module only while pending resources exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Core.Repository;
using Domain;
using Newtonsoft.Json;
using SQLite;

namespace Core.SAL.SyncModules
{
    internal class AppointmentMigrationSyncModule : AppointmentSyncModule
    {
        private AppointmentFilter _appointmentFilter;

        protected override System.DateTime ModuleLastSyncDate(AppSettings settings)
        {
            return System.DateTime.MinValue;
        }
        
        protected override async Task BeforeSync(SQLiteConnection connection, int userId)
        {
            _appointmentFilter = new AppointmentFilter
            {
                AvailableResources = (await AppSettings.Instance.GetSyncResources(true, false)).Where(r => r.Value)
                    .ToList()
            };
        }

        protected override Task DeleteExistingEntities(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

        protected override Task AddCustomParams(SQLiteConnection connection, List<KeyValuePair<string, string>> parameters,
            bool firstTime, AppSettings settings)
        {
            // The starting point is sent only when an initial sync date has been set.
            if (AppSettings.Instance.InitialSyncDate != default(System.DateTime))
            {
                parameters.Add(new KeyValuePair<string, string>("fromSyncDate",
                    AppSettings.Instance.InitialSyncDate.ToString("s")));
            }

            parameters.Add(new KeyValuePair<string, string>("appointmentFilter",
                JsonConvert.SerializeObject(_appointmentFilter)));

            parameters.Add(new KeyValuePair<string, string>("excludeLoggedResource",
                JsonConvert.SerializeObject(true)));

            // Any newSyncDate already present is replaced by the appointment module's own sync
            // date.
            parameters.RemoveAll(param => param.Key == "newSyncDate");
            parameters.Add(new KeyValuePair<string, string>("newSyncDate", settings.AppointmentSyncDate.ToString("s")));
            return Task.CompletedTask;
        }
        
        protected override void UpdateSettings(SyncManager.LoginResultDto loginInfo, AppSettings settings)
        {
            settings.AppointmentEnabledResources.AddRange(settings.AppointmentPendingResources);
            settings.AppointmentPendingResources.Clear();
        }
    }
}
