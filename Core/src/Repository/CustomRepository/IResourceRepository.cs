/*
 * Extends the Resource repository with asynchronous current-user lookup, login, removal of the
 * current user and permission-based filtering.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Domain;

namespace Core.Repository.CustomRepository
{
    public interface IResourceRepository : IRepository<Resource>
    {
        Task<Resource> GetUserAsync();

        /// <summary>
        /// Reports the outcome as a LoginResultEnum value rather than a bool.
        /// </summary>
        Task<LoginResultEnum> Login(bool isInitialLogin, AuthType authType, string username, string password);

        Task RemoveCurrentUser(bool retainServerAddress = false);

        Task<List<Resource>> FilterByPermission(bool excludeResponsible = true);
    }
}
