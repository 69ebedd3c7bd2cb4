/*
 * Device information for mockup mode: every property, including DeviceUUID, returns an empty
 * string and reads nothing from the device or storage.
 */
using Plugin.SecureStorage;
using System;

namespace Core.Utility.Services
{
    public class DeviceInformationMock : IDeviceInformation
    {
        public string Model { get { return ""; } }
        public string Version { get { return ""; } }
        public string Platform { get { return ""; } }
        public string DeviceType { get { return ""; } }
        public string DeviceUUID { get { return ""; } }

    }
}
