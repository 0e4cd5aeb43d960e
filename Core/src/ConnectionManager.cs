/*
 * Gives process-wide access to the local SQLite database file kept in CoreContext's database
 * folder. One lazily built SQLiteAsyncConnection serves general use. RunInTransactionAsync instead
 * opens its own short-lived synchronous connection for each transaction on a thread-pool thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;

namespace Core
{
    public class ConnectionManager
    {
        /// <summary>
        /// Lazy with true is thread-safe, so concurrent first reads of Current still build a single
        /// instance.
        /// </summary>
        private static Lazy<ConnectionManager> _instance = new Lazy<ConnectionManager>(() => new ConnectionManager(), true);
        private object _syncRoot = new object();
        private SQLiteAsyncConnection _connection;

        protected ConnectionManager()
        {
        }

        private string DBPath()
        {
            // Read on every call, so DbFolderPath must be set before the first connection or
            // transaction.
            return System.IO.Path.Combine(CoreContext.Current.DbFolderPath, "DALLATECX.db3");
        }

        public static ConnectionManager Current
        {
            get
            {
                return _instance.Value;
            }
        }

        private SQLiteAsyncConnection CreateAsyncConnection()
        {
            var dbPath = DBPath();

            Console.WriteLine("------------------------------------------");
            Console.WriteLine("DB Path: " + dbPath);
            Console.WriteLine("------------------------------------------\n\n");

            return new SQLiteAsyncConnection(dbPath, true);
        }

        /// <summary>
        /// Drops the held reference; the next read of Connection builds a new one from the current
        /// path.
        /// </summary>
        public void ResetConnection()
        {
            _connection = null;
        }

        public SQLiteAsyncConnection Connection
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once a connection exists,
                // and the inner one stops two threads that both saw null from each creating one.
                if (_connection == null)
                {
                    lock (_syncRoot)
                    {
                        if (_connection == null)
                        {
                            _connection = CreateAsyncConnection();
                        }
                    }
                }

                return _connection;
            }
        }

        /// <summary>
        /// Commits only if the callback's task completes. Any exception rolls back an open
        /// transaction and is rethrown to the awaiting caller, and the connection is closed in
        /// every case.
        /// </summary>
        public Task RunInTransactionAsync(Func<SQLiteConnection, Task> transaction)
        {
            return Task.Run(async () =>
            {
                using (var conn = new SQLiteConnection(DBPath(), true))
                {
                    try
                    {
                        conn.BeginTransaction();
                        await transaction(conn);
                        conn.Commit();
                    }
                    catch (Exception)
                    {
                        // Guarded because the exception may come from BeginTransaction or Commit,
                        // when no transaction is open.
                        if (conn.IsInTransaction)
                        {
                            conn.Rollback();
                        }

                        throw;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            });
        }
    }
}
