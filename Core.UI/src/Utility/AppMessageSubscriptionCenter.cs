/*
 * Keeps one shared set of app-wide MessagingCenter subscriptions for cloud accounts. On
 * "invalid_token", a SmartRockCloud account is logged out, periodic sync is reinitialised and the
 * Login page becomes the navigation root. On "i_update_data", the sync timer is started.
 * SubscribeAll and UnsubscribeAll toggle _subscribed, so each handler is registered at most once
 * between them.
 */
using Core.Authentication.Model;
using Core.UI.SyncTasks;
using Core.Utility;
using Core.Utility.Resx;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.Utility
{
    public class AppMessageSubscriptionCenter
    {
        //Should be with one instance for each App.

        private bool _subscribed;

        private static readonly object _lockObj = new object();

        private static volatile AppMessageSubscriptionCenter _instance;

        public INavigation Navigation { get; private set; }

        /// <summary>
        /// Double-checked locking: the volatile field lets the unlocked first check see a fully
        /// built instance, and the lock ensures that only one instance is created.
        /// </summary>
        public static AppMessageSubscriptionCenter Instance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new AppMessageSubscriptionCenter();
                    }
                }
            }

            return _instance;
        }

        public void SubscribeAll()
        {
            if (_subscribed)
            {
                return;
            }

            _subscribed = true;

            MessagingCenter.Subscribe<object, object>(this, "invalid_token", async (sender, args) =>
            {
                if (Account.Current.AccountType == AccountType.SmartRockCloud)
                {
                    // LogoutSmartRockAsync is not awaited, so the sync reinitialisation and the
                    // navigation can start before the logout finishes.
                    ServiceLocator.GetService<Authentication.CloudAuthenticationServices.ICloudAuthenticationServiceManager>().LogoutSmartRockAsync(); //make sure old token be destoied.
                    SyncCloudTaskManager.InitialPeriodicSync();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The handler runs on the thread that sent the message, so navigation is
                        // posted to the main thread.
                        await ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Login");
                    });
                }
            });

            MessagingCenter.Subscribe<object, object>(this, "i_update_data", (sender, args) =>
            {
                if (Account.Current.AccountType == AccountType.SmartRockCloud)
                {
                    SyncCloudTaskManager.StartTimerForSync();
                }
            });
        }

        public void UnsubscribeAll()
        {
            // Clearing _subscribed afterwards lets a later SubscribeAll register both handlers
            // again.
            MessagingCenter.Unsubscribe<object, object>(
                this, "invalid_token");

            MessagingCenter.Unsubscribe<object, object>(
                this, "i_update_data");

            _subscribed = false;
        }
    }
}
