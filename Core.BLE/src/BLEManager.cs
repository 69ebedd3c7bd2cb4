/*
 * Scans for nearby Bluetooth devices through a platform service taken from the service locator,
 * and keeps a shared map of results keyed by MAC address. Each discovery goes to the subclass's
 * UpdateBLEDeviceHashMap. The whole map is then published through DeviceDiscovered, either when
 * the device count changes or, at most once per second, for signal updates. A one-second
 * Xamarin.Forms timer drives that limit and stops itself when the service stops scanning.
 * ScanAsync stores the filters so that a Bluetooth re-enable restarts the same scan, and
 * connecting records the chosen sensor in CurrentSensor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Core.BLE.EventArgs;
using Core.BLE.Models;
using Core.BLE.Services;
using Core.Utility;
using Core.Utility.Extentions;
using Xamarin.Forms;

namespace Core.BLE
{
    public abstract class BLEManager
    {
        /// <summary>
        /// 0x1E8480 is 2,000,000; ScanPeriod starts at the same value, and ScanAsync's default
        /// argument is the same number written in decimal.
        /// </summary>
        public const int SCAN_PERIOD_INFINITE = 0x1E8480;

        public int ScanPeriod { get; set; } = 0x1E8480;

        /// <summary>
        /// Filled and refreshed by the subclass; the same dictionary instance, not a copy, is
        /// handed to DeviceDiscovered listeners.
        /// </summary>
        protected Dictionary<string, LannelorDevice> DevicesResult = new Dictionary<string, LannelorDevice>();

        /// <summary>
        /// Set by the timer every second and cleared each time DeviceDiscovered fires, so
        /// refresh-only discoveries raise at most one event per tick.
        /// </summary>
        private bool isRefreshTimeReached;

        /// <summary>
        /// Prevents a second timer from starting when scanning is restarted while the first timer
        /// is still ticking.
        /// </summary>
        private bool isRefreshTimerRunning;

        protected Enum.ScanFilterMode ScanFilterMode;

        protected string NameFilter;

        protected Guid[] ServiceIds;

        public IBLEServiceManager BLEService { get; private set; }
        public event EventHandler<DevicesDiscoveredEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected = delegate { };
        public event EventHandler<DeviceEventArgs> DeviceDisconnected = delegate { };
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost = delegate { };
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionError = delegate { };

        /// <summary>
        /// Subscribes once for the object's lifetime, so every discovery from the service goes
        /// through BleServiceManager_DeviceDiscovered.
        /// </summary>
        protected BLEManager()
        {
            BLEService = ServiceLocator.GetService<IBLEServiceManager>();
            BLEService.DeviceDiscovered += BleServiceManager_DeviceDiscovered;
        }

        public void EnableBlueTooth()
        {
            BLEService.EnableBluetooth();
        }

        public async Task ScanAsync(Enum.ScanFilterMode scanFilterMode, string nameFilter = null, Guid[] serviceIds = null, int scanPeriod = 2000000)
        {
            // Stored in fields because StartScanningAsync, which also runs when Bluetooth comes
            // back on, reads them instead of taking arguments.
            ScanPeriod = scanPeriod;
            ScanFilterMode = scanFilterMode;
            NameFilter = nameFilter;
            ServiceIds = serviceIds;
            // Removing before adding keeps exactly one handler attached when ScanAsync is called
            // repeatedly.
            BLEService.BluetoothAvailabilityChanged -= BluetoothAvailabilityChanged;
            BLEService.BluetoothAvailabilityChanged += BluetoothAvailabilityChanged;
            try
            {
                await StartScanningAsync();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "ScanAsync");
                throw ex;
            }
        }

        /// <summary>
        /// Bluetooth turning on restarts the last requested scan without awaiting it. Turning off
        /// only stops scanning and leaves this handler attached, so a later re-enable resumes the
        /// scan. Other availability values are ignored.
        /// </summary>
        private void BluetoothAvailabilityChanged(object sender, BluetoothAvailabilityChangedEventArgs e)
        {
            switch (e.BluetoothAvailability)
            {
                case EventArgs.BluetoothAvailability.BluetoothEnabled:
                    {
                        StartScanningAsync();
                        break;
                    }
                case EventArgs.BluetoothAvailability.BluetoothDisabled:
                    {
                        BLEService.StopScanning();
                        break;
                    }
            }
        }

        private async Task StartScanningAsync()
        {
            if (!isRefreshTimerRunning)
            {
                // Returning false from the callback ends the Xamarin.Forms timer. That happens on
                // the first tick after the service stops scanning, and the running flag is cleared
                // so the next scan starts a new timer.
                Device.StartTimer(TimeSpan.FromSeconds(1.0), delegate
                    {
                        isRefreshTimeReached = true;
                        if (!BLEService.IsScanning)
                        {
                            isRefreshTimerRunning = false;
                            return false;
                        }
                        return true;
                    });
                isRefreshTimerRunning = true;
            }
            await BLEService.ScanAsync(ScanPeriod, ScanFilterMode, NameFilter, ServiceIds);
        }

        public void StopScanning()
        {
            BLEService.StopScanning();
            // Unsubscribing here means a later Bluetooth re-enable no longer restarts scanning.
            BLEService.BluetoothAvailabilityChanged -= BluetoothAvailabilityChanged;
        }

        public void CancelConnectSensor()
        {
           // Cancels pending work on the device before disconnecting; does nothing when no sensor
           // has been stored.
           CurrentSensor?.Device?.CancelEverythingAndReInitialize();
           CurrentSensor?.Device?.Disconnect();

        }

        /// <summary>
        /// Used only by unit tests
        /// </summary>
        /// <returns></returns>
        [Obsolete("Used only by unit tests")]
        public List<LannelorDevice> GetBLEDevices()
        {
            return DevicesResult.Values.ToList();
        }

        /// <summary>
        /// Example: with 3 devices stored, a fresh advertisement from a known device leaves the
        /// count at 3, so nothing is raised until the timer sets the refresh flag. A new device
        /// raises the count to 4 and publishes at once. Nothing is ever raised while the map is
        /// empty.
        /// </summary>
        private void BleServiceManager_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            var deviceDiscoveryInformation = e.DeviceDiscoveryInformation;
            var countDevices = DevicesResult.Count;
            UpdateBLEDeviceHashMap(deviceDiscoveryInformation);
            if (DevicesResult.Count == 0 || (DevicesResult.Count == countDevices && !isRefreshTimeReached))
            {
                return;
            }
            isRefreshTimeReached = false;
            // Devices whose HasSignal is false get RSSI set to null, so the published map carries
            // no reading for them.
            foreach (var device in DevicesResult.Values)
            {
                if (!device.HasSignal)
                {
                    device.RSSI = null;
                }
            }
            DeviceDiscovered?.Invoke(this, new DevicesDiscoveredEventArgs()
            {
                DiscoveredDevices = DevicesResult,
            });
        }

        /// <summary>
        /// Set only after the platform device for the sensor has been found; the protected
        /// ConnectToDeviceAsync and CancelConnectSensor act on it.
        /// </summary>
        public SmartSensorDevice CurrentSensor { get; private set; }

        /// <summary>
        /// True when the last connect failed after its combined token was cancelled; reset at the
        /// start of every connect.
        /// </summary>
        public bool IsCancelledConnectToDeviceAsync { get; private set; }
        /// <summary>
        /// Looks up the platform device by the sensor's UUID, attaches it to the sensor and stores
        /// the sensor. It then connects with the token from the device's GetCombinedSource for the
        /// caller's token. Failures return false instead of throwing, and cancellations are not
        /// logged.
        /// </summary>
        public async Task<bool> ConnectToDeviceAsync(SmartSensorDevice sensor, ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken))
        {
            IsCancelledConnectToDeviceAsync = false;
            var token = default(CancellationToken);
            try
            {
                var bleDevice = BLEService.GetDeviceFromIdentity(sensor.UUID);
                if (bleDevice == null)
                {
                    Logger.Debug(string.Format("Could not obtain IBLEDevice from BLEServiceManager with UUID {0}", sensor.UUID), "ConnectToDeviceAsync");
                    return false;
                }
                sensor.Device = bleDevice;
                CurrentSensor = sensor;
              
                token = bleDevice?.GetCombinedSource(cancellationToken)?.Token ?? default(CancellationToken);
                return await ConnectToDeviceAsync(connectParameters, token);
            }
            catch (Exception ex)
            {
                // The token is still default when the failure happens before the combined source
                // is built, so in that case the flag stays false.
                IsCancelledConnectToDeviceAsync = token.IsCancellationRequested;
                if (!(ex is OperationCanceledException))
                {
                    Logger.Debug(ex, "ConnectToDeviceAsync");
                }
                return false;
            }
        }

        /// <summary>
        /// Connects whichever sensor ConnectToDeviceAsync last stored; returns false when none has
        /// been stored yet.
        /// </summary>
        protected async Task<bool> ConnectToDeviceAsync(ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken))
        {
            if (CurrentSensor == null)
            {
                return false;
            }
            return await BLEService.ConnectDeviceAsync(CurrentSensor.Device, connectParameters, cancellationToken);
        }

       

        /// <summary>
        /// Called for every discovery before the device count is compared, so an implementation
        /// that adds an entry makes the next event fire immediately.
        /// </summary>
        public abstract void UpdateBLEDeviceHashMap(DeviceDiscoveryInformation deviceDiscoveryInformation);
    }
}
