/*
 * Generic CRUD contract for SQLite-backed entities of any class with a parameterless constructor,
 * which sqlite-net needs in order to build rows. The write calls and the synchronous reads take a
 * caller-supplied SQLiteConnection, so a caller can group several calls on one connection. GetAll,
 * Find and Where also have async forms that take no connection. Every member takes a localChanges
 * flag that defaults to true.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using SQLite;

namespace Core.Repository
{
    public interface IRepository<TEntity> where TEntity : class, new()
    {
        int Add(SQLiteConnection connection, TEntity entity, bool localChanges = true);
        int Add(SQLiteConnection connection, IEnumerable<TEntity> entities, bool localChanges = true);

        int Delete(SQLiteConnection connection, TEntity entity, bool localChanges = true);
        void Delete(SQLiteConnection connection, IEnumerable<TEntity> entities, bool localChanges = true);

        int Update(SQLiteConnection connection, TEntity entity, bool localChanges = true);
        void Update(SQLiteConnection connection, IEnumerable<TEntity> entities, bool localChanges = true);

        ICollection<TEntity> GetAll(SQLiteConnection connection, bool localChanges = true);
        Task<ICollection<TEntity>> GetAllAsync(bool localChanges = true);

        TEntity Find(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true);
        Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> exp, bool localChanges = true);

        List<TEntity> Where(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true);
        Task<List<TEntity>> WhereAsync(Expression<Func<TEntity, bool>> exp, bool localChanges = true);

        /// <summary>
        /// Returns a TableQuery that has not run yet, so the caller can chain ordering or paging
        /// before it executes on the connection.
        /// </summary>
        TableQuery<TEntity> Query(SQLiteConnection connection, Expression<Func<TEntity, bool>> exp, bool localChanges = true);

        void DeleteAll(SQLiteConnection connection, bool localChanges = true);
    }
}
