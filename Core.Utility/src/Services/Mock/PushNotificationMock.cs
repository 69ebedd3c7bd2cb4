/*
 * Stands in for the Firebase-backed push service without any plugin. Each trigger method raises
 * its matching event directly, so callers can simulate token refresh and received, opened or
 * deleted notifications. InitializeAsync and DeviceTokenRegistered do nothing, and Token changes
 * only when it is set directly.
 */
namespace Core.Utility.Services.Mock
{
	using System;
	using System.Threading.Tasks;

	public class PushNotificationMock : IPushNotification
	{
		/// <summary>
		/// Every event starts with an empty delegate, so raising it never hits a null handler list.
		/// </summary>
		public event EventHandler OnTokenRefresh = delegate { };

		public event EventHandler<Core.Utility.EventArgs.NotificationReceivedEventArgs> OnNotificationReceived = delegate { };

		public event EventHandler<Core.Utility.EventArgs.NotificationReceivedEventArgs> OnNotificationOpened = delegate { };

		public event EventHandler OnNotificationDeleted = delegate { };
		public event EventHandler OnTokenRegistered = delegate { };

		public string Token { get; set; }

		public async Task InitializeAsync()
		{
		}

		public void RefreshNotificationToken()
		{
			this.OnTokenRefresh?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// The event argument is created without setting Data.
		/// </summary>
		public void RecieveNotifications()
		{
			this.OnNotificationReceived?.Invoke(this, new Core.Utility.EventArgs.NotificationReceivedEventArgs());
		}


		public void OpenNotifications()
		{
			this.OnNotificationOpened?.Invoke(this, new Core.Utility.EventArgs.NotificationReceivedEventArgs());
		}

		public void DeleteNotifications()
		{
			this.OnNotificationDeleted?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Unlike the Firebase-backed service, this neither stores the token nor raises
		/// OnTokenRegistered.
		/// </summary>
		public void DeviceTokenRegistered(string token)
		{
		}
	}
}
