/*
 * Event argument types for the manager and device events. Each carries a device, discovery data,
 * an error text or a new state. Handlers for lost connections and connection errors both receive
 * DeviceErrorEventArgs.
 */
using System;
using System.Collections.Generic;

namespace Core.BLE.EventArgs
{
    public class DevicesDiscoveredEventArgs : System.EventArgs
    {
        /// <summary>
        /// Maps a string key to a LannelorDevice for a batch of discoveries.
        /// </summary>
        public Dictionary<string, Models.LannelorDevice> DiscoveredDevices { get; set; }
    }
    public class DeviceEventArgs : System.EventArgs
    {
        public Services.IBLEDevice Device { get; set; }
    }    public class DeviceStateChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Lowercase name, kept as declared, because callers set it by this name.
        /// </summary>
        public Enum.DeviceState deviceState { get; set; }
    }

    /// <summary>
    /// Inherits Device, so error handlers get the device and the message together. ErrorMessage
    /// stays null when a connection is lost.
    /// </summary>
    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; }
    }

    public class DeviceDiscoveredEventArgs : System.EventArgs
    {
        /// <summary>
        /// A public field, not a property, and the base manager writes its members directly.
        /// </summary>
        public DeviceDiscoveryInformation DeviceDiscoveryInformation;
    }

    public class BLEServiceManagerStateChangedEventArgs : System.EventArgs
    {
        public BLEServiceManagerState BLEServiceManagerState { get; set; }
    }

    public class BluetoothAvailabilityChangedEventArgs : System.EventArgs
    {
        public BluetoothAvailability BluetoothAvailability { get; set; }
    }

    public class BLEServiceStateChangedEventArgs : System.EventArgs
    {
        public Services.BLEServiceState BLEServiceState { get; set; }
    }
}
