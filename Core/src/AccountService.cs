using System.Threading;
using System.Threading.Tasks;
using Core.Repository;

namespace Core
{
    /// <summary>
    /// The login screen's entry to a login, with the results reduced to those the screen handles.
    /// </summary>
    public sealed class AccountService
    {
        public static AccountService Instance { get; } = new AccountService();

        private AccountService()
        {
        }

        /// <summary>
        /// The login runs to its end, since its sync is one transaction; when the token is
        /// cancelled meanwhile the result is ConnectionError, which the screen leaves alone.
        /// </summary>
        public async Task<LoginResultEnum> Login(CancellationToken cancellationToken, bool isInitialLogin, AuthType authType, string username, string password)
        {
            var result = await RepoManager.ResourceRepo.Login(isInitialLogin, authType, username, password);
            if (cancellationToken.IsCancellationRequested)
                return LoginResultEnum.ConnectionError;

            switch (result)
            {
                case LoginResultEnum.Success:
                case LoginResultEnum.SyncFailedForNetworkError:
                case LoginResultEnum.SyncFailedForException:
                    return LoginResultEnum.Success;
                case LoginResultEnum.WrongLogin:
                case LoginResultEnum.ServerAddressOrCredentialsInvalid:
                    return LoginResultEnum.WrongLogin;
                case LoginResultEnum.NoData:
                case LoginResultEnum.NoAvailableModules:
                    return LoginResultEnum.NoData;
                case LoginResultEnum.LimitOfAccessReached:
                case LoginResultEnum.ChangeUserAct:
                    return result;
                default:
                    return LoginResultEnum.Error;
            }
        }
    }
}
