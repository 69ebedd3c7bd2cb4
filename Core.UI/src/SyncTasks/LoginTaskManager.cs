/*
 * Runs a login for the current app type inside a network background task and turns the task's
 * result back into an account, null or a thrown exception.
 */
using System.Threading.Tasks;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Services;

namespace Core.UI.SyncTasks
{
    public static class LoginTaskManager
    {
        /// <summary>
        /// The background task reports failures as returned IException objects rather than by
        /// throwing. This method rethrows only bad-request and invalid-token errors and maps every
        /// other failure to null.
        /// </summary>
        public static async Task<object> Login(Account loginInput = default(Account), bool byUser = true)
        {
            var loginResult = await TaskManager.StartNetworkBackgroundTask(async token =>
            {
                var service = ServiceLocator.GetService<ICloudAuthenticationServiceManager>();
                var account = Account.Current;
                switch (GlobleValues.App)
                {
                    case AppType.SmartRock:
                    {
                        // A login call is made only when credentials are passed or the stored
                        // account is already logged in for this app. Otherwise the current account
                        // is returned unchanged.
                        if (loginInput != null || account.SmartRockLoggedIn)
                        {
                            account = await service.SmartRockLoginAsync(loginInput);
                        }
                        break;
                    }
                    case AppType.EvraVel:
                    {
                        // This app type has no login path here, so its result is always null.
                        account = null;
                        break;
                    }
                    case AppType.LanviNo:
                    {
                        if (loginInput != null || account.LanviNoLoggedIn)
                        {
                            account = await service.LanviNoLoginAsync(loginInput);
                        }
                        break;
                    }
                }

                return account;
            }, byUser ? "Login..." : null, 15);

            if (loginResult != null && loginResult is IException)
            {
                if (loginResult is BadRequestException)
                {
                    throw loginResult as BadRequestException;
                }
                if (loginResult is InvalidTokenException)
                {
                    throw loginResult as InvalidTokenException;
                }
                return null;
            }

            return loginResult;
        }
    }
}
