/*
 * Runs a full server sync and reports its outcome as a LoginResultEnum. SynchronizeAsync prepares
 * the database on the first login, replays queued operations, refreshes recent appointment costs
 * once, and then runs DoSynchronization inside one database transaction. DoSynchronization logs
 * in, which stores the server reply in the shared LoginInfo, replaces the local resource rows and
 * writes module permissions into AppSettings. It then runs the sync modules in a fixed order and
 * logs out. A result other than Success throws inside the transaction so the synced data rolls
 * back, and HandleNoConnectionError maps exceptions to results.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Core.Repository;
using Newtonsoft.Json;
using System.Linq;
using Core.SAL.DTO;
using Core.SAL.SyncModules;
using Core.Source.Services.EventQueue;
using Core.Source.Utils;
using Core.Utils;
using Domain;
using SQLite;
using Core.Source;
using Core.Helpers;

namespace Core.SAL
{
    public static class SyncManager
    {
        
        #region DTOs
        
        /// <summary>
        /// Reply of the checkUserExist and login actions; Login keeps it in LoginInfo, which
        /// DoSynchronization passes to each module sync it runs.
        /// </summary>
        public class LoginResultDto
        {
            public string SessionId { get; set; }
            /// <summary>
            /// Compared ordinally as a plain string in Login; an empty value or one sorting below
            /// the threshold there makes Login use fixed permissions instead of the flag fields
            /// below.
            /// </summary>
            public string ServletVersion { get; set; }
            public int UserId { get; set; }
            public DateTime NewSyncDate { get; set; }
            /// <summary>
            /// Cast directly to Permission for the contacts module; the next three fields map the
            /// same way to appointments, documents and cases.
            /// </summary>
            public int ContactsFlags { get; set; }
            public int AppointmentsFlags { get; set; }
            public int DocumentsFlags { get; set; }
            public int CasesFlags{ get; set; }
            public bool JudicialDataAccess { get; set; }
            /// <summary>
            /// Saved as the local resource's Password, so later non-initial logins send it back in
            /// the token parameter.
            /// </summary>
            public string Token { get; set; }
        }

        /// <summary>
        /// Generic page of changes for one entity type, split into new, modified and deleted
        /// values, with a flag for a further page.
        /// </summary>
        public class SyncResultDto<T>
        {
            public List<T> NewValues { get; set; }

            public List<T> ModifiedValues { get; set; }

            public List<T> DeletedValues { get; set; }

            public bool NextPage { get; set; }
        }

        public class RequestResponseDto
        {
            public bool Result { get; set; }
            public string Message { get; set; }
        }

        #endregion

        /// <summary>
        /// Set by every Login call, including to null when the post yields nothing, and read by
        /// Logout and by each module sync in DoSynchronization.
        /// </summary>
        private static LoginResultDto LoginInfo { get; set; }

        /// <summary>
        /// The user of the last login, known already while its sync runs, before CurrentUser is.
        /// </summary>
        internal static int? LoggedInUserId => LoginInfo?.UserId;

        #region Sync Requests
        
        /// <summary>
        /// Returns true whenever PostAsync yields a non-null result; the contents of that result
        /// are not inspected. Unlike Login, this call sends the plain password and no application
        /// id.
        /// </summary>
        public static async Task<bool> CheckUserExist(string username, string password, AuthType authType)
        {
            var url = CoreContext.Current.CompleteServerUrl;

            ServiceUtils.SessionCookie = null;
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", "checkUserExist"),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("databaseId", AppSettings.Instance.DatabaseId),
                new KeyValuePair<string, string>("applicationVersion","1"),
                new KeyValuePair<string, string>("authType", ((int)authType).ToString()),
            };
            var response = await ServiceUtils.PostAsync<LoginResultDto>(url, parameters, 20);
            return (response != null);
        }
        
        /// <summary>
        /// On success, makes the returned user the only stored Resource, applies the module
        /// permissions and saves AppSettings. It returns false for an empty reply or a session id
        /// that is empty or "0".
        /// </summary>
        public static async Task<bool> Login(SQLiteConnection connection, bool isInitialLogin, AuthType authType, string username, string password)
        {
            var url = CoreContext.Current.CompleteServerUrl;
            var loginSuccess = false;
            ServiceUtils.SessionCookie = null;
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", "login"),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("databaseId", AppSettings.Instance.DatabaseId),
                new KeyValuePair<string, string>("applicationId", ((int)CoreContext.Current.ApplicationType).ToString()),
                new KeyValuePair<string, string>("authType", ((int)authType).ToString()),
            };

            // An initial login sends the typed password. Later logins send the stored token, which
            // is the Token of the previous login saved below as the resource Password.
            if (isInitialLogin)
            {
                parameters.Add(new KeyValuePair<string, string>("password", password));
            } else
            {
                parameters.Add(new KeyValuePair<string, string>("token", password));
            }
            LoginInfo = await ServiceUtils.PostAsync<LoginResultDto> (url, parameters, 20);
            if (LoginInfo != null) {
                loginSuccess  = LoginInfo.SessionId != string.Empty && LoginInfo.SessionId != "0"; 
                if (loginSuccess) {
                    var resource = new Resource
                    {
                        ServerId = LoginInfo.UserId,
                        Username = username,
                        Password = LoginInfo.Token,
                    };
                    // DeleteAll before Add replaces whatever resources were stored with the
                    // logged-in user. DoSynchronization later reads this row back by username.
                    RepoManager.ResourceRepo.DeleteAll(connection);
                    RepoManager.ResourceRepo.Add(connection, resource);
                    // Because the comparison is ordinal on strings, a missing version also counts
                    // as old.
                    var isOldVersion = string.IsNullOrEmpty(LoginInfo.ServletVersion) || string.Compare(LoginInfo.ServletVersion, "20150907", StringComparison.Ordinal) < 0;
                    var appSettings = AppSettings.Instance;
                    if (isOldVersion)
                    {
                        // Old servers get fixed permission values here instead of the flags they
                        // return.
                        appSettings.ContactsModulePermission = (Permission)62;
                        appSettings.AppointmentsModulePermission = (Permission)30;
                        appSettings.DocumentsModulePermission = (Permission)6;
                        appSettings.CasesModulePermission = (Permission)6;
                    } else
                    {
                        appSettings.ContactsModulePermission = (Permission)LoginInfo.ContactsFlags;
                        appSettings.AppointmentsModulePermission = (Permission)LoginInfo.AppointmentsFlags;
                        appSettings.DocumentsModulePermission = (Permission)LoginInfo.DocumentsFlags;
                        appSettings.CasesModulePermission = (Permission)LoginInfo.CasesFlags;
                    }
                    appSettings.JudicialDataAccess = LoginInfo.JudicialDataAccess;
                    // Saving before the check keeps the new permissions stored even when the login
                    // is rejected below.
                    appSettings.Save();
                    if (!appSettings.AnyModulesEnabled)
                    {
                        // Carries the NoAvailableModules code as its cause for DoSynchronization's
                        // BadRequestException handler. Because loginActionResult stays null there,
                        // the explicit NoAvailableModules check is what still triggers Logout.
                        throw new ServiceUtils.BadRequestException(new BadRequestResponseDto {Cause = ((int)LoginResultEnum.NoAvailableModules).ToString()});
                    }
                }
            }

            return loginSuccess;
        }

        /// <summary>
        /// Uses the user and session ids from the last Login, so it needs a prior Login that set
        /// LoginInfo. The session cookie is cleared once the post returns.
        /// </summary>
        public static async Task<bool>Logout()
        {
            var url = CoreContext.Current.CompleteServerUrl;
            
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string> ("action", "logout"),
                new KeyValuePair<string, string> ("userId", LoginInfo.UserId.ToString()),
                new KeyValuePair<string, string> ("sessionId", LoginInfo.SessionId),
            };
            var logoutSuccess = await ServiceUtils.PostAsync(url, parameters);
            ServiceUtils.SessionCookie = null;
            return logoutSuccess;
        }
        #endregion
        

        /// <summary>
        /// Steps run in a fixed order: database setup, queued operations, the one-time cost
        /// refresh, then the transactional sync. Each earlier step can end the call with its own
        /// result.
        /// </summary>
        public static async Task<LoginResultEnum> SynchronizeAsync(bool isInitialLogin, SyncModuleEnum modulesToSync,
            bool forceSync = false, string username = null, string password = null)
        {
            var loginResult = LoginResultEnum.ConnectionError;
            // The local database must be initialized before anything reads it on the first login.
            // A failed setup stops the sync with DatabaseMigrationFailed.
            if (AppSettings.Instance.FirstLogin)
            {
                var isSucceeded = await DatabaseHelper.Initialize();
                if (!isSucceeded)
                {
                    return LoginResultEnum.DatabaseMigrationFailed;
                }
            }

            // Pending queued operations run before the sync. Any failure they raise is swallowed,
            // so it never stops the sync.
            try
            {
                await EventQueue.Current.ExecutePendingOperationsAsync();
            } catch (Exception)
            {
            }
            
            // Runs once per existing install, when this is not the first login and the migration
            // flag is unset. On failure, the alert flag is reset and the call returns
            // ConnectionError for HttpRequestException or TaskCanceledException and
            // InvalidDataError otherwise. The migration flag then stays unset, so the next sync
            // tries again.
            if (!AppSettings.Instance.FirstLogin && !AppSettings.Instance.AppointmentCostsMigrationCompleted)
            {
                CoreContext.Current.ShowAppointmentCostsAlert = true;
                try
                {
                    await ConnectionManager.Current.RunInTransactionAsync(async connection =>
                    {
                        await SyncCostsForExistingAppointmentsAsync(connection);
                    });
                } catch (Exception e)
                {
                    CoreContext.Current.ShowAppointmentCostsAlert = false;
                    return e is HttpRequestException || e is TaskCanceledException
                        ? LoginResultEnum.ConnectionError
                        : LoginResultEnum.InvalidDataError;
                }
            }
            
            // Also reached on the first login, so a fresh install marks the cost refresh as done
            // without running it.
            AppSettings.Instance.AppointmentCostsMigrationCompleted = true;
            AppSettings.Instance.Save();

            try
            {
                var authType = AppSettings.Instance.AuthType;
                // Everything here shares one transaction. Throwing on a non-Success result undoes
                // the contact deletions and partial module syncs made by DoSynchronization.
                await ConnectionManager.Current.RunInTransactionAsync(async connection =>
                {
                    //Fix wrongly synchronized contact references before the login process.
                    await FixContactReferences(connection);

                    // Contact references are fixed both before and after the sync; the second pass
                    // covers the freshly synced data.
                    loginResult = await DoSynchronization(connection, isInitialLogin, modulesToSync, authType,
                            forceSync, username, password);
                        
                    if (loginResult != LoginResultEnum.Success)
                    {
                        throw new Exception("Sync failed, do a rollback");
                    }
                    // The settings flag is cleared only after Success, so a failed sync leaves it
                    // set and the next run repeats the forced deletions and syncs.
                    CoreContext.Current.Registry.Store(AppSettings.SettingsFlagKey,
                        AppSettingsValidationError.None);
                    await FixContactReferences(connection);
                });
            } catch (Exception exception)
            {
                // A failure after the sync set Success (the last fix or the commit) has rolled the
                // synced data back as well.
                if (loginResult == LoginResultEnum.Success)
                {
                    // Only failures that occur after Success are remapped. For earlier failures,
                    // the thrown rollback exception is expected and loginResult already holds the
                    // real cause.
                    loginResult = HandleNoConnectionError(exception, CoreContext.Current.CurrentUser, true);
                }
            }

            return loginResult;

        }

        
        /// <summary>
        /// Logs in, runs the requested module syncs and logs out on the caller's transaction
        /// connection. Each module sync depends on LoginInfo having been set by Login first.
        /// </summary>
        private static async Task<LoginResultEnum> DoSynchronization(SQLiteConnection connection, bool isInitialLogin, SyncModuleEnum modulesToSync, AuthType authType, bool forceSync = false,
            string username = null, string password = null)
        {
            var loginResult = LoginResultEnum.ConnectionError;
            
            // With a stored user, its username always wins. Its saved token is used unless a
            // password was passed in.
            Resource user = CoreContext.Current.CurrentUser;
            if (user != null)
            {
                username = user.Username;
                password = string.IsNullOrEmpty(password) ? user.Password : password;
            }

            // Example: with modulesToSync 0, forceSync false, no pending settings flag and a
            // stored user, the login is skipped and Success is returned without contacting the
            // server.
            var hasToSync = forceSync || modulesToSync != 0;
            var forceContactsSync = false;

            // Any pending flag other than None or IndexesRequired forces a sync.
            // CompleteSyncRequired clears addresses and contacts, while ContactsSyncRequired
            // clears contacts only; both force the contacts module even when it was not requested.
            var syncFlag = CoreContext.Current.Registry.Read(AppSettings.SettingsFlagKey,
                AppSettingsValidationError.None);
            if (syncFlag != AppSettingsValidationError.None &&
                syncFlag != AppSettingsValidationError.IndexesRequired)
            {
                if (syncFlag == AppSettingsValidationError.CompleteSyncRequired)
                {
                    RepoManager.AddressRepo.DeleteAll(connection, false);
                }

                if (syncFlag == AppSettingsValidationError.ContactsSyncRequired ||
                    syncFlag == AppSettingsValidationError.CompleteSyncRequired)
                {
                    RepoManager.ContactRepo.DeleteAll(connection, false);
                    forceContactsSync = true;
                }

                hasToSync = true;
            }

            // A login also happens when no user is stored, since there is no local user to carry
            // on with.
            if (hasToSync || user == null)
            {
                bool? loginActionResult = null;
                try
                {
                    //Login, request SessionId
                    loginActionResult = await Login(connection, isInitialLogin, authType, username, password);
                    //After a login we have to refresh the resource instance
                    user = connection.Table<Resource>().Single(res => res.Username == username && res.Password != null);

                    // On a successful login, resources and system tables always sync first, ahead
                    // of any requested module. SyncModuleAction is told which module is starting.
                    if (loginActionResult.Value)
                    {
                        #region Sync Operations
                        //Resources
                        if (CoreContext.Current.SyncModuleAction != null)
                        {
                            CoreContext.Current.SyncModuleAction(SyncModuleEnum.Resources);
                        }
                        await SyncModuleManager.ResourceSyncModule.Sync(LoginInfo, connection, true);

                        //System Tables
                        if (CoreContext.Current.SyncModuleAction != null)
                        {
                            CoreContext.Current.SyncModuleAction(SyncModuleEnum.SystemTables);
                        }
                        await SyncModuleManager.SystemTableSyncModule.Sync(LoginInfo, connection, true);

                        //Contacts
                        if ((modulesToSync.HasFlag(SyncModuleEnum.Contacts)) || forceContactsSync)
                        {
                            if (CoreContext.Current.SyncModuleAction != null)
                            {
                                CoreContext.Current.SyncModuleAction(SyncModuleEnum.Contacts);
                            }
                            await SyncModuleManager.ContactSyncModule.Sync(LoginInfo, connection);
                        }

                        //Appointments
                        if (syncFlag == AppSettingsValidationError.AppointmentsSyncRequired)
                        {
                            if (CoreContext.Current.SyncModuleAction != null)
                            {
                                CoreContext.Current.SyncModuleAction(SyncModuleEnum.Appointments);
                            }

                            var resources = new List<int>();
                            foreach (var resource in RepoManager.ResourceRepo.GetAll(connection))
                            {
                                if (!AppSettings.Instance.AppointmentEnabledResources.Contains(resource.ServerId))
                                {
                                    resources.Add(resource.ServerId);
                                }
                            }
                            RepoManager.AppointmentRepo.DeleteAllAppointmentsForResource(connection, resources, user);
                            if (AppSettings.Instance.AppointmentPendingResources.Any())
                            {
                                await SyncModuleManager.AppointmentMigrationSyncModule.Sync(LoginInfo, connection);
                            }

                            var filterResources = AppointmentsFilterManager.Current.ReadResource();
                            if (filterResources != null)
                            {
                                // Example: user 5, filter [5, 7] and only 3 enabled. RemoveAll
                                // leaves [], then the user is added back, giving [5]. A filter
                                // that never held the user stays without it.
                                var userFilter = user != null && filterResources.Contains(user.ServerId);
                                filterResources.RemoveAll(resId =>
                                    !AppSettings.Instance.AppointmentEnabledResources.Contains(resId));
                                if (userFilter && !filterResources.Contains(user.ServerId))
                                {
                                    filterResources.Add(user.ServerId);
                                }
                                AppointmentsFilterManager.Current.StoreFilter(filterResources);
                            }

                        }

                        // Costs and timesheets come with their appointments, so they pull them.
                        if (modulesToSync.HasFlag(SyncModuleEnum.Appointments) || modulesToSync.HasFlag(SyncModuleEnum.CostsWS) ||
                            modulesToSync.HasFlag(SyncModuleEnum.Invoicing))
                        {
                            if (CoreContext.Current.SyncModuleAction != null)
                            {
                                CoreContext.Current.SyncModuleAction(SyncModuleEnum.Appointments);
                            }
                            await SyncModuleManager.ResourceAppointmentSyncModule.Sync(LoginInfo, connection);
                            await SyncModuleManager.AppointmentSyncModule.Sync(LoginInfo, connection);
                            await SyncModuleManager.FolderSyncModule.Sync(LoginInfo, connection);
                        }
                        else if (modulesToSync.HasFlag(SyncModuleEnum.Cases))
                        {
                            // Cases alone still sync folders, but not the appointment modules.
                            await SyncModuleManager.FolderSyncModule.Sync(LoginInfo, connection);
                        }
                        #endregion
                        loginResult = LoginResultEnum.Success;
                    }


                }
                catch (ServiceUtils.BadRequestException exception)
                {
                    // A server rejection maps straight to a LoginResultEnum. For
                    // LimitOfAccessReached, a numeric message is kept as MaxAllowedLogins.
                    loginResult = (LoginResultEnum)exception.BadRequestResponse.Parse();
                    if (loginResult == LoginResultEnum.LimitOfAccessReached && int.TryParse(exception.BadRequestResponse.Message, out var maxAllowedLogins))
                    {
                        CoreContext.Current.MaxAllowedLogins = maxAllowedLogins;
                    }
                }
                catch (Exception exception)
                {
                    // For any other exception, the server URL is checked first: if it cannot be
                    // parsed the result is BadUriFormat, and otherwise HandleNoConnectionError
                    // classifies the exception.
                    try
                    {
                        // Check if our URI is valid
                        new Uri(CoreContext.Current.CompleteServerUrl);
                        loginResult = HandleNoConnectionError(exception, user, hasToSync);
                    }
                    catch (Exception)  
                    {
                        loginResult = LoginResultEnum.BadUriFormat;
                    }
                }
                // Logout runs whenever Login returned, whether true or false, and also for the
                // NoAvailableModules rejection thrown by Login. Errors from Logout are ignored so
                // they cannot change the result.
                if ((loginActionResult != null || loginResult == LoginResultEnum.NoAvailableModules))
                {
                    try
                    {
                        await Logout();
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // No sync is needed and a user is stored, so the call proceeds as Success without
                // any server call.
                loginResult = LoginResultEnum.Success;
            }

            // Accepted results, including both partial failures, reload CurrentUser from the
            // database so that it holds the newest token.
            if (user != null && isValidSyncResult(loginResult))
            {
                //We need to refresh the resource instance to keep the Token
                user = connection.Table<Resource> ().Single (res => res.Username == username && res.Password != null);
                CoreContext.Current.CurrentUser = user;
            }


            // When a forced sync was pending, any result other than Success, including the partial
            // failures, is reported as ConnectionError.
            if (loginResult != LoginResultEnum.Success && syncFlag != AppSettingsValidationError.None &&
                syncFlag != AppSettingsValidationError.IndexesRequired)
            {
                loginResult = LoginResultEnum.ConnectionError;
            }
            // Even an offline Success becomes NoAvailableModules when the stored permissions
            // enable no module.
            if (isValidSyncResult(loginResult) && !AppSettings.Instance.AnyModulesEnabled)
            {
                loginResult = LoginResultEnum.NoAvailableModules;
            }
            return loginResult;
        }

        /// <summary>
        /// Network exceptions (HttpRequestException, TaskCanceledException) are told apart from
        /// other exceptions, and only the other exceptions are logged. With a stored user, a sync
        /// failure gives a partial-failure result and no sync gives Success; without a user, the
        /// result is ConnectionError or InvalidDataError. Example: a timeout during a sync with a
        /// user gives SyncFailedForNetworkError.
        /// </summary>
        private static LoginResultEnum HandleNoConnectionError(Exception exception, Resource user, bool hasToSync)
        {
            var loginResult = LoginResultEnum.ConnectionError;
            if ((exception is HttpRequestException) || (exception is TaskCanceledException))
            {
                if (hasToSync)
                {
                    loginResult = user != null
                        ? LoginResultEnum.SyncFailedForNetworkError
                        : LoginResultEnum.ConnectionError;
                }
                else
                {
                    loginResult = user != null ? LoginResultEnum.Success : LoginResultEnum.ConnectionError;
                }
            }
            else
            {
                Logger.Log(exception);
                if (hasToSync)
                {
                    // On the first login, an exception gives InvalidDataError even when a user is
                    // stored.
                    loginResult = user != null && !AppSettings.Instance.FirstLogin
                        ? LoginResultEnum.SyncFailedForException
                        : LoginResultEnum.InvalidDataError;
                }
                else
                {
                    loginResult = user != null ? LoginResultEnum.Success : LoginResultEnum.InvalidDataError;
                }
            }
            return loginResult;
        }

        private static async Task FixContactReferences(SQLiteConnection connection)
        {
            await new ContactReferenceSyncModule().Sync(connection);
        }

        /// <summary>
        /// Accepts Success and both SyncFailed results. DoSynchronization uses it to decide whether
        /// to reload CurrentUser and whether to check for enabled modules.
        /// </summary>
        private static bool isValidSyncResult(LoginResultEnum result)
        {
            switch (result)
            {
            case LoginResultEnum.SyncFailedForNetworkError:
            case LoginResultEnum.SyncFailedForException:
            case LoginResultEnum.Success:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Targets server-known appointments (ServerId above 0) whose StartDate is at or after now
        /// minus 14 days. It fetches their costs from the server, links each cost to its local
        /// appointment Id, and replaces the local costs of those appointments.
        /// </summary>
        private static async Task SyncCostsForExistingAppointmentsAsync(SQLiteConnection connection)
        {
            var appointmentModule = Injector.Resolve<AppointmentModule>();
            var minAppointmentDate = DateTime.Now.AddDays(-14);
            var appointmentsToUpdate = RepoManager.AppointmentRepo.Where(connection,
                app => app.ServerId > 0 && app.StartDate >= minAppointmentDate);
            var appointmentsIds = appointmentsToUpdate.Select(app => app.ServerId).ToList();
            if (appointmentsIds.IsNullOrEmpty())
            {
                return;
            }
            var costs = await appointmentModule.GetCostsFromAppointmentsIdsAsync(appointmentsIds);
            if (costs.IsNullOrEmpty())
            {
                return;
            }
            // Maps server id to local id so that each fetched cost can be linked to its local
            // appointment row.
            var localAppointmentsByServerId = appointmentsToUpdate.ToDictionary(app => app.ServerId, app => app.Id);
            var appointmentsServerIds = localAppointmentsByServerId.Keys.ToList();
            var localCosts = RepoManager.AppointmentCostRepo.Where(connection,
                ac => appointmentsServerIds.Contains(ac.AppointmentServerId));
            foreach (var cost in costs)
            {
                cost.AppointmentId = localAppointmentsByServerId[cost.AppointmentServerId];
            }
            // Delete then Add replaces the old cost rows. When no appointments or no costs are
            // found, the method returns earlier and the old costs stay.
            RepoManager.AppointmentCostRepo.Delete(connection, localCosts);
            RepoManager.AppointmentCostRepo.Add(connection, costs);
        }
    }
}
