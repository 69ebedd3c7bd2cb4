/*
 * Shared static helpers for the app. ServiceLocator and SingletonLocator keep process-wide maps
 * from a requested type to one instance. DeviceManager reads device details through the
 * IDeviceInformation service, so that service must be registered before those getters run.
 * HttpServiceManager builds a GET address from the server base URL, an endpoint and query pairs
 * and returns the body as text. DateTimeTool converts between DateTime, epoch seconds or
 * milliseconds and local offsets, and phrases a UTC timestamp as localized "ago" text, while
 * GTColor turns hex constants into Xamarin.Forms colours.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Core.Utility.Exceptions;
using Core.Utility.Messages;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using Core.Utility.Properties;
using Core.Utility.Services;

namespace Core.Utility
{
	public class ServiceLocator
	{
		/// <summary>
		/// Keyed by the requested type, not the instance's concrete type, so one object can sit
		/// under several interfaces.
		/// </summary>
		private static Dictionary<Type, Object> services = new Dictionary<Type, object>();

		public static T RegisterService<T>(Object service) where T : class
		{
			var serviceType = typeof(T);
			// A null service throws NullReferenceException here, before the map is touched.
			var serviceImplementationType = service.GetType();

			// Registering a class under an interface it does not implement throws
			// ArgumentException, and the map stays unchanged.
			if (!serviceType.GetTypeInfo().IsAssignableFrom(serviceImplementationType.GetTypeInfo()))
			{
				throw new ArgumentException("Service class does not implement service interface");
			}

			// Re-registering replaces the entry, so the latest registration wins; SingletonLocator
			// keeps the first instead.
			if (services.ContainsKey(serviceType))
			{
				services.Remove(serviceType);
			}

			services.Add(serviceType, service);
			return service as T;
		}

		public static T GetService<T>() where T : class
		{
			// An unregistered type throws ServicesNotRegisteredException rather than returning
			// null.
			if (services.ContainsKey(typeof(T)))
			{
				object service = services[typeof(T)];
				return service as T;
			}
			else
			{
				throw new ServicesNotRegisteredException("Services are missing.");
			}
		}

		/// <summary>
		/// Builds a new instance on every call through a constructor taking the one argument;
		/// nothing is stored in the map.
		/// </summary>
		public static T GetService<T>(object currentActivity) where T : class
		{
			// 设计成根据 currentActivity 创建实例
			object service = Activator.CreateInstance(typeof(T), args: currentActivity);
			return service as T;
		}
	}

	public static class HttpServiceManager
	{
		public static async Task<string> GetStringAsync(string endPoint, Dictionary<string, string> query, CancellationToken cancellationToken = default(CancellationToken))
		{
			List<string> parameters = new List<string>();
			// Keys and values are inserted exactly as given, so any escaping must already be done;
			// a null query throws.
			foreach (var q in query)
			{
				parameters.Add(string.Format("{0}={1}", q.Key, q.Value));
			}

			// With server URL B, endpoint "/items" and pairs a=1, b=2 this yields
			// "B/items?a=1&b=2"; an empty query leaves a trailing "?".
			string requestUri = string.Format("{0}{1}?{2}", PropertyGenerator.GetServerURL(), endPoint, String.Join("&", parameters));

			HttpRequestMessage request = new HttpRequestMessage();
			request.RequestUri = new Uri(requestUri);
			request.Method = HttpMethod.Get;

			// Resolves to the string overload, which builds and sends its own request for this
			// address.
			return await GetStringAsync(requestUri, cancellationToken);
		}

		public static async Task<string> GetStringAsync(string requestUri, CancellationToken cancellationToken = default(CancellationToken))
		{
			HttpRequestMessage request = new HttpRequestMessage();
			HttpResponseMessage response = null;
			request.RequestUri = new Uri(requestUri);
			request.Method = HttpMethod.Get;

			// Each call creates and disposes its own HttpClient after the body has been read.
			using (var client = new HttpClient())
			{
				// The status code is not checked, so an error response's body comes back as
				// ordinary text.
				using (response = await client.SendAsync(request, cancellationToken))
				{
					using (response.Content)
					{
						return await response.Content.ReadAsStringAsync();
					}
				}
			}
		}
	}

	public class InteractionManager
	{
		public InteractionManager()
		{
		}
	}

	public static class DeviceManager
	{
		public static Size ScreenSize;
		/// <summary>
		/// When set, GetModel calls this delegate instead of asking the registered service.
		/// </summary>
		public static Func<string, string> FuncGetModel = null;
		
		public static string GetModel()
		{
            if (FuncGetModel == null)
            {
                return Core.Utility.ServiceLocator.GetService<Core.Utility.Services.IDeviceInformation>().Model;
            }
            else
            {
                // Passes the fixed key unchanged and returns whatever the delegate gives back.
                return FuncGetModel("hw.machine");
            }
		}

		public static string GetOSVersion()
		{
            // Throws ServicesNotRegisteredException when IDeviceInformation was never registered.
            return Core.Utility.ServiceLocator.GetService<Core.Utility.Services.IDeviceInformation>().Version;
		}

		public static string GetPlatform()
		{
            return Core.Utility.ServiceLocator.GetService<Core.Utility.Services.IDeviceInformation>().Platform;
		}

		public static string GetDeviceType()
		{
            return Core.Utility.ServiceLocator.GetService<Core.Utility.Services.IDeviceInformation>().DeviceType;
		}
	}

	public class DateTimeTool
	{
		private static readonly TimeZoneInfo UTCTimeZone = TimeZoneInfo.Utc;
		/// <summary>
		/// DateTime subtraction ignores Kind, so a local DateTime measured against this UTC epoch
		/// yields its wall-clock seconds as if they were UTC.
		/// </summary>
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static TimeZoneInfo _localTimeZone;
        /// <summary>
        /// Static initialisers run in order, and RevertDateTimeFromSecond(0) takes its zero branch
        /// and returns this field while it still holds default(DateTime), so the value is
        /// DateTime.MinValue, not the epoch.
        /// </summary>
        public static readonly DateTime DefaultDatetime = DateTimeTool.RevertDateTimeFromSecond(0);

		static void updateLocalTimeZone()
		{
			_localTimeZone = TimeZoneInfo.Local;
		}

		/// <summary>
		/// UTC minus local wall-clock seconds at the given instant; for a device at UTC+2 this is -7200.
		/// </summary>
		private static long secondsDifferenceToUTCAt(DateTime instant)
		{
			return -(long)_localTimeZone.GetUtcOffset(instant).TotalSeconds;
		}

		public static long GetUTCSecondsFromLocalSeconds(long localSeconds)
		{
			updateLocalTimeZone();

			// At UTC+2, local seconds 36000 become 36000 + (-7200) = 28800.
			return localSeconds + secondsDifferenceToUTCAt(DateTime.SpecifyKind(Epoch.AddSeconds(localSeconds), DateTimeKind.Unspecified));
		}

		public static long GetLocalSecondsFromUTCSeconds(long UTCSeconds)
		{
			updateLocalTimeZone();
			// At UTC+2, UTC seconds 28800 become 28800 - (-7200) = 36000.
			return UTCSeconds - secondsDifferenceToUTCAt(Epoch.AddSeconds(UTCSeconds));
		}

		public static long GetUTCSecondsFromLocalDatetime(DateTime localDatetime)
		{
			// The Kind of localDatetime is ignored: its clock reading is turned into epoch seconds
			// and then shifted by the offset valid at that instant.
			long localTimestampInSecond = DateTimeTool.ConvertDateTimeToTimestampInSecond(localDatetime);
			long UTCTimestampInSecond = DateTimeTool.GetUTCSecondsFromLocalSeconds(localTimestampInSecond);
			return UTCTimestampInSecond;
		}

        public static DateTime GetLocalDatetimeFromUTCSeconds(long UTCSeconds)
        {
            // Zero or negative input returns DefaultDatetime without any conversion.
            if(UTCSeconds == 0 || UTCSeconds <= 0){
                return DateTimeTool.DefaultDatetime;
            }
            
            long localTimestampInSecond = DateTimeTool.GetLocalSecondsFromUTCSeconds(UTCSeconds);
            // The result keeps Kind Utc from Epoch even though it holds local clock time.
            return DateTimeTool.RevertDateTimeFromSecond(localTimestampInSecond);
        }
        
		#region Utils to convert between seconds and datetime

		public static long ConvertDateTimeToTimestampInSecond(DateTime? value)
		{
			if (!value.HasValue)
			{
				// A missing value maps to 0, which the revert methods turn back into
				// DefaultDatetime.
				return 0;
			}

			TimeSpan elapsedTime = value.Value - Epoch;
			// The cast truncates toward zero, so 1.9 seconds gives 1, and times before the epoch
			// give negative values.
			return (long)elapsedTime.TotalSeconds;
		}

		public static long ConvertDateTimeToTimestampInMilliSecond(DateTime? value)
		{
			if (!value.HasValue)
			{
				return 0;
			}

			TimeSpan elapsedTime = value.Value - Epoch;
			// Truncates the same way as the seconds version, only at millisecond precision.
			return (long)elapsedTime.TotalMilliseconds;
		}

		public static DateTime RevertDateTimeFromSecond(long second)
		{
			// Non-positive input returns DefaultDatetime, so instants at or before the epoch do
			// not survive a round trip.
			if (second == 0 || second <= 0)
			{
				return DateTimeTool.DefaultDatetime;
			}

			return Epoch.AddSeconds(second);
		}

		public static DateTime RevertDateTimeFromMilliSecond(long milliSecond)
		{
            if (milliSecond == 0 || milliSecond <= 0){
                return DateTimeTool.DefaultDatetime;
            }
            
			return Epoch.AddMilliseconds(milliSecond);
		}

		#endregion
		#region

		public static string ConvertDateTimeToStringWithFormat(DateTime value, string format)
		{
			// Invariant culture keeps month names and separators independent of the device locale,
			// so "yyyy-MM-dd" always yields digits and dashes.
			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		#endregion

		#region

		public static DateTime GetLocalDateTime()
		{
			return DateTime.Now;
		}

		public static long GetLocalDateTimeStampInSecond()
		{
			// DateTime.Now is measured as if it were UTC, so this differs from the UTC stamp by
			// the local offset.
			return DateTimeTool.ConvertDateTimeToTimestampInSecond(DateTime.Now);
		}

		public static long GetLocalDateTimeStampInMilliSecond()
		{
			return DateTimeTool.ConvertDateTimeToTimestampInMilliSecond(DateTime.Now);
		}

		public static DateTime GetUTCDateTime()
		{
			return DateTime.UtcNow;
		}

		public static long GetUTCDateTimeStampInSecond()
		{
			return DateTimeTool.ConvertDateTimeToTimestampInSecond(DateTime.UtcNow);
		}

		public static long GetUTCDateTimeStampInMilliSecond()
		{
			return DateTimeTool.ConvertDateTimeToTimestampInMilliSecond(DateTime.UtcNow);
		}

		#endregion

		public static String GetTimeDifferenceString(long UTCTimestampInSecond)
		{
			// Zero stands for never updated and gets the "never" text.
			if (UTCTimestampInSecond == 0)
			{
				return StringService.GetLocalizedString("all_last_update_never");
			}

			long givenTimeInSecond = UTCTimestampInSecond;
			long currentTimeInSecond = DateTimeTool.GetUTCDateTimeStampInSecond();
			// A timestamp in the future gives a negative difference, which falls into the "just
			// now" case.
			long timeDifferenceInSecond = currentTimeInSecond - givenTimeInSecond;

			// Buckets are under 60 seconds, under one hour, under one day and under 30.4167 days,
			// with months and years beyond that.
			if (timeDifferenceInSecond < 60)
			{
				return StringService.GetLocalizedString("all_last_update_just_now");
			}
			else if (timeDifferenceInSecond < 60 * 60)
			{
				// Math.Round rounds halves to even: 89 s gives 1.48 and so 1, 90 s gives 1.5 and
				// so 2, and 150 s gives 2.5 and so 2.
				int numberOfMinutes = (int)Math.Round(timeDifferenceInSecond / 60.0);

				// From 60 s up to 89 s the count is 1 and takes the singular key, while 3599 s
				// rounds to 60 minutes.
				if (numberOfMinutes <= 1)
				{
					return numberOfMinutes + " " + StringService.GetLocalizedString("all_template_last_update_minute_ago");
				}
				else
				{
					return numberOfMinutes + " " + StringService.GetLocalizedString("all_template_last_update_minutes_ago");
				}
			}
			else if (timeDifferenceInSecond < 60 * 60 * 24)
			{
				// 5400 s is 1.5 hours and rounds to 2, and just under a day can round up to 24
				// hours.
				int numberOfHours = (int)Math.Round(timeDifferenceInSecond / 60.0 / 60.0);

				if (numberOfHours <= 1)
				{
					return numberOfHours + " " + StringService.GetLocalizedString("all_template_last_update_hour_ago");
				}
				else
				{
					return numberOfHours + " " + StringService.GetLocalizedString("all_template_last_update_hours_ago");
				}
			}
			else if (timeDifferenceInSecond < 60 * 60 * 24 * 30.4167)
			{
				// 1.5 days, 129600 s, rounds to 2 days.
				int numberOfDays = (int)Math.Round(timeDifferenceInSecond / 60.0 / 60.0 / 24.0);

				if (numberOfDays <= 1)
				{
					return numberOfDays + " " + StringService.GetLocalizedString("all_template_last_update_day_ago");
				}
				else
				{
					return numberOfDays + " " + StringService.GetLocalizedString("all_template_last_update_days_ago");
				}
			}
			else
			{
				int numberOfDays = (int)Math.Round(timeDifferenceInSecond / 60.0 / 60.0 / 24.0);

				if (numberOfDays < 30)
				{
					return StringService.GetLocalizedString("all_last_update_never");
				}
				else
				{
					// Truncates: 45 days gives 1.48 and so 1 month, while 365 days gives 11.9999
					// and so 11 months, and 366 days gives 12.
					int numberOfMonths = (int)(numberOfDays / 30.4167);
					if (numberOfMonths > 0)
					{
						if (numberOfMonths >= 12)
						{
							// Integer division, so 23 months shows as 1 year.
							int numberOfYears = numberOfMonths / 12;
							if (numberOfYears <= 1)
							{
								return numberOfYears + " " + StringService.GetLocalizedString("all_template_last_update_year_ago");
							}
							else
							{
								return numberOfYears + " " + StringService.GetLocalizedString("all_template_last_update_years_ago");
							}
						}
						else
						{
							if (numberOfMonths <= 1)
							{
								return numberOfMonths + " " + StringService.GetLocalizedString("all_template_last_update_month_ago");
							}
							else
							{
								return numberOfMonths + " " + StringService.GetLocalizedString("all_template_last_update_months_ago");
							}
						}
					}
					else
					{
						// Reached when days round to 30, for example 30.45 days, which gives 0
						// months and shows "30 days".
						if (numberOfDays <= 1)
						{
							return numberOfDays + " " + StringService.GetLocalizedString("all_template_last_update_day_ago");
						}
						else
						{
							return numberOfDays + " " + StringService.GetLocalizedString("all_template_last_update_days_ago");
						}
					}
				}
			}
		}
	}

	public class SingletonLocator
	{
		/// <summary>
		/// A separate map from ServiceLocator's, keyed by the requested type.
		/// </summary>
		private static Dictionary<Type, Object> singletons = new Dictionary<Type, object>();

		public static T RegisterObjectAsSingleton<T>(Object singleton) where T : class
		{
			// Registration runs under a lock on the map, so two concurrent registrations of one
			// type add a single entry.
			lock (singletons)
			{
				var singletonType = typeof(T);
				var singletonImplementationType = singleton.GetType();

				if (!singletonType.GetTypeInfo().IsAssignableFrom(singletonImplementationType.GetTypeInfo()))
				{
					throw new ArgumentException("The object cannot be registered as the class's singleton");
				}

				// The first registration wins; later ones are ignored, and the stored object is
				// returned.
				if (!singletons.ContainsKey(singletonType))
				{
					singletons.Add(singletonType, singleton);
				}
				singleton = singletons[singletonType];
			}
			return singleton as T;
		}

		public static T GetSingleton<T>() where T : class
		{
			// An unregistered type gives null here, unlike ServiceLocator.GetService, which
			// throws.
			if (singletons.ContainsKey(typeof(T)))
			{
				object singleton = singletons[typeof(T)];
				return singleton as T;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Builds a new instance on every call through a constructor taking the one argument; the
		/// singleton map is not used.
		/// </summary>
		public static T GetSingleton<T>(object currentActivity) where T : class
		{
			// 设计成根据 currentActivity 创建实例
			object singleton = Activator.CreateInstance(typeof(T), args: currentActivity);
			return singleton as T;
		}
	}

    /// <summary>
    ///  统一管理颜色
    /// </summary>
	public class GTColor
	{
		/// <summary>
		/// Hex RGB strings that the getters parse with Color.FromHex on every call, so changing a
		/// constant changes every getter that uses it.
		/// </summary>
		public const string GIATECGREEN = "#1F5631";
		public const string DARKGREEN = "#112D18";
		public const string GREY = "#B2B2B2";
		public const string LIGHTGREEN = "#8FAA98";
		public const string CREAM = "#F7F0E4";

        public static Xamarin.Forms.Color getLannelorBaseColor()
        {
	        return Color.FromHex(GTColor.GIATECGREEN);
        }

        public static Xamarin.Forms.Color getTitleTextColor()
        {
	        return Color.FromHex(GTColor.GIATECGREEN);
        }

        public static Xamarin.Forms.Color getSubTitleTextColor()
        {
	        return Color.FromHex(GTColor.GREY);
        }

        public static Xamarin.Forms.Color getButtonPressedColor()
        {
	        return Color.FromHex(GTColor.DARKGREEN);
        }

        public static Xamarin.Forms.Color getButtonDisabledColor()
        {
	        return Color.FromHex(GTColor.LIGHTGREEN);
        }

        public static Xamarin.Forms.Color getToolBarTextColor()
        {
	        return Color.White;
        }

        public static Xamarin.Forms.Color getButtonTextColor()
        {
	        return Color.White;
        }
        public static Xamarin.Forms.Color getIconColor()
        {
	        return Color.Gray;
        }
        public static Xamarin.Forms.Color getTutorialBackgroundColor()
        {
	        return Color.FromHex(GTColor.CREAM);
        }

        /// <summary>
        /// Passes the string straight to Color.FromHex, so it accepts only what that method parses.
        /// </summary>
        public static Color getColorFromString(string color)
        {
	        return Color.FromHex(color);
        }
	}
}
