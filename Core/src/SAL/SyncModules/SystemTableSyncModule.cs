/*
 * Sync module for the "systemTables" endpoint that reloads the whole local table on each run.
 * DeleteExistingEntities clears every row, and AddNewEntities inserts the server's rows as they
 * come. Modified and deleted lists, custom parameters, post-sync work and settings updates are all
 * no-ops.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Repository;
using Core.SAL.DTO;
using Domain;
using SQLite;

namespace Core.SAL.SyncModules
{
    class SystemTableSyncModule : AbstractSyncModule<SystemTableEntityDto, SystemTableEntity>
    {
        protected override string Action
        {
            get { return "systemTables"; }
        }

        protected override Task DeleteExistingEntities(SQLiteConnection connection)
        {
            // Removes every row, not just changed ones, so AddNewEntities inserts without checking
            // for existing rows.
            RepoManager.SystemTableRepo.DeleteAll(connection);
            return Task.CompletedTask;
        }

        protected override DateTime ModuleLastSyncDate(AppSettings settings)
        {
            // Same rule as the resources module: the later of the appointment and contact sync
            // dates.
            return settings.AppointmentSyncDate > settings.ContactSyncDate ? settings.AppointmentSyncDate : settings.ContactSyncDate;
        }

        protected override Task AddCustomParams(SQLiteConnection connection, List<KeyValuePair<string, string>> parameters, bool firstTime, AppSettings settings)
        {
            return Task.CompletedTask;
        }

        protected override Task AddNewEntities(SQLiteConnection connection, List<SystemTableEntity> newEntities)
        {
            RepoManager.SystemTableRepo.Add(connection, newEntities);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ignored, since the wipe and reload leave no old rows for these lists to touch.
        /// </summary>
        protected override Task UpdateExistingEntities(SQLiteConnection connection, List<SystemTableEntity> modifiedEntities)
        {
            return Task.CompletedTask;
        }

        protected override Task DeleteEntities(SQLiteConnection connection, List<SystemTableEntity> deletedEntities)
        {
            return Task.CompletedTask;
        }

        protected override Task PostSync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

        protected override void UpdateSettings(SyncManager.LoginResultDto loginInfo, AppSettings settings)
        {   
        }
    }
}
