/*
 * The LanviNo application: applies the theme, configures the page keys, subscribes the message
 * handlers and starts at the splash page, which starts the background services.
 */
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.Utility;
using Core.Utility.Messages;
using Core.Utility.Properties;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI
{
    public class App : Application
    {
        public App()
        {
            Resources = new ResourceDictionary { { "ViewCellTitle", new Style(typeof(Label)) } };
            ThemeManager.ApplyTheme();
            ConfigureNavigationPages.ConfigureNavigation();
            MessagingManager.Instance().SubscribeSendMessageEvent();
            AppMessageSubscriptionCenter.Instance().SubscribeAll();
            AppProperties.Instance().MigrateToNewStorage();
            MainPage = ServiceLocator.GetService<INavigationService>().SetRootPage("Splash");
        }

        static bool _backgroundServicesStarted;

        /// <summary>
        /// Starts the services that run in the background while the app is up, once per run (each splash calls it).
        /// </summary>
        public static void InitBackgroundServices()
        {
            if (_backgroundServicesStarted) return;
            _backgroundServicesStarted = true;
            HeartBeat.Instance().Start();
            AzureImageUpladingTaskManager.StartTimerForUploadAllImages();
            AzureFileUpladingTaskManager.UploadBackupRealmFile();
            SyncDeviceInfoTaskManager.CheckAppVersion();
        }

        protected override void OnSleep()
        {
            GlobleValues.AppStatus = AppStatus.IsInactive;
            MessagingCenter.Send<object, object>(this, "application_sleep", null);
        }

        protected override void OnResume()
        {
            GlobleValues.AppStatus = AppStatus.IsActive;
        }
    }
}
