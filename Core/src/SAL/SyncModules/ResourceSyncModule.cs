/*
 * Sync module for the "resources" endpoint that keeps the one local resource row holding a
 * password across a full refresh. BeforeSync remembers that row and deletes all the others.
 * AddNewEntities then inserts the server's resources, except the one whose ServerId matches the
 * kept row; that one's name, signature and permission flags are copied onto the kept row instead.
 * AddNewEntities relies on LoggedResource set by BeforeSync, and the remaining hooks do nothing.
 */
using Core.Repository;
using Core.SAL.DTO;
using Domain;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.SAL.SyncModules
{

    class ResourceSyncModule : AbstractSyncModule<ResourceDto, Resource>
    {
        private Resource LoggedResource { get; set; }

        protected override string Action
        {
            get { return "resources"; }
        }

        protected override DateTime ModuleLastSyncDate(AppSettings settings)
        {
            // Uses the later of the appointment and contact sync dates; if contacts synced last,
            // their date wins.
            return settings.AppointmentSyncDate > settings.ContactSyncDate ? settings.AppointmentSyncDate : settings.ContactSyncDate;
        }

        protected override Task BeforeSync(SQLiteConnection connection, int userId)
        {
            var allResources = connection.Table<Resource>().ToList();
            // SingleOrDefault throws when more than one row has a password. It gives null when
            // none does, and then every server resource is added as new.
            LoggedResource = allResources.SingleOrDefault(r => !string.IsNullOrEmpty(r.Password));
            // Every other row is removed; the server's list adds them again.
            var passwordlessResources = allResources.Where(r => string.IsNullOrEmpty(r.Password)).ToList();
            RepoManager.ResourceRepo.Delete(connection, passwordlessResources);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Rows are already pruned in BeforeSync, so nothing is wiped here and the kept row
        /// survives.
        /// </summary>
        protected override Task DeleteExistingEntities(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

        protected override Task AddCustomParams(SQLiteConnection connection, List<KeyValuePair<string, string>> parameters,
            bool firstTime, AppSettings settings)
        {
            return Task.CompletedTask;
        }

        protected override Task AddNewEntities(SQLiteConnection connection, List<Resource> newEntities)
        {
            var resourcesToAdd = new List<Resource>();
            foreach (var newEntity in newEntities)
            {
                // Only these five fields are taken from the server, so the kept row's password and
                // other local values stay unchanged.
                if (LoggedResource != null && newEntity.ServerId == LoggedResource.ServerId)
                {
                    LoggedResource.Signature = newEntity.Signature;
                    LoggedResource.Name = newEntity.Name;
                    LoggedResource.AppointmentsPermissionFlags = newEntity.AppointmentsPermissionFlags;
                    LoggedResource.ContactsPermissionFlags = newEntity.ContactsPermissionFlags;
                    LoggedResource.DocumentsPermissionFlags = newEntity.DocumentsPermissionFlags;
                }
                else
                {
                    resourcesToAdd.Add(newEntity);
                }
            }
            RepoManager.ResourceRepo.Add(connection, resourcesToAdd);
            // The kept row is written back even when no server entity matched it.
            if (LoggedResource != null)
                RepoManager.ResourceRepo.Update(connection, LoggedResource);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This module ignores the modified and deleted lists.
        /// </summary>
        protected override Task UpdateExistingEntities(SQLiteConnection connection, List<Resource> modifiedEntities)
        {
            return Task.CompletedTask;
        }

        protected override Task DeleteEntities(SQLiteConnection connection, List<Resource> deletedEntities)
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
