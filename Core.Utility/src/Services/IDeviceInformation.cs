using System;

namespace Core.Utility.Services
{
    public interface IDeviceInformation
    {
        /// <summary>
        /// Gets the device model.
        /// </summary>
        /// <value>The model.</value>
        string Model { get; }

        /// <summary>
        /// Gets the device's OS name, NOT THE VERSION.
        /// </summary>
        /// <value>The version.</value>
        string Version { get; }

        /// <summary>
        /// Gets the platform. (iOS, Android, WindowsMobile, WindowsPhone, WinRT)
        /// </summary>
        /// <value>The platform.</value>
        string Platform { get; }

        /// <summary>
        /// Gets the device type.
        /// </summary>
        /// <value>The type of the device.</value>
        string DeviceType { get; }

        /// <summary>
        /// Gets the device UUID
        /// </summary>
        /// <value>The device UUID.</value>
        string DeviceUUID { get; }
    }
}
