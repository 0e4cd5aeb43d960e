/*
 * Pulls one entity type from the server page by page into a local SQLite database through hooks
 * that subclasses supply. Sync calls BeforeSync and may wipe the table. For each page it builds
 * form parameters, lets AddCustomParams extend them, posts them and maps each DTO list with
 * AutoMapper. Non-empty lists go to the add, update and delete hooks in that order. After the last
 * page it calls PostSync, then UpdateSettings, and saves the shared AppSettings instance, so the
 * stored sync date moves only after a complete run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Core.Source.Services.EventQueue;
using Core.Utils;
using SQLite;

namespace Core.SAL.SyncModules
{
    /// <summary>
    /// Template for a paged pull: optional wipe, then pages of new, modified and deleted rows until
    /// the server reports no next page.
    /// </summary>
    internal abstract class AbstractSyncModule<EntityDto, Entity>
    {
        /// <summary>
        /// Read from CoreContext.Current on every access, so each page is posted to the current
        /// URL.
        /// </summary>
        protected string ServerAddress => CoreContext.Current.CompleteServerUrl;
        /// <summary>
        /// Sent as the "action" parameter on every page and named in the error thrown when a page
        /// gets no answer.
        /// </summary>
        protected abstract string Action { get; }


        /// <summary>
        /// Does nothing by default. It runs before the last sync date is read and before any wipe.
        /// </summary>
        protected virtual Task BeforeSync(SQLiteConnection connection, int userId)
        {
            return TaskUtils.Void;
        }

        protected abstract Task DeleteExistingEntities(SQLiteConnection connection);
        protected abstract Task AddCustomParams(SQLiteConnection connection, List<KeyValuePair<string, string>> parameters, bool firstTime,
            AppSettings settings);
        protected abstract Task AddNewEntities(SQLiteConnection connection, List<Entity> newEntities);
        protected abstract Task UpdateExistingEntities(SQLiteConnection connection, List<Entity> modifiedEntities);
        protected abstract Task DeleteEntities(SQLiteConnection connection, List<Entity> deletedEntities);
        protected abstract Task PostSync(SQLiteConnection connection);
        protected abstract void UpdateSettings(SyncManager.LoginResultDto loginInfo, AppSettings settings);
        /// <summary>
        /// DateTime.MinValue means the module has never synced. That value both triggers the wipe
        /// and leaves lastSyncDate out of every request.
        /// </summary>
        protected abstract DateTime ModuleLastSyncDate(AppSettings settings);

        /// <summary>
        /// Returns false only when loginInfo is null; the sync date is saved only after every page
        /// has been applied.
        /// </summary>
        public async Task<bool> Sync(SyncManager.LoginResultDto loginInfo, SQLiteConnection connection, bool alwaysDeleteAll = false)
        {
            var finished = false;
            if (loginInfo != null)
            {
                var settings = AppSettings.Instance;

                await BeforeSync(connection, loginInfo.UserId);

                // Zero-based and incremented after each applied page. Page 0 is the one
                // AddCustomParams sees as its first call.
                var page = 0;
                var hasNextPage = true;
                var lastSyncDate = ModuleLastSyncDate(settings);

                // A module never synced before, or one forced to delete all, starts from an empty
                // table.
                if (lastSyncDate == DateTime.MinValue || alwaysDeleteAll)
                {
                    await DeleteExistingEntities(connection);
                }
                while (hasNextPage)
                {
                    // Rebuilt for each page, so parameters added by AddCustomParams do not pile up
                    // across pages. The "s" format writes a sortable ISO 8601 date and time with
                    // no time zone.
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string> ("action", Action),
                        new KeyValuePair<string, string> ("sessionId", loginInfo.SessionId),
                        new KeyValuePair<string, string> ("userId", loginInfo.UserId.ToString()),
                        new KeyValuePair<string, string> ("page", page.ToString()),
                        new KeyValuePair<string, string> ("newSyncDate", loginInfo.NewSyncDate.ToString("s")),
                    };

                    // Leaving lastSyncDate out asks the server for everything rather than a delta.
                    if (lastSyncDate != DateTime.MinValue) {
                        parameters.Add (new KeyValuePair<string, string> ("lastSyncDate", lastSyncDate.ToString ("s")));
                    }
                    // The third argument is true only for page 0, so a subclass can add
                    // first-request parameters just once.
                    await AddCustomParams(connection, parameters, page == 0, settings);
                    var entitiesDtoResult = await ServiceUtils.PostAsync<SyncManager.SyncResultDto<EntityDto>> (ServerAddress, parameters);                    
                    // A null response (no body, or a status other than OK) ends the sync as a
                    // failed request, so no page is requested again and the sync date stays.
                    if (entitiesDtoResult != null)
                    {
                        var entitiesList = new List<Entity>();
                        if (entitiesDtoResult.NewValues != null)
                        {
                            foreach (var entityDto in entitiesDtoResult.NewValues)
                            {
                                // A mapping exception leaves Sync before the settings are saved,
                                // like the thrown request error below.
                                entitiesList.Add (Mapper.Map<EntityDto, Entity> (entityDto));
                            }
                        }

                        // Empty lists are skipped, so the hooks are never called with an empty
                        // list.
                        if (entitiesList.Any())
                        {
                            await AddNewEntities(connection, entitiesList);
                        }

                        // Each hook gets its own list instance rather than a reused one.
                        entitiesList = new List<Entity>();
                        if (entitiesDtoResult.ModifiedValues != null) {
                            foreach (var entityDto in entitiesDtoResult.ModifiedValues) {
                                entitiesList.Add (Mapper.Map<EntityDto, Entity> (entityDto));
                            }
                        }
                        if (entitiesList.Any ()) {
                            await UpdateExistingEntities(connection, entitiesList);
                        }

                        // Deleted rows arrive as full DTOs and are mapped to entities, so
                        // DeleteEntities matches on entities, not bare keys.
                        entitiesList = new List<Entity>();
                        if (entitiesDtoResult.DeletedValues != null)
                        {
                            foreach (var entityDto in entitiesDtoResult.DeletedValues)
                            {
                                entitiesList.Add(Mapper.Map<EntityDto, Entity>(entityDto));
                            }
                        }

                        if (entitiesList.Any())
                        {
                            await DeleteEntities(connection, entitiesList);
                        }
                        // Only the server's NextPage flag ends the loop.
                        hasNextPage = entitiesDtoResult.NextPage;
                        page++;
                    }
                    else
                    {
                        // This propagates out of Sync instead of returning false. Pages already
                        // applied stay in the database, and the old sync date remains, so the next
                        // run asks again from that date.
                        throw new HttpRequestException("No answer to page " + page + " of " + Action);
                    }
                }

                // Called once, after all pages have been applied.
                await PostSync(connection);

                //Update sync date
                UpdateSettings(loginInfo, settings);
                settings.Save();
                // Reached only after the settings have been saved.
                finished = true;
            }
            return finished;
        }
    }
}
