/*
 * Generic sqlite-net data access for any entity type with a parameterless constructor. Writes and
 * synchronous reads run on a SQLiteConnection that the caller passes in, so the caller decides
 * which connection, and any transaction around it, a group of calls shares. Async reads go through
 * ReadConnection instead, which is the shared async connection held by ConnectionManager.Current.
 * Every method except Query is virtual, so entity-specific repositories can override single
 * operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Core.Repository
{
	internal class BaseRepository<TEntity> : IRepository<TEntity> where TEntity : class, new()
	{
		protected SQLiteAsyncConnection ReadConnection
		{
			get { return ConnectionManager.Current.Connection; }
		}

	    public virtual int Add(SQLiteConnection connection,TEntity entity, bool localChanges = true)
		{
			return connection.Insert(entity);
		}

        public virtual int Add(SQLiteConnection connection, IEnumerable<TEntity> entities, bool localChanges = true)
		{
			// Passing false for runInTransaction stops sqlite-net from opening its own
			// transaction, so atomicity depends on whatever the caller set up on the connection.
			// The single-entity Add is not called, so an override of it does not apply here.
			return connection.InsertAll(entities, false);
		}

	    public virtual int Delete(SQLiteConnection connection, TEntity entity, bool localChanges = true)
		{
			return connection.Delete(entity);
		}

        public virtual void Delete(SQLiteConnection connection, IEnumerable<TEntity> entities, bool localChanges = true)
		{
			foreach (var entity in entities)
			{
				// Goes through the virtual single Delete, so a subclass override runs for each
				// entity in turn.
				Delete(connection, entity, localChanges);
			}
		}

	    public virtual int Update(SQLiteConnection connection,TEntity entity, bool localChanges = true)
		{
			return connection.Update(entity);
		}

        public virtual void Update(SQLiteConnection connection,IEnumerable<TEntity> entities, bool localChanges = true)
		{
			// Like the batch insert, this opens no transaction of its own and bypasses any
			// override of the single-entity Update.
			connection.UpdateAll(entities, false);
		}

        public virtual void DeleteAll(SQLiteConnection connection, bool localChanges = true)
		{
			connection.DeleteAll<TEntity>();
		}

        public virtual ICollection<TEntity> GetAll(SQLiteConnection connection, bool localChanges = true)
		{
            return connection.Table<TEntity>().ToList();
		}

        public virtual async Task<ICollection<TEntity>> GetAllAsync(bool localChanges = true)
		{
		    return await ReadConnection.Table<TEntity>().ToListAsync();
        }

        public virtual TEntity Find(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true)
		{
            // sqlite-net returns null when no row matches the predicate.
            return connection.Find<TEntity>(exp);
		}

        public virtual Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> exp, bool localChanges = true)
		{
		    return ReadConnection.FindAsync<TEntity>(exp);
		}

        public virtual List<TEntity> Where(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true)
		{
		    return connection.Table<TEntity>().Where(exp).ToList();
		}

        public virtual Task<List<TEntity>> WhereAsync(Expression<Func<TEntity, bool>> exp, bool localChanges = true)
		{
		    return ReadConnection.Table<TEntity>().Where(exp).ToListAsync();
        }

        /// <summary>
        /// Returns the query without running it, so the caller can add ordering or paging before it
        /// reaches the database.
        /// </summary>
        public TableQuery<TEntity> Query(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true)
        {
            return connection.Table<TEntity>().Where(exp);
        }
	}
}
