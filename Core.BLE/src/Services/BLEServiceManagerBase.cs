/*
 * Provides the shared half of a Bluetooth LE scanner: subclasses supply the platform hooks
 * (initialize, enable, start/stop native scan, stop timer, connect), while this class holds the
 * scan settings, runs the scan start/stop sequence and raises every discovery, connection,
 * availability and state event. ScanAsync stores the filter settings first, initializes Bluetooth
 * if needed, then starts the native scan and its stop timer. StopScanning undoes that in reverse.
 * Platform code reports results back through the public On... methods, which turn them into
 * events. Two static helpers turn advertising bytes into a MAC address string or a lowercase hex
 * string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.BLE.EventArgs;
using Core.BLE.Exceptions;
using Core.Utility.Exceptions;
using Core.BLE.Enum;
using Core.Utility;
using System.Text;
using Xamarin.Forms;

namespace Core.BLE.Services
{
    public abstract class BLEServiceManagerBase : IBLEServiceManager
    {
        /// <summary>
        /// Hex strings that the first two bytes of manufacturer data must match. They are compared
        /// against BitConverter.ToString output, so each entry must be two uppercase hex digits.
        /// </summary>
        static readonly String[] LannelorManufactureBytes = new string[] { "01", "03" };

        #region IBLEServiceManager implementation

        public abstract void InitializeBluetooth();
        public abstract bool IsBluetoothInitialized { get; }

        public abstract void EnableBluetooth();
        public abstract bool IsEnabled { get; }

        #region Device discovery

        protected abstract void PopulateNativeServiceIds();

        public abstract bool IsScanning { get; }

        public abstract void ScanNative();

        public abstract void SetupStopTimer();

        public abstract void CancelStopTimer();

        public abstract void StopNative();

        public abstract Task<bool> ConnectDeviceAsync(IBLEDevice device, ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken));

        public abstract IBLEDevice GetDeviceFromIdentity(string identity);

        #endregion

        #region Device events

        #region Device discovered

        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        #endregion

        #region Device connected

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        /// <summary>
        /// Raises DeviceConnectionLost rather than a disconnected event. ErrorMessage is left
        /// unset, so lost-connection handlers see it as null.
        /// </summary>
        public void OnDeviceDisconnected(IBLEDevice device)
        {
            Logger.Message("DisconnectedPeripheral by lost signal: {0}", device.Name);

            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device });
        }

        #endregion

        #region Device connection failed

        /// <summary>
        /// Only the device id and name are logged. The errorMessage reaches subscribers only
        /// through the event args.
        /// </summary>
        public void OnConnectionFailed(IBLEDevice device, string errorMessage)
        {
            Logger.Message(string.Format("Failed to connect peripheral {0}: {1}", device.Id, device.Name));

            DeviceConnectionError?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = errorMessage });
        }

        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionError;

        #endregion

        public void OnDeviceConnected(IBLEDevice device)
        {
            OnDeviceConnected(this, new DeviceEventArgs { Device = device });
        }

        /// <summary>
        /// The sender argument is ignored and the manager is always reported as sender, unlike
        /// OnDeviceDiscovered, which passes its sender through.
        /// </summary>
        public void OnDeviceConnected(object sender, DeviceEventArgs args)
        {
            DeviceConnected?.Invoke(this, args);
        }

        /// <summary>
        /// Wraps the four advertised values into one DeviceDiscoveredEventArgs, so platform
        /// callbacks need not build the args themselves.
        /// </summary>
        public void OnDeviceDiscovered(string deviceName, int? rssi, string macAddress, string uuid)
        {
            DeviceDiscoveredEventArgs args = new DeviceDiscoveredEventArgs();
            args.DeviceDiscoveryInformation.DeviceName = deviceName;
            args.DeviceDiscoveryInformation.RSSI = rssi;
            args.DeviceDiscoveryInformation.MacAddress = macAddress;
            args.DeviceDiscoveryInformation.UUID = uuid;

            OnDeviceDiscovered(this, args);
        }

        public void OnDeviceDiscovered(object sender, DeviceDiscoveredEventArgs args)
        {
            DeviceDiscovered?.Invoke(sender, args);
        }

        #endregion

        #region Bluetooth availability changed

        public event EventHandler<BluetoothAvailabilityChangedEventArgs> BluetoothAvailabilityChanged;

        public void OnBluetoothAvailabilityChanged(BluetoothAvailability bluetoothAvailability)
        {
            BluetoothAvailabilityChanged?.Invoke(this, new BluetoothAvailabilityChangedEventArgs { BluetoothAvailability = bluetoothAvailability });
        }

        #endregion

        #region Service state changed

        public event EventHandler<BLEServiceStateChangedEventArgs> BLEServiceStateChanged;

        public void OnServiceStateChanged(BLEServiceState bLEServiceState)
        {
            BLEServiceStateChanged?.Invoke(this, new BLEServiceStateChangedEventArgs { BLEServiceState = bLEServiceState });
        }

        #endregion

        #region definition

        /// <summary>
        /// Backing field for ServiceIds. It is kept separate so the setter can refresh the native
        /// id list on every assignment.
        /// </summary>
        private Guid[] serviceIds;

        #endregion

        #region Public Properties and Methods
        /// <summary>
        /// Initialization is not part of this check. ScanAsync handles an uninitialized adapter
        /// before it consults this.
        /// </summary>
        public bool IsReadyToScan => IsEnabled && !IsScanning;

        /// <summary>
        /// Set to the duration passed to ScanAsync, and null until the first scan. The stop timer
        /// set up by subclasses can use it.
        /// </summary>
        public int? ScanPeriod { get; set; }        
        
        protected ScanFilterMode ScanFilterMode { get; set; }

        protected string NameFilter { get; set; }

        protected Guid[] ServiceIds
        {
            get { return serviceIds; }
            // Assigning ServiceIds, even to null, always calls PopulateNativeServiceIds, so the
            // platform's native id list never falls behind this array.
            set
            {
                serviceIds = value;
                PopulateNativeServiceIds();
            }
        }

        #endregion

        #region Device discovery

        /// <summary>
        /// The filter settings are stored before the Bluetooth checks, so they are in place when a
        /// platform later starts scanning by itself. If Bluetooth is enabled but a scan is already
        /// running, the call does nothing and raises no event. If Bluetooth is disabled, it throws
        /// BluetoothNotAvailableException.
        /// </summary>
        public async Task ScanAsync(int duration, ScanFilterMode filterMode, string nameFilter = null, Guid[] serviceIds = null)
        {
            ScanFilterMode = filterMode;
            NameFilter = nameFilter;
            ServiceIds = serviceIds;
            ScanPeriod = duration;

            if (!IsBluetoothInitialized)
            {
                InitializeBluetooth();

                if(Device.RuntimePlatform == Device.iOS)
                {
                    // Let iOS to start scanning after Bluetooth state is changed to .PoweredOn
                    return;
                }
            }

            if (IsReadyToScan)
            {
                // The native scan starts before the stop timer, and StartScanning is raised only
                // after both, so listeners never see the state before the scan is running.
                ScanNative();

                SetupStopTimer();

                OnServiceStateChanged(BLEServiceState.StartScanning);
            }
            else if(!IsEnabled)
            {
                throw new BluetoothNotAvailableException("Bluetooth disabled");
            }
        }

        /// <summary>
        /// Keyed by device Guid. The property is get-only, so the same dictionary instance lasts
        /// for the manager's lifetime while its contents can change.
        /// </summary>
        public Dictionary<Guid, IBLEDevice> Devices { get; } = new Dictionary<Guid, IBLEDevice>();

        public void StopScanning()
        {
            // Calling this when no scan is running does nothing and raises no StopScanning event,
            // so it can be called more than once.
            if (!IsScanning)
            {
                return;
            }

            StopNative();

            CancelStopTimer();

            OnServiceStateChanged(BLEServiceState.StopScanning);
        }

        #endregion

        #region Static converter functions

        /// <summary>
        /// Example: bytes 01 03 AA BB CC DD give six parts, and the result is "00:07:80:DD:CC:BB",
        /// with a fixed prefix and bytes 5..3 reversed, byte 2 skipped. Bytes 01 03 11 22 33 44 55
        /// 66 give eight parts, and the result is "66:55:44:33:22:11". Any other length, or a wrong
        /// header, returns an empty string. An empty array splits into a single empty part and
        /// returns empty, while a null array makes BitConverter.ToString throw
        /// ArgumentNullException.
        /// </summary>
        public static string ReadMacAddressFromBytesData(byte[] manufacturerData)
        {
            String[] strArr = BitConverter.ToString(manufacturerData).Split('-');
            string converted = "";

            if (strArr == null || strArr.Length < 2)
                return string.Empty;

            if (!strArr[0].Equals(LannelorManufactureBytes[0]) || !strArr[1].Equals(LannelorManufactureBytes[1]))
                return string.Empty;

            if (strArr.Length == 6)
                converted = string.Format("00:07:80:{0}:{1}:{2}", strArr[5], strArr[4], strArr[3]);
            else if (strArr.Length == 8)
                converted = string.Format("{0}:{1}:{2}:{3}:{4}:{5}", strArr[7], strArr[6], strArr[5], strArr[4], strArr[3], strArr[2]);

            return converted;
        }

        /// <summary>
        /// Writes two lowercase digits per byte with no separators, so {0x0A, 0xFF} gives "0aff". A
        /// null array throws at bytes.Length.
        /// </summary>
        public static string ToHexStringFromByteArray(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        #endregion

        #endregion
    }
}
