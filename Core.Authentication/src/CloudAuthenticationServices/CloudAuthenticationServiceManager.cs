/*
 * Signs in to the company cloud and keeps the REST clients of the current environment. The clients
 * share one HttpClient over the platform's message handler, which puts the token of GetToken into
 * every request that asks for one. A device with no stored token asks for one with its own UUID
 * (client credentials) and keeps it as the anonymous token, so anonymous devices sync too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Core.Authentication.Model;
using Core.Authentication.Services;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Properties;
using Core.Utility.Services;
using Refit;

namespace Core.Authentication.CloudAuthenticationServices
{
    /// <summary>
    /// Holds the sign-in status and the REST clients. UpdateHttpClientServices must run before
    /// GetToken or a login, because both call AuthApiService, which stays null until then.
    /// </summary>
    public class CloudAuthenticationServiceManager : ICloudAuthenticationServiceManager
    {
        /// <summary>
        /// Shared by every client this class and its subclasses create, so every request and
        /// response body goes through the Newtonsoft serializer and its JsonProperty names.
        /// </summary>
        protected static readonly RefitSettings Settings = new RefitSettings(new NewtonsoftJsonContentSerializer());

        /// <summary>
        /// Picks the stored token that GetToken and RemoveToken use: Current follows
        /// Account.Current.Token, and any other type loads the token stored under that type.
        /// </summary>
        private readonly AccountType _accountType;
        /// <summary>
        /// Set only while LoginAsync runs, so that GetToken hands the new password token to the
        /// handler before that token is saved.
        /// </summary>
        private Token _loginToken;

        public CloudAuthenticationServiceManager(AccountType accountType = AccountType.Current)
        {
            _accountType = accountType;
            // The starting status depends only on the stored account type: Authed starts as
            // PasswordLoggedIn and every other type as Anonymous.
            AuthStatus = Account.Current.AccountType == AccountType.Authed ? CloudAuthenticationStatusType.PasswordLoggedIn : CloudAuthenticationStatusType.Anonymous;
        }

        public CloudAuthenticationStatusType AuthStatus { get; private set; }

        public IAuthApi AuthApiService { get; private set; }

        public IPlatformApi PlatformApiService { get; private set; }

        protected HttpClient HttpClient { get; private set; }

        /// <summary>
        /// Builds the clients again for the server of the current environment.
        /// </summary>
        public virtual void UpdateHttpClientServices()
        {
            // The handler receives GetToken to fetch a token for requests and RemoveToken to drop
            // the stored one; the handler decides when it calls them.
            var handler = ServiceLocator.GetService<IHttpMessageHandlerFactory>().GetHttpMessageHandler(GetToken, RemoveToken);
            // The server URL is read on each call, so a change of environment reaches the clients
            // only after this method runs again.
            HttpClient = new HttpClient(handler) { BaseAddress = new Uri(PropertyGenerator.GetServerURL()) };
            AuthApiService = RestService.For<IAuthApi>(HttpClient, Settings);
            PlatformApiService = RestService.For<IPlatformApi>(HttpClient, Settings);
        }

        /// <summary>
        /// Prefers the login token in progress, then the stored token, and only then asks for a new
        /// anonymous token.
        /// </summary>
        public async Task<Token> GetToken()
        {
            if (_loginToken != null)
            {
                return _loginToken;
            }
            var token = _accountType == AccountType.Current ? Account.Current.Token : new Token(_accountType);
            // A null token, or a null or empty access token, falls through to the anonymous
            // request.
            if (!string.IsNullOrEmpty(token?.AccessToken))
            {
                return token;
            }
            // Uses the device UUID as client_id with the client_credentials grant. If the request
            // fails, the exception leaves GetToken and nothing is saved.
            var anonymousToken = await AuthApiService.GetToken(new Dictionary<string, object>
            {
                { "grant_type", "client_credentials" },
                { "client_id", ServiceLocator.GetService<IDeviceInformation>().DeviceUUID }
            });
            anonymousToken.AccountType = AccountType.Anonymous;
            // Saved under Anonymous rather than the manager's account type, so that new
            // Token(AccountType.Anonymous) finds it later.
            anonymousToken.Save();
            // Only an anonymous current account adopts this token. An Authed account keeps its own
            // token, whose access token was empty here.
            if (Account.Current.AccountType == AccountType.Anonymous)
            {
                Account.Current.Token = anonymousToken;
            }
            return anonymousToken;
        }

        /// <summary>
        /// Looks up the token the same way GetToken does. Remove nulls its access token and deletes
        /// the value stored under its account type.
        /// </summary>
        private Task RemoveToken()
        {
            (_accountType == AccountType.Current ? Account.Current.Token : new Token(_accountType))?.Remove();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The three app logins differ only in the app name looked for in the company's AccessApps,
        /// the role taken from the user's roles, and the Account flags they set.
        /// </summary>
        public Task<Account> LanviNoLoginAsync(Account account)
        {
            return LoginAsync(account, "LanviNo", roles => roles?.LanviNoRole, (a, company, user) =>
            {
                a.CompanyLanviNoGranted = company;
                a.UserLanviNoGranted = user;
            }, a => a.LanviNoLoggedIn = true);
        }

        public Task<Account> SmartRockLoginAsync(Account account)
        {
            return LoginAsync(account, "SmartRock", roles => roles?.SmartRockRole, (a, company, user) =>
            {
                a.CompanySmartRockGranted = company;
                a.UserSmartRockGranted = user;
            }, a => a.SmartRockLoggedIn = true);
        }

        public Task<Account> EvraVelLoginAsync(Account account)
        {
            return LoginAsync(account, "EvraVel", roles => roles?.EvraVelRole, (a, company, user) =>
            {
                a.CompanyEvraVelGranted = company;
                a.UserEvraVelGranted = user;
            }, a => a.EvraVelLoggedIn = true);
        }

        /// <summary>
        /// Gets a token for the account's user name and password, reads the user with it and, when
        /// the company and the user are granted the app, saves the account as the current one. A
        /// wrong password throws InvalidTokenException and an unknown user BadRequestException.
        /// </summary>
        private async Task<Account> LoginAsync(Account account, string app, Func<Roles, Role> role, Action<Account, bool, bool> grant, Action<Account> loggedIn)
        {
            // The status stays OnPasswordLogin across both requests, and every exit from this
            // method sets it to Anonymous or PasswordLoggedIn.
            AuthStatus = CloudAuthenticationStatusType.OnPasswordLogin;
            try
            {
                try
                {
                    // Kept in the field rather than a local, so that RequestLoggedInfo, sent
                    // through the handler, gets this token from GetToken.
                    _loginToken = await AuthApiService.GetToken(new Dictionary<string, object>
                    {
                        { "client_id", ServiceLocator.GetService<IDeviceInformation>().DeviceUUID },
                        { "grant_type", "password" },
                        { "username", account.UserName },
                        { "password", account.Password }
                    });
                }
                catch (ApiException e) when (e.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 from the token endpoint becomes InvalidTokenException. Because of the
                    // filter, any other API error reaches the next catch.
                    throw new InvalidTokenException();
                }
                catch (ApiException e)
                {
                    // Any other ApiException becomes BadRequestException carrying the API message.
                    // Exceptions that are not ApiException go straight to the outer catch.
                    throw new BadRequestException(e.Message);
                }
                var info = await PlatformApiService.RequestLoggedInfo();
                // Each role delegate uses ?. on the roles, so a null user, and therefore null
                // roles, gives a null app role.
                var appRole = role(info.User?.Roles);
                account.UUID = info.UUID;
                account.CompanyUUID = info.PlatformCompany?.UUID;
                account.CompanyName = info.PlatformCompany?.Name;
                account.CompanyLogo = info.PlatformCompany?.Logo;
                // Keeps the user name that was typed in when the server sends none.
                account.UserName = info.User?.UserName ?? account.UserName;
                account.FirstName = info.User?.FirstName;
                account.LastName = info.User?.LastName;
                account.Email = info.User?.Email;
                account.Roles = info.User?.Roles;
                account.Avatar = info.Avatar;
                account.Timezone = info.Timezone;
                account.WebAccess = info.WebAccess;
                account.Role = appRole?.Name;
                // A role with no permissions gives an empty list rather than null, so the Count
                // check below can read it.
                account.Permissions = appRole?.Permissions?.ToList() ?? new List<PermissionType>();
                // The grant flags are written even when the login is refused below. The first flag
                // is the company's access to the app, the second whether the user has a role in
                // it.
                grant(account, info.PlatformCompany?.AccessApps?.Contains(app) ?? false, appRole != null);
                // Refused when the company lacks the app, the user lacks the role, or the role
                // grants no permissions. For example, AccessApps holding only SmartRock refuses a
                // LanviNo login: the account comes back filled in but unsaved, no exception is
                // thrown, and the status returns to Anonymous.
                if (info.PlatformCompany?.AccessApps?.Contains(app) != true || appRole == null || account.Permissions.Count == 0)
                {
                    AuthStatus = CloudAuthenticationStatusType.Anonymous;
                    return account;
                }

                // From here on the login is stored: the token becomes Authed, the account is
                // saved, then the current account switches to Authed and is updated.
                _loginToken.AccountType = AccountType.Authed;
                account.AccountType = AccountType.Authed;
                account.Token = _loginToken;
                account.Save();
                Account.Current.CurrentAccountType = AccountType.Authed;
                Account.Current.Update();
                loggedIn(account);
                AuthStatus = CloudAuthenticationStatusType.PasswordLoggedIn;
                return account;
            }
            catch (Exception)
            {
                // Any failure, including the converted exceptions above, leaves the status
                // Anonymous and is rethrown to the caller.
                AuthStatus = CloudAuthenticationStatusType.Anonymous;
                throw;
            }
            finally
            {
                // Cleared on every exit, so GetToken goes back to the stored or anonymous token
                // once the login ends.
                _loginToken = null;
            }
        }

        /// <summary>
        /// Sends this device's UUID with the current UTC time as its login time. Any failure is
        /// logged at debug level and returns false instead of throwing.
        /// </summary>
        public async Task<bool> SyncDeviceInformationAsync()
        {
            try
            {
                await PlatformApiService.RequestUpdateDeviceInfo(new DeviceApp
                {
                    DeviceUUID = ServiceLocator.GetService<IDeviceInformation>().DeviceUUID,
                    LoginTime = DateTime.UtcNow
                });
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return false;
            }
        }

        /// <summary>
        /// Drops the signed-in user's token and details; the account is anonymous again, with the
        /// anonymous token of this device.
        /// </summary>
        public virtual void LogoutSmartRockAsync()
        {
            // Always acts on Account.Current, whatever the manager's account type. The three
            // logged-in flags are cleared before Reset, and Update then stores the account.
            var account = Account.Current;
            account.SmartRockLoggedIn = false;
            account.EvraVelLoggedIn = false;
            account.LanviNoLoggedIn = false;
            account.Reset();
            account.Update();
            AuthStatus = CloudAuthenticationStatusType.Anonymous;
        }
    }
}
