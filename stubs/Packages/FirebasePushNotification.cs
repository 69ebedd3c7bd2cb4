// Stands in for Plugin.FirebasePushNotification (CrossFirebasePushNotification): registration is recorded, no push ever
// arrives and the token stays empty.
namespace Plugin.FirebasePushNotification.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public interface IFirebasePushNotification
    {
        string Token { get; }
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        event FirebasePushNotificationDataEventHandler OnNotificationDeleted;
        Task RegisterForPushNotifications();
    }
}

namespace Plugin.FirebasePushNotification
{
    using System.Threading.Tasks;
    using Plugin.FirebasePushNotification.Abstractions;
    using StandIns;

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new NoPush();
    }

    internal class NoPush : IFirebasePushNotification
    {
        /// <summary>
        /// The token is always empty and none of the four events is ever raised here. The plugin
        /// gives the Firebase registration token and raises these events on token refresh and when
        /// pushes arrive or are opened.
        /// </summary>
        public string Token => "";
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        public event FirebasePushNotificationDataEventHandler OnNotificationDeleted;

        public Task RegisterForPushNotifications()
        {
            Say.Record("FirebasePushNotification.Register");
            return Task.CompletedTask;
        }
    }
}
