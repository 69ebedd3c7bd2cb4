/*
 * Exceptions for failed characteristic reads, failed writes and failed connections. Only the
 * connection exception adds data, the device id and name, for its handler.
 */
using System;

namespace Core.BLE.Exceptions
{
    public class DeviceCharacteristicReadException : Exception
    {
        public DeviceCharacteristicReadException(string message) : base(message) { }

    }
    public class DeviceCharacteristicWriteException : Exception
    {
        public DeviceCharacteristicWriteException(string message) : base(message) { }
    }

    public class DeviceConnectionException : Exception
    {
        /// <summary>
        /// Both values are set only by the constructor, so they cannot change after the exception
        /// is created.
        /// </summary>
        public Guid DeviceId { get; }
        public string DeviceName { get; }

        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base(message)
        {
            this.DeviceId = deviceId;
            this.DeviceName = deviceName;
        }
    }
}
