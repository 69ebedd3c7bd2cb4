/*
 * Sends device information to the cloud and checks whether a newer app version is published.
 * CheckAppVersion compares the server's version string with the installed version from IAppInfo.
 * When the server's version is greater, it sends a MessagingCenter message whose confirm action
 * opens the store page for the current platform and app type. A static flag limits the check to
 * once per process unless the server marks the update as forced.
 */
using System.Threading.Tasks;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.Utility;
using Core.Utility.Messages;
using Xamarin.Forms;
using System;
using Core.Utility.Services;

namespace Core.UI.SyncTasks
{
    public static class SyncDeviceInfoTaskManager
    {
        private static bool VersionChecked;

        /// <summary>
        /// The service's result is returned from the task but not passed on to the caller.
        /// </summary>
        public static async Task SyncDeviceInformation()
        {
            await TaskManager.StartNetworkBackgroundTask(async token =>
            {
                var service = ServiceLocator.GetService<ICloudAuthenticationServiceManager>();
                return await service.SyncDeviceInformationAsync();
            });
        }

        public static async void CheckAppVersion()
        {
            //Preventing multiple Version check for app.
            if (VersionChecked) return;
            // The flag is set before the request, so a null or failed response also prevents later
            // checks.
            VersionChecked = true;

            var appDetails = await TaskManager.StartNetworkBackgroundTask(async token =>
            {
                var service = ServiceLocator.GetService<ICloudAuthenticationServiceManager>();
                var appDetails = await service.PlatformApiService.RequestLatestAppVersion((int) GlobleValues.App);
                return appDetails;
            }) as AppDetails;

            if (appDetails == null) return;
            if(appDetails.ForceUpdate)
                VersionChecked = false;
            var apiVersion = new Version(appDetails.AppVersion);
            var appInfo = ServiceLocator.GetService<IAppInfo>();
            // Both strings must parse as System.Version. For example, 2.4.0 against 2.3.9 gives a
            // CompareTo result of 1 and shows the prompt, while an equal or older server version
            // shows nothing.
            var assemblyVersion = new Version(appInfo.AppVersion);

            var result = apiVersion.CompareTo(assemblyVersion);
            var uri = "";

            if (result > 0)
            {
                Logger.Debug("Api App Version is greater");
                
                // Forced updates are shown as a corner message and others as an OK/Cancel prompt.
                // The store link is chosen and opened only when the user confirms.
                MessagingCenter.Send<object, Message>(result, "message", new Message()
                {
                    Title = StringService.GetLocalizedString("all_appversion_greatermessage"),
                    Text = StringService.GetLocalizedString("all_appversion_greatermessage"),
                    Code = 35,
                    Type = appDetails.ForceUpdate ? MessageType.CornerMessage : MessageType.OkCancel,
                    ConfirmAction = () =>
                    {
                        switch (GlobleValues.App)
                        {
                            case AppType.SmartRock:
                            {
                                // iOS gets the App Store page and other platforms get the Play
                                // Store page for this app type.
                                uri = Device.RuntimePlatform == Device.iOS
                                ? "https://itunes.apple.com/ca/developer/example-apps/id100000001"
                                : "https://play.google.com/store/apps/details?id=com.example.smartrock2";
                                break;
                            }

                            case AppType.LanviNo:
                            {
                                uri = Device.RuntimePlatform == Device.iOS
                                    ? "https://itunes.apple.com/ca/developer/example-apps/id100000001"
                                    : "https://play.google.com/store/apps/details?id=com.example.lanvino";
                                break;
                            }
                            case AppType.EvraVel:
                            {
                                uri = Device.RuntimePlatform == Device.iOS
                                    ? "https://itunes.apple.com/ca/developer/example-apps/id100000002"
                                    : "https://play.google.com/store/apps/details?id=com.example.evravel2";
                                break;
                            }
                        }
                        Device.OpenUri(new Uri(uri));
                    }
                });

            }
        }
    }
}
