/*
 * Creates the local SQLite tables and upgrades an existing schema step by step to the version in
 * DatabaseInfo.Version. Initialize builds the core tables in one transaction. Migrate runs the V5
 * to V10 steps in ascending order, each guarded by DatabaseInfo.CurrentDeviceVersion. Each step
 * first probes whether its change is already present, then changes the schema inside
 * RunInTransactionAsync through the AddColumn and UpdateColumn helpers, and the first failing step
 * through V9 ends the run with false. The device version is written only at the end, so an
 * interrupted run repeats its steps the next time Migrate is called.
 */
using Domain;
using SQLite;
using System.Threading.Tasks;

namespace Core.Helpers
{
    /// <summary>
    /// Class to help the database migration and creation
    /// </summary>
    public static class DatabaseHelper
    {
        /// <summary>
        /// Gets the SQLiteAsyncConnection instance
        /// </summary>
        static SQLiteAsyncConnection Connection
        {
            // The property reads ConnectionManager.Current on every access, so the probes in
            // Migrate use whichever connection manager is current at that moment.
            get { return ConnectionManager.Current.Connection; }
        }

        /// <summary>
        /// Creates the core tables in one transaction. The result is true only if the transaction
        /// body ran.
        /// </summary>
        public static async Task<bool> Initialize()
        {
            // Initialize has no catch, so an exception thrown out of RunInTransactionAsync reaches
            // the caller instead of producing false.
            bool success = false;
            await ConnectionManager.Current.RunInTransactionAsync(conn =>
            {
                // Table classes come from the Domain namespace. CreateTable builds each table from
                // that class's sqlite-net mapping.
                conn.CreateTable<Resource>();
                conn.CreateTable<SystemTableEntity>();
                conn.CreateTable<Contact>();
                conn.CreateTable<Appointment>();
                // The flag is set only after all four CreateTable calls returned. If any of them
                // throws, success stays false.
                success = true;
                return Task.CompletedTask;
            });
            return success;
        }

