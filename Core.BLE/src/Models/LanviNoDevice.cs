/*
 * Marks a sensor type that reports DeviceType.LanviNo and accepts every firmware version,
 * where the base rejects versions below 3.1 and from 6.0.
 */
using Core.BLE.EventArgs;
using Core.BLE.Services;
using Core.Utility;

namespace Core.BLE.Models
{
    public class LanviNoDevice : SmartSensorDevice
    {
        public LanviNoDevice() { }

        public LanviNoDevice(DeviceDiscoveryInformation deviceDiscoveryInformation) : base(deviceDiscoveryInformation) { }

        public override DeviceType DeviceType { get { return DeviceType.LanviNo; } }

        public override FirmwareSupportStatus GetFirmwareSupportStatus()
        {
            return FirmwareSupportStatus.Supported;
        }
    }
}
