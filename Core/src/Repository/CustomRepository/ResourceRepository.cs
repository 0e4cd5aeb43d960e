/*
 * Reads resources, among them the stored user, and runs login, logout and resource selection.
 * Login migrates the database and sync data first. When a different user is stored, it only checks
 * the new credentials on the server. Otherwise it synchronizes the enabled modules and resets the
 * appointment and document filters.
 */
using Core.Helpers;
using Core.SAL;
using static Core.SAL.SyncManager;
using Domain;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Repository.CustomRepository
{
    class ResourceRepository : BaseRepository<Resource>, IResourceRepository
    {
        public Task<Resource> GetUserAsync()
        {
            // The stored user is the first resource that has a Password value.
            return ReadConnection.Table<Resource>().Where(res => res.Password != null).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Performs an user login
        /// </summary>
        /// <param name="isInitialLogin">True to indicate the App is being opened</param>
        /// <param name="authType">The authentication type (Active Directory or Manual configured)</param>
        /// <param name="username">The username to login (only for manual configured authentication)</param>
        /// <param name="password">The password to login (only for manual configured authentication)</param>
        /// <returns>One of the LoginResults</returns>
        public async Task<LoginResultEnum> Login(bool isInitialLogin, AuthType authType, string username, string password)
        {
            if (!string.IsNullOrEmpty(username))
                username = username.Trim();
            if (!string.IsNullOrEmpty(password))
                password = password.Trim();

            // A failed migration ends the login before any setting is saved or the server is
            // contacted.
            if (!await DatabaseHelper.Migrate())
                return LoginResultEnum.DatabaseMigrationFailed;
            if (!await SyncHelper.MigrateSync())
                return LoginResultEnum.SyncMigrationFailed;

            AppSettings.Instance.AuthType = authType;
            AppSettings.Instance.Save();

            Resource user = await GetUserAsync();
            if (user != null)
                CoreContext.Current.CurrentUser = user;

            // A stored user with a different username, compared after trimming and
            // case-sensitively, is not replaced here. The server is only asked whether the new
            // credentials exist, giving ChangeUserAct or ServerAddressOrCredentialsInvalid, and no
            // sync or filter reset follows. A bad request becomes a result by parsing its
            // response, and any other exception gives ConnectionError.
            if (user != null && user.Username != username)
            {
                try
                {
                    return (await SyncManager.CheckUserExist(username, password, authType)) ? LoginResultEnum.ChangeUserAct : LoginResultEnum.ServerAddressOrCredentialsInvalid;
                }
                catch (ServiceUtils.BadRequestException e)
                {
                    return (LoginResultEnum)e.BadRequestResponse.Parse();
                }
                catch (Exception)
                {
                    return LoginResultEnum.ConnectionError;
                }
            }

            SyncModuleEnum syncModules = SyncModuleEnum.Nothing;

            // On first login, appointments and contacts both sync whatever their switches say.
            if (AppSettings.Instance.AppointmentSyncEnabled || AppSettings.Instance.FirstLogin)
                syncModules |= SyncModuleEnum.Appointments;
            if (AppSettings.Instance.ContactSyncEnabled || AppSettings.Instance.FirstLogin)
                syncModules |= SyncModuleEnum.Contacts;

            LoginResultEnum result = await SyncManager.SynchronizeAsync(isInitialLogin, syncModules, false, username, password);

            // After a successful first login, contact sync is switched off.
            if (result == LoginResultEnum.Success && AppSettings.Instance.FirstLogin)
            {
                AppSettings.Instance.ContactSyncEnabled = false;
                AppSettings.Instance.Save();
            }

            // Filters and document paging are reset whatever result the sync gave.
            AppointmentsFilterManager.Reset();
            RepoManager.DocumentRepo.ResetFilter();
            RepoManager.DocumentRepo.ResetList();

            return result;
        }

        public async Task RemoveCurrentUser(bool retainServerAddress = false)
        {
            // Read before the reset so that it can be restored when retainServerAddress is true,
            // in which case the database id is set to "-1".
            string serverAddress = AppSettings.Instance.ServerAddress;

            await CoreContext.Current.ResetCurrentInstance();
            CoreContext.Current.Registry.RemoveAll();

            if (retainServerAddress)
            {
                AppSettings.Instance.ServerAddress = serverAddress;
                AppSettings.Instance.DatabaseId = "-1";
                AppSettings.Instance.Save();
            }
        }

        /// <summary>
        /// With excludeResponsible true, resources sharing the current user's signature are left
        /// out. The list then goes through PermissionsHelper.FilterSelectableResources before it is
        /// returned.
        /// </summary>
        public async Task<List<Resource>> FilterByPermission(bool excludeResponsible = true)
        {
            string currentUserSignature = CoreContext.Current.CurrentUser.Signature;
            List<Resource> result = new List<Resource>();

            foreach (Resource res in await RepoManager.ResourceRepo.GetAllAsync())
            {
                if (!excludeResponsible || res.Signature != currentUserSignature)
                {
                    result.Add(res);
                }
            }

            PermissionsHelper.FilterSelectableResources(result);
            return result;
        }
    }
}