        /// <summary>
        /// Do database migration
        /// </summary>
        /// <returns>True if the migration was successfuly done</returns>
        public static async Task<bool> Migrate()
        {
            // When no update is needed, the device version is set to the current version and
            // nothing else runs.
            if (!DatabaseInfo.MustUpdate)
            {
                DatabaseInfo.CurrentDeviceVersion = DatabaseInfo.Version;
                return true;
            }

            // Result holds the outcome of the most recent step that ran, and the final version
            // write depends on it. HasToUpgrade is reused by the V5 and V6 probes.
            bool result = false;
            bool hasToUpgrade = true;

            #region Update to V5
            if (DatabaseInfo.CurrentDeviceVersion < 5)
            {
                // If selecting the old Date column fails, the table is taken to be already
                // converted.
                try
                {
                    // LIMIT 0 returns no rows, so the probe only checks whether SQLite accepts the
                    // column name.
                    await Connection.ExecuteAsync("SELECT Date FROM Appointment LIMIT 0");
                    hasToUpgrade = true;
                }
                catch
                {
                    hasToUpgrade = false;
                    // A missing Date column marks the step as done, so the check after the block
                    // lets the migration go on.
                    result = true;
                }

                if (hasToUpgrade)
                {
                    try
                    {
                        await ConnectionManager.Current.RunInTransactionAsync(connection =>
                        {
                            // Result is cleared at the start of the transaction body, so it
                            // becomes true only when every statement below has run.
                            result = false;

                            // Date is renamed to StartDate by copying the data. The table is
                            // renamed to Appointment_tmp, created again with its keys, its rows
                            // are copied from it, and the temporary table is dropped.
                            string sql = 
                            "ALTER TABLE Appointment RENAME TO Appointment_tmp";
                            // Renaming the table first frees the name Appointment, so CreateTable
                            // can build a fresh table from the current Appointment mapping.
                            connection.Execute(sql);
                            // The new table must contain every column named in the INSERT list
                            // below, or that INSERT fails and the step reports false.
                            connection.CreateTable<Appointment>();

                            // INSERT ... SELECT matches columns by position, not by alias. The two
                            // lists are in the same order, so Date lands in StartDate because it
                            // is the fifth item in both lists.
                            sql = 
                            "INSERT INTO Appointment (Id, ServerId, Description, Category, StartDate, EndDate, NotificationDate, " +
                            "OrganizerDate, StartHour, Length, PostponedDate, PreviousHearingDate, Done, Responsible, Type, Note, " +
                            "OutOfTown, Reserved, FolderId, PersonId, ContactId, Address, Phonenumber, NoteId, Place, " +
                            "LinkedAppointments, State) SELECT " +
                            "Id" +
                            ", ServerId" +
                            ", Description" +
                            ", Category" +
                            ", Date AS StartDate" +
                            ", EndDate" +
                            ", NotificationDate" +
                            ", OrganizerDate" +
                            ", StartHour" +
                            ", Length" +
                            ", PostponedDate" +
                            ", PreviousHearingDate" +
                            ", Done" +
                            ", Responsible" +
                            ", Type" +
                            ", Note" +
                            ", OutOfTown" +
                            ", Reserved" +
                            ", FolderId" +
                            ", PersonId" +
                            ", ContactId" +
                            ", Address" +
                            ", Phonenumber" +
                            ", NoteId" +
                            ", Place" +
                            ", LinkedAppointments" +
                            ", State " +
                            "FROM Appointment_tmp";
                            connection.Execute(sql);

                            // The temporary table is dropped only after the copy has succeeded. An
                            // exception from any earlier statement skips this line and reaches the
                            // catch below.
                            sql = "DROP TABLE Appointment_tmp";
                            connection.Execute(sql);

                            result = true;
                            return Task.CompletedTask;
                        });
                    }
                    catch
                    {
                        // An exception here also covers a failure of the rename or of the copy,
                        // and it leaves the device version unchanged.
                        result = false;
                    }
                }
                // A failed step stops the migration, so the device version stays and the step
                // runs again at the next login.
                if (!result)
                    return false;
            }
            #endregion Update to V5

            #region Update to V6
            if (DatabaseInfo.CurrentDeviceVersion < 6)
            {
                // Both flags are reset because the V5 step may have left hasToUpgrade false and
                // result true.
                hasToUpgrade = true;
                result = false;

                // If ModifiedDate can already be read, the column is taken to exist in all five
                // tables.
                try
                {
                    // Only Appointment is probed. The other four tables are assumed to match it.
                    await Connection.ExecuteAsync("SELECT ModifiedDate FROM Appointment LIMIT 0");
                    hasToUpgrade = false;
                    result = true;
                }
                catch
                {
                    // HasToUpgrade keeps the true set above, so a failed probe leads into the
                    // transaction.
                    result = false;
                }

                if (hasToUpgrade)
                {
                    try
                    {
                        await ConnectionManager.Current.RunInTransactionAsync(connection =>
                        {
                            // No default is passed, so the new bigint columns read NULL in
                            // existing rows.
                            AddColumn(connection, "Address", "ModifiedDate", "bigint");
                            AddColumn(connection, "Appointment", "ModifiedDate", "bigint");
                            AddColumn(connection, "Contact", "ModifiedDate", "bigint");
                            AddColumn(connection, "RelatedContact", "ModifiedDate", "bigint");
                            AddColumn(connection, "ResourceAppointment", "ModifiedDate", "bigint");
                            return Task.CompletedTask;
                        });
                        // Result is set after the await rather than inside the body, so an
                        // exception from any of the five AddColumn calls skips this line.
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                }
                if (!result)
                    return false;
            }
            #endregion Update to V6

            #region Update to V7
            if (DatabaseInfo.CurrentDeviceVersion < 7)
            {
                result = false;
                // The two columns are probed separately. For example, if PersonName exists and
                // ContactName does not, only the ContactName flag is true, result starts false,
                // and the transaction adds just ContactName.
                bool hasToAddPersonName = false;
                bool hasToAddContactName = false;

                try
                {
                    await Connection.ExecuteAsync("SELECT PersonName FROM Appointment LIMIT 0");
                }
                catch
                {
                    hasToAddPersonName = true;
                }
                try
                {
                    await Connection.ExecuteAsync("SELECT ContactName FROM Appointment LIMIT 0");
                }
                catch
                {
                    hasToAddContactName = true;
                }

                // This step succeeds without changes when both name columns already exist. Only
                // the missing ones are added.
                result = !(hasToAddContactName || hasToAddPersonName);
                if (hasToAddPersonName || hasToAddContactName)
                {
                    try
                    {
                        await ConnectionManager.Current.RunInTransactionAsync(connection =>
                        {
                            if (hasToAddPersonName)
                                AddColumn(connection, "Appointment", "PersonName", "text");
                            if (hasToAddContactName)
                                AddColumn(connection, "Appointment", "ContactName", "text");
                            return Task.CompletedTask;
                        });
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                }
                if (!result)
                    return false;
            }
            #endregion Update to V7

            #region Update to V8
            // This step checks only DocumentsPermissionFlags, the last of the three columns it
            // adds.
            if(DatabaseInfo.CurrentDeviceVersion < 8)
            {
                bool columnsExist = false;
                string columnName = "DocumentsPermissionFlags";
                string tableName = "Resource";
                columnsExist = await ColumnExistsInTable(tableName, columnName);
                result = columnsExist;

                if (!columnsExist)
                {
                    try
                    {
                        // int.MaxValue has every permission bit set, so existing users keep full
                        // permissions.
                        string allPermission = int.MaxValue.ToString();
                        // Result is cleared before the transaction, so only a transaction call
                        // that returns without throwing sets it true again.
                        result = false;

                        await ConnectionManager.Current.RunInTransactionAsync(connection =>
                        {
                            bool columnExist = false;

                            try
                            {
                                // If any AddColumn throws, the remaining ones are skipped and the
                                // catch switches to UpdateColumn for all three columns.
                                AddColumn(connection, "Resource", "AppointmentsPermissionFlags", "INTEGER", allPermission);
                                AddColumn(connection, "Resource", "ContactsPermissionFlags", "INTEGER", allPermission);
                                AddColumn(connection, "Resource", "DocumentsPermissionFlags", "INTEGER", allPermission);
                            }
                            catch
                            {
                                columnExist = true;
                            }

                            if (columnExist)
                            {
                                try
                                {
                                    // UpdateColumn overwrites the column on every row with
                                    // allPermission, not only the rows that were NULL.
                                    UpdateColumn(connection, "Resource", "AppointmentsPermissionFlags", allPermission);
                                    UpdateColumn(connection, "Resource", "ContactsPermissionFlags", allPermission);
                                    UpdateColumn(connection, "Resource", "DocumentsPermissionFlags", allPermission);
                                }
                                catch 
                                {
                                }
                            }
                            return Task.CompletedTask;
                        });
                        // Exceptions from UpdateColumn are swallowed inside the body, so this step
                        // reports success even when those updates fail.
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                }
                if (!result)
                    return false;
            }
            #endregion Update to V8

            #region Update to V9
            if(DatabaseInfo.CurrentDeviceVersion < 9)
            {
                bool columnsExist = false;
                string columnName = "Editable";
                string tableName = "Contact";
                // TableName and columnName are captured by the transaction lambda below, so the
                // probe and the change always target the same column.
                columnsExist = await ColumnExistsInTable(tableName, columnName);
                result = columnsExist;

                if (!columnsExist)
                {
                    try
                    {
                        string columnType = "INTEGER";
                        // The default is passed as an SQL literal, so AddColumn builds "ALTER
                        // TABLE Contact ADD COLUMN Editable INTEGER DEFAULT 1".
                        string defaultValue = "1";

                        await ConnectionManager.Current.RunInTransactionAsync(connection =>
                        {
                            bool columnExist = false;

                            try
                            {
                                // Existing contacts default to Editable = 1.
                                AddColumn(connection, tableName, columnName, columnType, defaultValue);
                            }
                            catch
                            {
                                columnExist = true;
                            }

                            if (columnExist)
                            {
                                try
                                {
                                    // This path runs only when AddColumn threw. It sets Editable
                                    // to 1 on every contact, including contacts that already held
                                    // another value.
                                    UpdateColumn(connection, tableName, columnName, defaultValue);
                                }
                                catch 
                                {
                                }
                            }
                            return Task.CompletedTask;
                        });
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                }
                if (!result)
                    return false;
            }
            #endregion Update to V9

            #region Update to V10
            // Unlike the earlier steps, V10 has no early return. Its outcome reaches the caller
            // only through the result check after the last region.
            if (DatabaseInfo.CurrentDeviceVersion < 10)
            {
                bool columnsExist = false;
                string columnName = "FolderContactDescription";
                string tableName = "Appointment";
                columnsExist = await ColumnExistsInTable(tableName, columnName);
                result = columnsExist;

                if (!columnsExist)
                {
                    try
                    {
                        string columnType = "text";
                        // An empty default is ignored by AddColumn, so the new column gets no
                        // DEFAULT clause and existing rows read NULL.
                        string defaultValue = "";

                        await ConnectionManager.Current.RunInTransactionAsync(connection =>
                        {
                            bool columnExist = false;

                            try
                            {
                                // With the empty default this builds "ALTER TABLE Appointment ADD
                                // COLUMN FolderContactDescription text".
                                AddColumn(connection, tableName, columnName, columnType, defaultValue);
                            }
                            catch
                            {
                                columnExist = true;
                            }

                            if (columnExist)
                            {
                                try
                                {
                                    UpdateColumn(connection, tableName, columnName, defaultValue);
                                }
                                catch
                                {
                                }
                            }
                            return Task.CompletedTask;
                        });
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                }
            }
            #endregion Update to V10

            // The device version jumps straight to DatabaseInfo.Version, and only when the last
            // step that ran succeeded. Otherwise it stays as it was and the steps repeat on the
            // next call.
            if (result)
                DatabaseInfo.CurrentDeviceVersion = DatabaseInfo.Version;

            return result;
        }

        /// <summary>
        /// Existence is tested by whether a select on the column throws. Any error, including a
        /// missing table, counts as absent.
        /// </summary>
        static async Task<bool> ColumnExistsInTable(string tableName, string columnName)
        {
            try
            {
                // For example, ("Resource", "DocumentsPermissionFlags") gives "SELECT
                // DocumentsPermissionFlags FROM Resource". Unlike the probes in Migrate, this
                // query has no LIMIT.
                string sql = $"SELECT {columnName} FROM {tableName}";
                await Connection.ExecuteAsync(sql);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Table, column, type and default are concatenated into the SQL unquoted, so callers must
        /// pass fixed identifiers and literals.
        /// </summary>
        static void AddColumn(SQLiteConnection connection, string tableName, string columnName, string columnType, string defaultValue = null)
        {
            // For example, ("Contact", "Editable", "INTEGER", "1") gives "ALTER TABLE Contact ADD
            // COLUMN Editable INTEGER DEFAULT 1". SQLite then shows 1 in every existing row.
            string sql = $"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnType}";
            // A null, empty or whitespace default adds no DEFAULT clause, and existing rows read
            // NULL in the new column.
            if (!string.IsNullOrWhiteSpace(defaultValue))
            {
                sql += " DEFAULT " + defaultValue;
            }
            // The statement runs on the connection passed in, which in Migrate is the one handed
            // to the transaction body.
            connection.Execute(sql);
        }

        /// <summary>
        /// Sets the column on every row, with the value inserted unquoted as an SQL literal.
        /// </summary>
        static void UpdateColumn(SQLiteConnection connection, string table, string column, string newValue)
        {
            // For example, ("Contact", "Editable", "1") gives "UPDATE Contact SET Editable =  1
            // WHERE 1 = 1". The condition matches every row.
            string sql = $"UPDATE {table} SET {column} =  {newValue} WHERE 1 = 1";
            connection.Execute(sql);
        }
    }
}
