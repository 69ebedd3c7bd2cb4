/*
 * Reports device model, version, platform and idiom from CrossDeviceInfo. It also provides an
 * identifier that survives app restarts. DeviceUUID reads a value from CrossSecureStorage under a
 * fixed key; when there is none, it generates a new GUID and stores it.
 */
using System;

using Xamarin.Forms;

using Plugin.SecureStorage;

using Plugin.DeviceInfo;
using Plugin.Share.Abstractions;
using Plugin.Share;

namespace Core.Utility.Services
{
    public class DeviceInformation : IDeviceInformation
    {
        private const string KeyDeviceUUID = "Core.Utility.ServiceLocator.GetService<IDeviceInformation>().DeviceUUID";

        /// <summary>
        /// The field is static, so all instances share one cached identifier for the process
        /// lifetime.
        /// </summary>
        private static string _deviceUUID;

        public string Model
        {
            get { return CrossDeviceInfo.Current.Model; }
        }
        public string Version { get { return CrossDeviceInfo.Current.Version; } }

        public string Platform
        {
            get { return CrossDeviceInfo.Current.Platform.ToString(); }
        }

        public string DeviceType
        {
            get { return CrossDeviceInfo.Current.Idiom.ToString(); }
        }

        public string DeviceUUID
        {
            get
            {
                // Lookup order is the cache, then secure storage, then a new GUID. A blank or
                // whitespace-only value counts as missing, so a stored blank is replaced.
                if (!string.IsNullOrWhiteSpace(_deviceUUID))
                {
                    return _deviceUUID;
                }

                _deviceUUID = CrossSecureStorage.Current.GetValue(KeyDeviceUUID);

                if (string.IsNullOrWhiteSpace(_deviceUUID))
                {
                    // The default Guid format is 36 characters: hex digits in 8-4-4-4-12 groups
                    // separated by hyphens.
                    _deviceUUID = Guid.NewGuid().ToString();
                    CrossSecureStorage.Current.SetValue(KeyDeviceUUID, _deviceUUID);
                }

                return _deviceUUID;
            }
        }
    }
}
