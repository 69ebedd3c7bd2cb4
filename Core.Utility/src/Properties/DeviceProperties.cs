/*
 * Stores the push-notification device token in LocalStorage behind a lazily created single
 * instance, using the same double-checked locking as AppProperties.
 */
namespace Core.Utility.Properties
{
    public class DeviceProperties
    {
        /// <summary>
        /// The key does not depend on the environment, so one token is kept for all environments.
        /// </summary>
        const string KeyDeviceToken = "Core.UI.Utility.PushNotificationCenter.KeyDeviceToken";

        private static readonly object _lockObj = new object();
        static volatile DeviceProperties _instance;

        DeviceProperties()
        {
        }

        public static DeviceProperties Instance()
        {
            // for safety
            if (_instance == null)
            {
                // for safety in MultiThreading processing
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new DeviceProperties();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Each read goes to storage, and each write saves and commits at once.
        /// </summary>
        public string DeviceToken
        {
            get
            {
                return LocalStorage.GetString(KeyDeviceToken);
            }
            set
            {
                LocalStorage.Save(KeyDeviceToken,value);
                LocalStorage.Commit();
            }
        }
    }
}
