/*
 * Bridges the Firebase push plugin to this app's IPushNotification events. InitializeAsync first
 * registers with the plugin and then attaches handlers. These handlers copy the token, turn
 * payloads into string-only dictionaries and re-raise each plugin event with this object as
 * sender. Token changes when the plugin refreshes it or through DeviceTokenRegistered, which also
 * raises OnTokenRegistered.
 */
namespace Core.Utility.Services
{
	using Plugin.FirebasePushNotification;
	using Plugin.FirebasePushNotification.Abstractions;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public class PushNotification : IPushNotification
	{
		public event EventHandler OnTokenRegistered = delegate { };

		public event EventHandler OnTokenRefresh = delegate { };

		public event EventHandler<Core.Utility.EventArgs.NotificationReceivedEventArgs> OnNotificationReceived = delegate { };

		public event EventHandler<Core.Utility.EventArgs.NotificationReceivedEventArgs> OnNotificationOpened = delegate { };

		public event EventHandler OnNotificationDeleted = delegate { };

		public string Token { get; private set; } = null;

		public async Task InitializeAsync()
		{
			await CrossFirebasePushNotification.Current.RegisterForPushNotifications();
			// Handlers are attached only after registration completes, and each call to
			// InitializeAsync attaches another set of them.
			CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
			{
				this.Token = CrossFirebasePushNotification.Current.Token;
				OnTokenRefresh?.Invoke(this, new EventArgs());
			};

			CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
			{
				// A notification with an empty payload raises no event at all.
				if (p.Data.Count == 0)
				{
					return;
				}
				var data = new Dictionary<string, string>();
				foreach (KeyValuePair<string, object> item in p.Data)
				{
					// Values that are not strings are dropped, so the payload {"id":"7","count":3}
					// becomes {"id":"7"}.
					if (item.Value is string)
					{
						var currentValue = item.Value as string;
						data.Add(item.Key, currentValue);
					}
				}


				this.OnNotificationReceived?.Invoke(this, new Core.Utility.EventArgs.NotificationReceivedEventArgs { Data = data });
			};

			CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
			{
				// Applies the same empty-payload rule and string filtering as the received
				// handler.
				if (p.Data.Count == 0)
				{
					return;
				}

				var data = new Dictionary<string, string>();
				foreach (KeyValuePair<string, object> item in p.Data)
				{
					if (item.Value is string)
					{
						var currentValue = item.Value as string;
						data.Add(item.Key, currentValue);
					}
				}

				this.OnNotificationOpened?.Invoke(this, new Core.Utility.EventArgs.NotificationReceivedEventArgs { Data = data });
			};

			CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
			{
				this.OnNotificationDeleted?.Invoke(this, new EventArgs());
			};
		}


		public void DeviceTokenRegistered(string token)
		{
			Token = token;
			// The empty-delegate initializer keeps this Invoke from failing when no one has
			// subscribed.
			OnTokenRegistered.Invoke(this, new EventArgs());
		}
	}
}
