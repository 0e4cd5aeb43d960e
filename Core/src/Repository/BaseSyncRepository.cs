/*
 * Keeps a sync state on each locally stored record and sends single records to a server. The local
 * Add, Update and Delete overloads set State through SyncStateForEntity before calling the base
 * repository, and the local reads hide rows marked Deleted. A localChanges value of false marks a
 * write as server-side. Each instant method checks State first, then posts the form fields built
 * by ConfigureParameters, and then applies the result inside a transaction through overridable
 * hooks. The contact id helpers map a contact's local Id to its ServerId and back through
 * RepoManager.ContactRepo.
 */
namespace Core.Repository
{
    using Extensions;
    using Newtonsoft.Json;
    using SAL;
    using SAL.DTO;
    using AutoMapper;
    using Domain;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    internal partial class BaseSyncRepository<TEntity, TEntityDto> : BaseRepository<TEntity>, IInstantSyncRepository<TEntity, TEntityDto>
        where TEntity : class, ISyncEntity, new()
    {
        /// <summary>
        /// Passed as the timeout argument of every ServiceUtils.PostAsync call made by the instant
        /// methods.
        /// </summary>
        private const int Timeout = 10;
        /// <summary>
        /// Evaluated on each access, so the next post uses whatever CoreContext.Current holds at
        /// that moment.
        /// </summary>
        private static string ServerUrl => CoreContext.Current.CompleteServerUrl;

        /// <summary>
        /// First part of the server action of an instant add, update or delete.
        /// </summary>
        protected virtual string EntityName => typeof(TEntity).Name.ToLowerInvariant() + "s";

        #region Base Methods(local only)

        /// <summary>
        /// Adds an entity to the local database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="entity"></param>
        public override int Add(SQLiteConnection connection, TEntity entity, bool localChanges = true)
        {
            // The state is set before base.Add so the stored row already carries it; with
            // localChanges false it becomes Synced, or stays Pending if it was Pending.
            entity.State = SyncStateForEntity(entity, CrudEnum.Create, localChanges);
            return base.Add(connection, entity, localChanges);
        }

        /// <summary>
        /// Adds a sequence of entities to the local database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="entities"></param>
        public override int Add(SQLiteConnection connection, IEnumerable<TEntity> entities, bool localChanges = true)
        {
            // Each item takes its own state, as a single Add gives it.
            foreach (var entity in entities)
            {
                entity.State = SyncStateForEntity(entity, CrudEnum.Create, localChanges);
            }
            return base.Add(connection, entities, localChanges);
        }

        /// <summary>
        /// Deletes an entity from the local database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="entity"></param>
        public override int Delete(SQLiteConnection connection, TEntity entity, bool localChanges = true)
        {
            // A record still Created is removed from the table through base.Delete, as is any
            // record when localChanges is false. Other records are only marked Deleted and kept,
            // and InstantDeleteAsync acts only on records in that state.
            if (localChanges && entity.State != SyncState.Created)
            {
                entity.State = SyncStateForEntity(entity, CrudEnum.Delete, localChanges);
                // Update runs with localChanges true, but SyncStateForEntity keeps Deleted because
                // only Synced is promoted to Modified on update.
                return this.Update(connection, entity);
            }

            return base.Delete(connection, entity, localChanges);
        }

        /// <summary>
        /// Updates an entity in the local database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="entity"></param>
        public override int Update(SQLiteConnection connection, TEntity entity, bool localChanges = true)
        {
            // For example, a local update turns Synced into Modified and leaves Created as
            // Created.
            entity.State = SyncStateForEntity(entity, CrudEnum.Update, localChanges);

            return base.Update(connection, entity, localChanges);
        }

        /// <summary>
        /// Updates a sequence of entities
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="entities"></param>
        public override void Update(SQLiteConnection connection, IEnumerable<TEntity> entities, bool localChanges = true)
        {
            // Each entity is judged on its own state, so a Synced record and a Created record in
            // one call end as Modified and Created.
            foreach (var entity in entities)
            {
                entity.State = SyncStateForEntity(entity, CrudEnum.Update, localChanges);
            }
            base.Update(connection, entities, localChanges);
        }

        /// <summary>
        /// Returns a list of entities
        /// </summary>
        /// <returns></returns>
        public override ICollection<TEntity> GetAll(SQLiteConnection connection, bool localChanges = true)
        {
            // When localChanges is true, rows marked Deleted are hidden. When it is false, the
            // base returns every row, Deleted ones included.
            if (localChanges)
            {
                var table = connection.Table<TEntity>();
                // The state test is part of the table query, so Deleted rows are excluded before
                // the list is built.
                return table.Where(entity => (int)(((ISyncEntity)entity).State) != (int)SyncState.Deleted).ToList();
            }

            return base.GetAll(connection, localChanges);
        }

        /// <summary>
        /// Returns a list of entities
        /// </summary>
        /// <returns></returns>
        public async override Task<ICollection<TEntity>> GetAllAsync(bool localChanges = true)
        {
            if (localChanges)
            {
                var table = ReadConnection.Table<TEntity>();
                return await table.Where(entity => (int)(((ISyncEntity)entity).State) != (int)SyncState.Deleted).ToListAsync();
            }

            return await base.GetAllAsync(localChanges);
        }

        /// <summary>
        /// Returns a list of entities
        /// </summary>
        /// <param Name="exp"></param>
        /// <returns></returns>
        public override List<TEntity> Where(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true)
        {
            var returnList = base.Where(connection, exp, localChanges);
            if (localChanges)
            {
                // Here the Deleted filter runs in memory over the list that the base query already
                // returned.
                returnList = returnList.Where(entity => entity.State != SyncState.Deleted).ToList();
            }
            return returnList;
        }

        /// <summary>
        /// Returns a list of entities
        /// </summary>
        /// <param Name="exp"></param>
        /// <returns></returns>
        public async override Task<List<TEntity>> WhereAsync(Expression<Func<TEntity, bool>> exp, bool localChanges = true)
        {
            List<TEntity> returnList = await base.WhereAsync(exp, localChanges);
            if (localChanges)
            {
                returnList = returnList.Where(entity => entity.State != SyncState.Deleted).ToList();
            }
            return returnList;
        }

        /// <summary>
        /// Returns an entity
        /// </summary>
        /// <param Name="exp"></param>
        /// <returns></returns>
        public override TEntity Find(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true)
        {
            var entity = base.Find(connection, exp, localChanges);
            if ((localChanges) && (entity != null))
            {
                // A match marked Deleted yields null, as if nothing had been found.
                entity = (entity.State != SyncState.Deleted) ? entity : default(TEntity);
            }

            return entity;
        }

        /// <summary>
        /// Returns an entity
        /// </summary>
        /// <param Name="exp"></param>
        /// <returns></returns>
        public async override Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> exp, bool localChanges = true)
        {
            TEntity entity = await base.FindAsync(exp, localChanges);
            if ((localChanges) && (entity != null))
            {
                entity = (entity.State != SyncState.Deleted) ? entity : default(TEntity);
            }

            return entity;
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Rules: a server-side write (localChanges false) keeps Pending and otherwise resets to
        /// Synced; a local create gives Created, a local delete gives Deleted, and a local update
        /// turns Synced into Modified while leaving Created, Modified or Deleted as they were.
        /// </summary>
        private SyncState SyncStateForEntity(ISyncEntity entity, CrudEnum operation, bool localChanges)
        {
            // Only a server-side write keeps Pending, for the later reference fix.
            if (!localChanges && entity != null && entity.State == SyncState.Pending)
            {
                return entity.State;
            }

            // Example: a local update of a Synced record starts from Synced, the Update case reads
            // Synced and returns Modified. The same call with localChanges false on a Modified
            // record skips the switch and returns Synced.
            SyncState state = SyncState.Synced;
            if (localChanges)
            {
                switch (operation)
                {
                    case CrudEnum.Create:
                        state = SyncState.Created;
                        break;
                    case CrudEnum.Update:
                        state = entity.State;
                        state = entity.State == SyncState.Synced ? SyncState.Modified : state;
                        break;
                    case CrudEnum.Delete:
                        state = SyncState.Deleted;
                        break;
                }
            }

            return state;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Builds a resource with the parameters needed for an insert/update/delete operation
        /// </summary>
        /// <returns></returns>
        protected virtual List<KeyValuePair<string, string>> ConfigureParameters(TEntity entity, string action)
        {
            Resource localUser = CoreContext.Current.CurrentUser;
            // The action field joins EntityName and the verb, so an insert for Contact sends
            // "contacts/insert". The entity is mapped to its DTO with AutoMapper and then
            // serialized to JSON.
            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("username",localUser.Username),
                new KeyValuePair<string, string>("token", localUser.Password),
                new KeyValuePair<string, string>("databaseId", AppSettings.Instance.DatabaseId),
                new KeyValuePair<string, string>("applicationId", ((int) CoreContext.Current.ApplicationType).ToString()),
                new KeyValuePair<string, string>("authType", ((int) AppSettings.Instance.AuthType).ToString()),
                new KeyValuePair<string, string>("userId", localUser.ServerId.ToString()),
                new KeyValuePair<string, string>("action", EntityName + "/" + action),
                new KeyValuePair<string, string>("entity", JsonConvert.SerializeObject(Mapper.Map<TEntity, TEntityDto>(entity))),
            };
        }
        #endregion

        /// <summary>
        /// Pushes one new record to the server and then refreshes the local copy from the response
        /// inside a transaction. Returns false on null input or any failure, and true without a
        /// call when the record is Synced, that is already in step with the server.
        /// </summary>
        public async Task<bool> InstantAddAsync(TEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

            if (entity.State == SyncState.Synced)
            {
                return true;
            }

            var success = false;
            try
            {
                // The JSON round trip gives a copy, so the prepare and refresh hooks change the
                // copy and not the caller's object.
                var clonedEntity = JsonConvert.DeserializeObject<TEntity>(JsonConvert.SerializeObject(entity));
                await this.PrepareEntityForInstantSyncAsync(clonedEntity);
                // An exception here or inside the transaction reaches the catch, and the method
                // then returns false.
                var crudResponse = await ServiceUtils.PostAsync<CRUDResponseDto<TEntityDto>>(ServerUrl,
                            ConfigureParameters(clonedEntity, "insert"), Timeout);

                await ConnectionManager.Current.RunInTransactionAsync(connection =>
                {
                    // The server's DTO is mapped back to an entity. The hook gets the local copy
                    // and the server version, with localChanges false, so writes it makes through
                    // this repository count as server-side.
                    RefreshLocalEntityAfterInstantSync(connection, clonedEntity, Mapper.Map<TEntityDto, TEntity>(crudResponse.Entity), false);
                    return Task.CompletedTask;
                });

                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Follows the same flow as InstantAddAsync with the "update" action: null returns false,
        /// and a Synced record returns true without a call.
        /// </summary>
        public async Task<bool> InstantUpdateAsync(TEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

            if (entity.State == SyncState.Synced)
            {
                return true;
            }

            var success = false;
            try
            {
                var clonedEntity = entity.DeepClone();
                await this.PrepareEntityForInstantSyncAsync(clonedEntity);
                // An unset ModifiedDate on the copy is replaced with
                // AppSettings.Instance.AppointmentSyncDate before the copy is sent.
                if (clonedEntity.ModifiedDate == DateTime.MinValue)
                {
                    clonedEntity.ModifiedDate = AppSettings.Instance.AppointmentSyncDate;
                }

                var crudResponse = await ServiceUtils.PostAsync<CRUDResponseDto<TEntityDto>>(ServerUrl,
                        ConfigureParameters(clonedEntity, "update"), Timeout);
                await ConnectionManager.Current.RunInTransactionAsync(connection =>
                {
                    // The hook gets localChanges true only when the caller's record is still in
                    // the Created state.
                    RefreshLocalEntityAfterInstantSync(connection, clonedEntity, Mapper.Map<TEntityDto, TEntity>(crudResponse.Entity), entity.State == SyncState.Created);
                    return Task.CompletedTask;
                });

                success = true;
            }
            catch
            {
                success = false;
            }

            return success;

        }

        /// <summary>
        /// Acts only on records marked Deleted: any other state returns true without a call, and
        /// null returns false. It works on the caller's entity itself, so a ModifiedDate filled in
        /// below stays on that object.
        /// </summary>
        public async Task<bool> InstantDeleteAsync(TEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

            if (entity.State != SyncState.Deleted)
            {
                return true;
            }
            var success = false;
            try
            {
                if (entity.ModifiedDate == DateTime.MinValue)
                {
                    entity.ModifiedDate = AppSettings.Instance.AppointmentSyncDate;
                }

                // The response body is not used; the method only needs the post to finish without
                // an exception.
                await ServiceUtils.PostAsync<CRUDResponseDto<TEntityDto>>(ServerUrl,
                        ConfigureParameters(entity, "delete"), Timeout);
                await ConnectionManager.Current.RunInTransactionAsync(connection =>
                {
                    // Related rows are removed first, in the same transaction. Delete with
                    // localChanges false then goes to base.Delete and removes the row.
                    this.DeleteRelatedEntities(connection, entity);
                    this.Delete(connection, entity, false);
                    return Task.CompletedTask;
                });

                success = true;
            }
            catch
            {
                success = false;
            }

            return success;

        }
        /// <summary>
        /// Hook run on the copy just before the insert or update post; by default it does nothing.
        /// </summary>
        protected virtual Task PrepareEntityForInstantSyncAsync(TEntity entity)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hook run inside the transaction after a successful insert or update post; by default it
        /// does nothing.
        /// </summary>
        protected virtual void RefreshLocalEntityAfterInstantSync(SQLiteConnection connection, TEntity localEntity, TEntity syncedEntity, bool localChanges = true)
        {
        }

        /// <summary>
        /// Hook run inside the delete transaction before the entity's own row is removed; by
        /// default it does nothing.
        /// </summary>
        protected virtual void DeleteRelatedEntities(SQLiteConnection connection, TEntity entity)
        {
        }

        /// <summary>
        /// Returns 0 for an id of 0 or less, for a missing contact, or for one marked Deleted,
        /// because FindAsync runs with localChanges true. For example, a contact with local Id 5
        /// and ServerId 120 gives 120.
        /// </summary>
        protected async Task<int> ConvertLocalContactIdAsync(int localContactId)
        {
            int serverContactId = 0;
            if (localContactId > 0)
            {
                var contact = await RepoManager.ContactRepo.FindAsync(c => c.Id == localContactId, true);
                if (contact != null)
                {
                    serverContactId = contact.ServerId;
                }
            }

            return serverContactId;
        }

        /// <summary>
        /// Same lookup as the async version, but on the caller's connection, so it can run inside a
        /// transaction that is already open.
        /// </summary>
        protected int ConvertLocalContactId(SQLiteConnection connection, int localContactId)
        {
            int serverContactId = 0;
            if (localContactId > 0)
            {
                var contact = RepoManager.ContactRepo.Find(connection, c => c.Id == localContactId, true);
                if (contact != null)
                {
                    serverContactId = contact.ServerId;
                }
            }

            return serverContactId;
        }

        /// <summary>
        /// Maps the other way, from ServerId to local Id, with the same rules for returning 0.
        /// </summary>
        protected async Task<int> ConvertServerContactIdAsync(int serverContactId)
        {
            int localContactId = 0;
            if (serverContactId > 0)
            {
                var contact = await RepoManager.ContactRepo.FindAsync(c => c.ServerId == serverContactId, true);
                if (contact != null)
                {
                    localContactId = contact.Id;
                }
            }

            return localContactId;
        }

        /// <summary>
        /// Same lookup as the async version, on the caller's connection.
        /// </summary>
        protected int ConvertServerContactId(SQLiteConnection connection, int serverContactId)
        {
            int localContactId = 0;
            if (serverContactId > 0)
            {
                var contact = RepoManager.ContactRepo.Find(connection, c => c.ServerId == serverContactId, true);
                if (contact != null)
                {
                    localContactId = contact.Id;
                }
            }

            return localContactId;
        }
    }
}
