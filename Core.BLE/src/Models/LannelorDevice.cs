/*
 * Holds identity, discovery, signal and firmware data for one BLE sensor and wraps the platform
 * device it talks through. From picks the subclass from the advertised name. Setting DeviceName or
 * FirmwareVersion reparses FirmwareMajorVersion and FirmwareMinorVersion, which the subclasses
 * read for support decisions. State changes of the wrapped device are forwarded through
 * DeviceStateChanged with this object as sender, and property setters raise PropertyChanged for
 * binding.
 */
using Core.BLE.EventArgs;
using Core.BLE.Services;
using Core.Utility;
using Core.Utility.Extentions;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Core.BLE.Models
{
    public class LannelorDevice : INotifyPropertyChanged
    {
        private IBLEDevice device;

        private string uuid;

        private string deviceName;

        private string macAddress;

        private int? rssi;

        private string modelNumber;

        private string hardwareVersion;

        private string firmwareVersion;

        private int firmwareMajorVersion;

        private int firmwareMinorVersion;

        private long signalLastUpdatedAt;

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;
        #endregion

        private static Regex FirmwareNamePattern = new Regex("V(\\d+)\\.(\\d+)$");

        private static Regex FirmwareVersionPattern = new Regex("(\\d+)\\.(\\d+)$");

        #region Constructors
        /// <summary>
        /// Uppercases the name and strips whitespace before matching prefixes ordinally. Example:
        /// "Smart Rock2 A1" becomes "SMARTROCK2A1" and yields a SmartRockDevice. A null or
        /// unmatched name yields a plain LannelorDevice.
        /// </summary>
        public static LannelorDevice From(DeviceDiscoveryInformation deviceDiscoveryInformation)
        {
            var deviceName = (deviceDiscoveryInformation.DeviceName?.ToUpperInvariant())?.RemoveWhitespace();

            if (deviceName != null)
            {
                if (deviceName.StartsWith("SMARTROCK2", StringComparison.Ordinal))
                    return new SmartRockDevice(deviceDiscoveryInformation);
                else if (deviceName.StartsWith("LANVINO", StringComparison.Ordinal))
                    return new LanviNoDevice(deviceDiscoveryInformation);
                else if (deviceName.StartsWith("EVRAVEL2", StringComparison.Ordinal))
                    return new EvraVelDevice(deviceDiscoveryInformation);
            }

            return new LannelorDevice(deviceDiscoveryInformation);
        }

        public LannelorDevice() { }

        public LannelorDevice(string deviceName)
        {
            DeviceName = deviceName;
        }

        internal LannelorDevice(IBLEDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// Setting DeviceName here also parses a firmware version from the name.
        /// </summary>
        public LannelorDevice(DeviceDiscoveryInformation deviceDiscoveryInformation)
        {
            DeviceName = deviceDiscoveryInformation.DeviceName;
            RSSI = deviceDiscoveryInformation.RSSI;
            MacAddress = deviceDiscoveryInformation.MacAddress;
            UUID = deviceDiscoveryInformation.UUID;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Unsubscribes from the old device before replacing it, so events from a device no longer
        /// held are not forwarded. A new device also replaces DeviceName with the device's own
        /// name.
        /// </summary>
        internal IBLEDevice Device
        {
            get { return device; }

            set
            {
                if (device != null)
                    Device.DeviceStateChanged -= Device_DeviceStateChanged;

                device = value;

                OnPropertyChanged();

                if (device != null)
                {
                    DeviceName = Device.Name;
                    Device.DeviceStateChanged += Device_DeviceStateChanged;
                }
            }
        }

        /// <summary>
        /// Disconnected and Limited both count as not connected; every other state counts as
        /// connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (device == null || device.DeviceState == Enum.DeviceState.Disconnected || device.DeviceState == Enum.DeviceState.Limited)
                    return false;

                return true;
            }
        }

        public string UUID
        {
            get { return uuid; }

            set
            {
                uuid = value;
                OnPropertyChanged();
            }
        }

        public string DeviceName
        {
            get { return deviceName; }

            set
            {
                deviceName = value;

                OnPropertyChanged();

                // The parse runs on every name change, so a name ending in a version can set the
                // firmware numbers before any device information is read.
                ParseFirmwareVersion();
            }
        }

        public string MacAddress
        {
            get { return macAddress; }

            set
            {
                macAddress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An update is applied only when at least one whole second has passed since the last
        /// stamped update; faster updates are dropped. An unchanged value is cleared to null while
        /// HasSignal is false, and any stored non-null value renews the timestamp.
        /// </summary>
        public int? RSSI
        {
            get { return rssi; }

            set
            {
                if (GetSecondsSinceLastSignalUpdate() > 0)
                {
                    if (value == rssi && !HasSignal)
                    {
                        rssi = null;
                    }
                    else
                    {
                        rssi = value;

                        if (rssi.HasValue)
                            signalLastUpdatedAt = DateTimeTool.GetLocalDateTimeStampInSecond();
                    }

                    OnPropertyChanged();
                }
            }
        }

        public string ModelNumber
        {
            get { return modelNumber; }

            protected set
            {
                modelNumber = value;
                OnPropertyChanged();
            }
        }

        public string HardwareVersion
        {
            get { return hardwareVersion; }

            protected set
            {
                hardwareVersion = value;
                OnPropertyChanged();
            }
        }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }

            protected set
            {
                firmwareVersion = value;

                // Parsing runs before the change notification, so listeners see the new major and
                // minor numbers already set.
                ParseFirmwareVersion();

                OnPropertyChanged();
            }
        }

        public int FirmwareMajorVersion
        {
            get { return firmwareMajorVersion; }

            protected set
            {
                firmwareMajorVersion = value;
                OnPropertyChanged();
            }
        }

        public int FirmwareMinorVersion
        {
            get { return firmwareMinorVersion; }

            protected set
            {
                firmwareMinorVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False after more than 6 seconds without an update, with no reading, or with a reading of
        /// -200 or below.
        /// </summary>
        public bool HasSignal
        {
            get
            {
                if (GetSecondsSinceLastSignalUpdate() > 6 || rssi == null || rssi <= -200)
                    return false;

                return rssi.HasValue;
            }
        }

        public long SignalLastUpdatedAt { get { return signalLastUpdatedAt; } }

        public virtual DeviceType DeviceType { get { return DeviceType.Unknown; } }
        #endregion

        #region Methods
        /// <summary>
        /// Reads three strings from the device information service in turn; setting FirmwareVersion
        /// reparses the version numbers from the firmware string.
        /// </summary>
        protected async Task ReadDeviceInformationAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            ModelNumber = await Device.GetStringValueAsync(GTDeviceServices.DeviceInformationService, GTDeviceCharacteristics.ModelNumber, cancellationToken);
            HardwareVersion = await Device.GetStringValueAsync(GTDeviceServices.DeviceInformationService, GTDeviceCharacteristics.HardwareVersion, cancellationToken);
            FirmwareVersion = await Device.GetStringValueAsync(GTDeviceServices.DeviceInformationService, GTDeviceCharacteristics.FirmwareVersion, cancellationToken);
        }

        /// <summary>
        /// The base class accepts every firmware version; subclasses narrow this.
        /// </summary>
        public virtual FirmwareSupportStatus GetFirmwareSupportStatus()
        {
            return FirmwareSupportStatus.Supported;
        }

        /// <summary>
        /// Cancels pending work before disconnecting; both calls are skipped when no device is
        /// attached.
        /// </summary>
        public virtual void Disconnect()
        {
            device?.CancelEverythingAndReInitialize();
            device?.Disconnect();
        }

        /// <summary>
        /// With no firmware string, looks for "V&lt;major&gt;.&lt;minor&gt;" at the end of the
        /// name, so "SMARTROCK2 V5.2" gives 5 and 2. Otherwise takes the last two dot-separated
        /// numbers of the firmware string, so "1.3.4" gives 3 and 4. Failing to match or parse sets
        /// both to 0.
        /// </summary>
        private void ParseFirmwareVersion()
        {
            var match = string.IsNullOrEmpty(FirmwareVersion) ? FirmwareNamePattern.Match(DeviceName ?? string.Empty) : FirmwareVersionPattern.Match(FirmwareVersion);
            if (match.Success)
            {
                try
                {
                    FirmwareMajorVersion = int.Parse(match.Groups[1].Value);
                    FirmwareMinorVersion = int.Parse(match.Groups[2].Value);
                }
                catch (Exception exception)
                {
                    Logger.Message($"Invalid firmware version {exception.Message}");
                    FirmwareMajorVersion = 0;
                    FirmwareMinorVersion = 0;
                }
            }
            else
            {
                Logger.Message("Invalid firmware version");
                FirmwareMajorVersion = 0;
                FirmwareMinorVersion = 0;
            }
        }

        /// <summary>
        /// Seconds since the last stored reading; before any reading it returns the whole current
        /// timestamp, so the first RSSI update always passes the one-second check.
        /// </summary>
        public long GetSecondsSinceLastSignalUpdate()
        {
            return DateTimeTool.GetLocalDateTimeStampInSecond() - signalLastUpdatedAt;
        }

        private void Device_DeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            DeviceStateChanged?.Invoke(this, e);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
