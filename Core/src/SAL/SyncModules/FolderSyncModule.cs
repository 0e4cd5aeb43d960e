/*
 * Synchronizes folders and their judicial data with the server as a hook set of
 * AbstractSyncModule. Before the request, it tells the server which folder ids appointments
 * reference and which of those are missing locally. Folders handed back as new are upserted by
 * ServerId together with their judicial data; the modified and deleted lists are left alone.
 * PostSync then drops folders and judicial data that no appointment references, and the module's
 * sync date lives in AppSettings.FolderSyncDate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Common;
using Domain;
using Core.Repository;
using Core.SAL.DTO;
using static Core.SAL.SyncManager;
using Core.Utils;
using Newtonsoft.Json;
using SQLite;

namespace Core.SAL.SyncModules
{
    internal class FolderSyncModule : AbstractSyncModule<FolderDto, Folder>
    {
        protected override string Action
        {
            get { return "cases"; }
        }

        /// <summary>
        /// Clears judicial data as well as folders, the two tables this module writes.
        /// </summary>
        protected override Task DeleteExistingEntities(SQLiteConnection connection)
        {
            RepoManager.FolderRepo.DeleteAll(connection, true);
            RepoManager.JudicialDataRepo.DeleteAll(connection, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the casesSyncRequest JSON with one entry per referenced folder id, flagged IsNew
        /// when no stored folder has that server id. For example, referenced ids 4 and 8 with only
        /// 4 stored send 4 as not new and 8 as new.
        /// </summary>
        protected override Task AddCustomParams(SQLiteConnection connection, List<KeyValuePair<string, string>> parameters, bool firstTime, AppSettings settings)
        {
            int[] currentReferencedFolderIds = RepoManager.AppointmentRepo.ReferencedFolderIds(connection);
            var existingReferencedFolders = GetExistingFoldersToSync(connection, currentReferencedFolderIds);

            var clientCases = new List<CaseSyncState>();

            // Walks the raw id array, so an id that appears twice there yields two entries; only
            // the lookup works on distinct ids.
            foreach (int folderServerId in currentReferencedFolderIds)
            {
                // For an empty id array the lookup returns null, but the loop body never runs, so
                // ContainsKey is not reached.
                clientCases.Add(new CaseSyncState() { Id = folderServerId, IsNew = !existingReferencedFolders.ContainsKey(folderServerId) });
            }

            var caseSyncRequest = new CasesSyncRequest()
            {
                CasesToSync = clientCases.ToArray()
            };

            parameters.Add(new KeyValuePair<string, string>("casesSyncRequest", JsonConvert.SerializeObject(caseSyncRequest)));
            return Task.CompletedTask;
        }

        /// <summary>
        /// New folders take the same upsert path as any folder, so one already stored locally is
        /// updated rather than inserted twice.
        /// </summary>
        protected override Task AddNewEntities(SQLiteConnection connection, List<Folder> newEntities)
        {
            return SyncEntities(connection, newEntities);
        }

        /// <summary>
        /// Modified and deleted lists are not applied by this module.
        /// </summary>
        protected override Task UpdateExistingEntities(SQLiteConnection connection, List<Folder> modifiedEntities)
        {
            return Task.CompletedTask;
        }

        protected override Task DeleteEntities(SQLiteConnection connection, List<Folder> deletedEntities)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Prunes folders and judicial data that no Appointment row references, through
        /// FolderRepository.DeleteUnlinkedFolders.
        /// </summary>
        protected override Task PostSync(SQLiteConnection connection)
        {
            RepoManager.FolderRepo.DeleteUnlinkedFolders(connection);
            return Task.CompletedTask;
        }

        protected override System.DateTime ModuleLastSyncDate(AppSettings settings)
        {
            return settings.FolderSyncDate;
        }

        /// <summary>
        /// The next sync date comes from the login result's NewSyncDate and is read back through
        /// ModuleLastSyncDate.
        /// </summary>
        protected override void UpdateSettings(LoginResultDto loginInfo, AppSettings settings)
        {
            settings.FolderSyncDate = loginInfo.NewSyncDate;
        }

        /// <summary>
        /// Upserts a batch of folders and their judicial data. It loads the existing rows for the
        /// batch's server ids once, sorts each incoming object into an add list or an update list,
        /// then writes folders before judicial data and adds before updates.
        /// </summary>
        private static Task SyncEntities(SQLiteConnection connection, List<Folder> syncEntities)
        {
            // A null or empty batch writes nothing.
            if (syncEntities == null || syncEntities.Count == 0)
            {
                return Task.CompletedTask;
            }


            var existingFolders = GetExistingFoldersToSync(connection, syncEntities);
            var existingJudicialData = GetExistingJudicialDataToSync(connection, syncEntities);

            var judicialDataToAdd = new List<JudicialData>();
            var judicialDataToUpdate = new List<JudicialData>();

            var foldersToAdd = new List<Folder>();
            var foldersToUpdate = new List<Folder>();

            // A folder without JudicialData passes null for it, and SyncServerEntity skips null.
            foreach (var entityToSync in syncEntities)
            {
                SyncServerEntity(entityToSync, existingFolders, foldersToAdd, foldersToUpdate);
                SyncServerEntity(entityToSync.JudicialData, existingJudicialData, judicialDataToAdd, judicialDataToUpdate);
            }

            // Add not existing entities
            RepoManager.FolderRepo.Add(connection, foldersToAdd, false);

            RepoManager.FolderRepo.Update(connection, foldersToUpdate, false);

            RepoManager.JudicialDataRepo.Add(connection, judicialDataToAdd, false);

            RepoManager.JudicialDataRepo.Update(connection, judicialDataToUpdate, false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Collects the folders' server ids; a null list gives a null array, which the overload
        /// below turns into a null result.
        /// </summary>
        static Dictionary<int, Folder> GetExistingFoldersToSync(SQLiteConnection connection, List<Folder> modifiedEntities)
        {
            return GetExistingFoldersToSync(connection, modifiedEntities?.Select(f => f.ServerId).ToArray());
        }

        /// <summary>
        /// Returns stored folders keyed by ServerId, or null for a null or empty id array; callers
        /// treat null as nothing stored.
        /// </summary>
        static Dictionary<int, Folder> GetExistingFoldersToSync(SQLiteConnection connection, int[] folderIds)
        {
            if (CollectionsUtils.IsNullOrEmpty(folderIds))
            {
                return null;
            }

            // Duplicate ids are removed before querying. ToDictionary still relies on at most one
            // stored folder per ServerId, since it throws on a repeated key.
            var modifiedFoldersServerIds = folderIds.Distinct().ToList();
            var existingEntities = RepoManager.FolderRepo.Query(connection, j => modifiedFoldersServerIds.Contains(j.ServerId), true);
            return existingEntities.ToDictionary(f => f.ServerId, f => f);
        }

        static Dictionary<int, JudicialData> GetExistingJudicialDataToSync( SQLiteConnection connection,  List<Folder> modifiedEntities)
        {
            if (CollectionsUtils.IsNullOrEmpty(modifiedEntities))
            {
                return null;
            }

            // Folders without judicial data contribute no id, and repeated judicial data ids are
            // queried once.
            var modifiedJudicialDataServerIds = modifiedEntities.Where(f => f.JudicialData != null).Select(f => f.JudicialData.ServerId).Distinct().ToList();
            var existingEntities = RepoManager.JudicialDataRepo.Query(connection, j => modifiedJudicialDataServerIds.Contains(j.ServerId), true);
            return existingEntities.ToDictionary(f => f.ServerId, f => f);
        }

        /// <summary>
        /// Classifies one incoming entity by ServerId: one not stored goes to entitiesToAdd, one
        /// stored goes to entitiesToUpdate. Within a batch the first occurrence of a ServerId wins
        /// and later ones are skipped. Example: incoming 7, stored under local Id 3, goes to the
        /// update list carrying Id 3, while incoming 9, not stored, goes to the add list.
        /// </summary>
        static void SyncServerEntity<T>(T entityToSync, Dictionary<int, T> existingEntities, List<T> entitiesToAdd, List<T> entitiesToUpdate) where T : class, IServerEntity
        {
            // Null covers a folder that has no judicial data.
            if (entityToSync == null)
            {
                return;
            }

            // A null dictionary, returned when there was nothing to look up, makes the comparison
            // false, so the entity counts as new.
            T existingEntity = existingEntities?.ContainsKey(entityToSync.ServerId) == true ? existingEntities[entityToSync.ServerId] : null;

            if (existingEntity == null && !IsEntityInList(entityToSync, entitiesToAdd))
            {
                entitiesToAdd.Add(entityToSync);
            }
            else if (existingEntity != null && !IsEntityInList(entityToSync, entitiesToUpdate))
            {
                // Carries the local primary key over, so the update hits the existing row rather
                // than the Id the server object arrived with.
                entityToSync.Id = existingEntity.Id;
                entitiesToUpdate.Add(entityToSync);
            }
        }

        /// <summary>
        /// Linear scan of the list, so sorting n entities can cost up to n squared comparisons.
        /// </summary>
        static bool IsEntityInList<T>(T entity, IEnumerable<T> entities) where T : IServerEntity
        {
            return entities.Any(f => f.ServerId == entity.ServerId);
        }

        /// <summary>
        /// Serialized as the casesSyncRequest parameter; its field names, and those of
        /// CaseSyncState, become the JSON keys.
        /// </summary>
        private class CasesSyncRequest
        {
            public CaseSyncState[] CasesToSync;
        }

        private class CaseSyncState
        {
            public int Id;
            public bool IsNew;
        }
    }
}
