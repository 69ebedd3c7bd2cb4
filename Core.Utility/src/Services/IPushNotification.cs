/*
 * Push notification service with async initialization, the current device token, and events for
 * token registration and refresh and for notifications received, opened or deleted.
 */
using System;
using System.Threading.Tasks;
using Core.Utility.EventArgs;

namespace Core.Utility.Services
{
    public interface IPushNotification
    {
        string Token { get; }

        Task InitializeAsync();

        void DeviceTokenRegistered(string token);

        event EventHandler OnTokenRegistered;

        event EventHandler OnTokenRefresh;

        event EventHandler<NotificationReceivedEventArgs> OnNotificationReceived;

        /// <summary>
        /// Received and opened events carry NotificationReceivedEventArgs, while the deleted event
        /// and the token events use plain EventArgs.
        /// </summary>
        event EventHandler<NotificationReceivedEventArgs> OnNotificationOpened;

        event EventHandler OnNotificationDeleted;
    }
}
