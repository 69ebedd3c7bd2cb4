/*
 * Exercises cloud sign-in from start to end. Each test starts the app through Head.Start, takes
 * the registered ICloudAuthenticationServiceManager from ServiceLocator and drives its async calls
 * through HeadlessForms.Run, which hands back the result or lets the exception reach the
 * assertion. Results are checked on the returned Account, on the shared Account.Current and
 * AuthStatus, and, for the HTTP layer, on the requests that CloudStandIn records. Tests that pass
 * the same data folder to a second start see what the first start saved.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.Authentication.Services;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Services;
using Newtonsoft.Json.Linq;
using StandIns.Host;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>Sign-in against the cloud stand-in, through the services the head registers.</summary>
    public class AuthTests
    {
        public const string User = "demo@lanvino.test";
        public const string Password = "Passw0rd!";

        /// <summary>
        /// With no folder, null goes to Head.Start. UpdateHttpClientServices is reached only
        /// through the concrete CloudAuthenticationServiceManager, so the cast throws if the
        /// registered service is of another type.
        /// </summary>
        static ICloudAuthenticationServiceManager Start(string dataFolder = null)
        {
            Head.Start("Core.Authentication.App", dataFolder);
            var service = ServiceLocator.GetService<ICloudAuthenticationServiceManager>();
            ((CloudAuthenticationServiceManager)service).UpdateHttpClientServices();
            return service;
        }

        static Account Login(ICloudAuthenticationServiceManager service, string user, string password)
        {
            return HeadlessForms.Run(() => service.LanviNoLoginAsync(new Account(AccountType.Cloudbased) { UserName = user, Password = password }));
        }

        [Fact]
        public void LoginSavesTheCompanyUserAndPermissions()
        {
            var folder = Head.NewDataFolder();
            var service = Start(folder);

            var account = Login(service, User, Password);

            Assert.True(account.LanviNoLoggedIn);
            Assert.Equal(AccountType.Authed, Account.Current.AccountType);
            Assert.Equal(CloudAuthenticationStatusType.PasswordLoggedIn, service.AuthStatus);

            // Starting again on the same folder means the checks below can only pass on what the
            // login saved there, not on what the earlier service held in memory.
            Start(folder);
            var current = Account.Current;
            Assert.Equal("Demo Concrete Co.", current.CompanyName);
            Assert.Equal(User, current.UserName);
            Assert.Equal(9, current.Permissions.Count);
            Assert.False(string.IsNullOrEmpty(current.Token.AccessToken));
        }

        [Fact]
        public void FailedLoginsEndInTheirExceptionsOrUngrantedAccounts()
        {
            var service = Start();

            Assert.Throws<InvalidTokenException>(() => Login(service, User, "wrong"));
            Assert.Throws<BadRequestException>(() => Login(service, "nobody@lanvino.test", Password));

            // This user signs in without an exception, yet the account comes back neither logged
            // in nor granted, and Account.Current stays anonymous.
            var account = Login(service, "nolanvino@lanvino.test", Password);
            Assert.False(account.LanviNoLoggedIn);
            Assert.False(account.CompanyLanviNoGranted);
            Assert.True(Account.Current.IsAnonymous);
        }

        [Fact]
        public void LogoutLeavesAnAnonymousAccountWithAToken()
        {
            var service = Start();
            // The anonymous token is read before login so that the last assertion can show logout
            // returns to that same token rather than a fresh one.
            var anonymous = HeadlessForms.Run(() => service.GetToken()).AccessToken;
            Login(service, User, Password);

            service.LogoutSmartRockAsync();

            Assert.True(Account.Current.IsAnonymous);
            Assert.False(Account.Current.LanviNoLoggedIn);
            Assert.Null(Account.Current.CompanyName);
            Assert.Equal(anonymous, HeadlessForms.Run(() => service.GetToken()).AccessToken);
        }

        [Fact]
        public void ATokenTheServerRefusesIsFetchedAgainOnceAndTheRefusalReturned()
        {
            Start();
            var asked = 0;
            // The fetch delegate counts its calls and always yields the token the server refuses.
            // The assertion takes two calls to mean exactly one extra fetch after the 401, with
            // the refusal then returned instead of another retry.
            var handler = ServiceLocator.GetService<IHttpMessageHandlerFactory>().GetHttpMessageHandler(
                () => { asked++; return Task.FromResult(new Token { AccessToken = "revoked" }); }, () => Task.CompletedTask);
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:8000/backend/api/platform/users/me/");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "revoked");

            var response = new HttpClient(handler).SendAsync(request);

            // The ten-second limit keeps a handler that retries without end from hanging the test.
            Assert.True(response.Wait(TimeSpan.FromSeconds(10)), "the request ends");
            Assert.Equal(HttpStatusCode.Unauthorized, response.Result.StatusCode);
            Assert.Equal(2, asked);
        }

        [Fact]
        public void DeviceUpdateAndVersionCheckReachTheServerGzippedWithTheDeviceUuid()
        {
            var service = Start();
            var device = ServiceLocator.GetService<IDeviceInformation>().DeviceUUID;

            Assert.True(HeadlessForms.Run(() => service.SyncDeviceInformationAsync()));
            var details = HeadlessForms.Run(() => service.PlatformApiService.RequestLatestAppVersion((int)GlobleValues.App));

            Assert.Equal("1.0.0", details.AppVersion);
            // Last picks the most recent device-update request. Its uid must match the device
            // UUID. Its body is parsed as JSON, so the recorded body is the content after gzip
            // decoding, and it must carry the same UUID as device_uuid.
            var update = CloudStandIn.Requests().Last(r => ((string)r["path"]).EndsWith("/device/update/"));
            Assert.Equal(device, (string)update["uid"]);
            Assert.Equal("gzip", (string)update["content_encoding"]);
            Assert.Equal(device, (string)JObject.Parse((string)update["body"])["device_uuid"]);
        }
    }
}
