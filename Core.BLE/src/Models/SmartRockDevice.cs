/*
 * Marks a sensor type that keeps all of the base sensor behaviour and reports
 * DeviceType.SmartRock2.
 */
using Core.BLE.EventArgs;
using Core.BLE.Services;
using System;

namespace Core.BLE.Models
{
    public class SmartRockDevice : SmartSensorDevice
    {
        #region Constructors
        public SmartRockDevice() { }

        public SmartRockDevice(DeviceDiscoveryInformation deviceDiscoveryInformation) : base(deviceDiscoveryInformation) { }

        public static Guid[] ServiceIdentifiers = { Guid.Empty };
        #endregion

        #region Properties
        public override DeviceType DeviceType { get { return DeviceType.SmartRock2; } }
        #endregion
    }
}
