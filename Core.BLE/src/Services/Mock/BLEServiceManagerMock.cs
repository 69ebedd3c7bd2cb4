/*
 * Stands in for the platform Bluetooth manager in tests. Adapter state lives in public Mock...
 * flags that the overridden hooks flip, so the base ScanAsync and StopScanning sequences run
 * unchanged. Tests fill mockGTDevices and call discoverScanDevices or discoverDevices to replay
 * them as DeviceDiscovered events. Connecting changes the state of the preset connectIBLEDevice
 * and raises DeviceConnected. The stop timer hooks do nothing, so a scan runs until StopScanning
 * is called.
 */
using Core.BLE.EventArgs;
using Core.BLE.Models;
using Core.BLE.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Core.BLE.Services.Mock
{
    public class BLEServiceManagerMock : BLEServiceManagerBase
    {
        public List<IBLEDevice> mockBLEDevices;
        public List<LannelorDevice> mockGTDevices;
        public LannelorDevice connectGTDevice;
        public IBLEDevice connectIBLEDevice;

        public void resetService() { }

        /// <summary>
        /// Each LannelorDevice becomes one DeviceDiscovered event, in list order, with this manager
        /// as sender. A null list raises nothing.
        /// </summary>
        public void discoverScanDevices()
        {
            if (mockGTDevices != null)
            {
                foreach (LannelorDevice d in mockGTDevices)
                {
                    DeviceDiscoveryInformation info = new DeviceDiscoveryInformation();
                    info.DeviceName = d.DeviceName;
                    info.MacAddress = d.MacAddress;
                    info.RSSI = d.RSSI;
                    info.UUID = d.UUID;

                    this.OnDeviceDiscovered(this, new Core.BLE.EventArgs.DeviceDiscoveredEventArgs() { DeviceDiscoveryInformation = info });
                }
            }
        }

        public void discoverDevices()
        {
            if (mockGTDevices != null)
            {
                foreach (LannelorDevice d in mockGTDevices)
                {
                    DeviceDiscoveryInformation info = new DeviceDiscoveryInformation();
                    info.DeviceName = d.DeviceName;
                    info.MacAddress = d.MacAddress;
                    info.RSSI = d.RSSI;
                    info.UUID = d.UUID;

                    this.OnDeviceDiscovered(this, new Core.BLE.EventArgs.DeviceDiscoveredEventArgs() { DeviceDiscoveryInformation = info });
                }
            }
        }
        #region IBLEServiceManager implementation

        public bool MockIsInited { get; set; }
        /// <summary>
        /// Starts false, so the first ScanAsync calls InitializeBluetooth. On iOS that call returns
        /// without scanning.
        /// </summary>
        public override bool IsBluetoothInitialized => MockIsInited;
        public override void InitializeBluetooth() { this.MockIsInited = true; }

        public bool MockIsEnabled { get; set; }
        public override bool IsEnabled => MockIsEnabled;

        public override void EnableBluetooth()
        {
            this.MockIsEnabled = true;
            this.OnBluetoothAvailabilityChanged(BluetoothAvailability.BluetoothEnabled);
        }

        /// <summary>
        /// Not part of the base class. Tests use it to make IsEnabled false, so ScanAsync throws
        /// BluetoothNotAvailableException.
        /// </summary>
        public void DisableBluetooth()
        {
            this.MockIsEnabled = false;
            this.OnBluetoothAvailabilityChanged(BluetoothAvailability.BluetoothDisabled);
        }

        public override bool IsScanning => MockIsScanning;

        public bool MockIsScanning { get; set; }

        public override void ScanNative()
        {
            this.MockIsScanning = true;
        }


        protected override void PopulateNativeServiceIds() { }

        public override void SetupStopTimer() { }

        public override void CancelStopTimer() { }

        public override void StopNative() { this.MockIsScanning = false; }

        /// <summary>
        /// connectIBLEDevice must be assigned before this is called, or it throws
        /// NullReferenceException. The state change goes to connectIBLEDevice while the event
        /// carries the device passed in, and the result is always true.
        /// </summary>
        public override async Task<bool> ConnectDeviceAsync(IBLEDevice device, ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken))
        {
            connectIBLEDevice.SetDeviceState(Enum.DeviceState.Connected);
            OnDeviceConnected(this, new DeviceEventArgs() { Device = device });
            return true;
        }

        /// <summary>
        /// The identity is ignored, and every lookup returns the preset connected device.
        /// </summary>
        public override IBLEDevice GetDeviceFromIdentity(string identity) { return this.connectIBLEDevice; }

        #endregion
    }
}
