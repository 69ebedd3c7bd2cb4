/*
 * Drives a sensor that logs temperature and humidity together, four bytes per sample, two bytes of
 * each read big-endian. Beyond the base download it can start logging at a chosen interval and
 * erase the log, both unlocking first and checking the status byte before and after the command.
 * It always reports its firmware as supported and always allows partial downloads. Live
 * temperature and humidity arrive through two subscriptions.
 */
using Core.BLE.EventArgs;
using Core.BLE.Exceptions;
using Core.BLE.Services;
using Core.Utility;
using Core.Utility.Extentions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.BLE.Models
{
    public class EvraVelDevice : SmartSensorDevice
    {
        private float relativeHumidity;

        #region Constructors
        public EvraVelDevice() { }

        public EvraVelDevice(string deviceName) : base(deviceName) { }

        public EvraVelDevice(IBLEDevice device) : base(device) { }

        public EvraVelDevice(DeviceDiscoveryInformation deviceDiscoveryInformation) : base(deviceDiscoveryInformation) { }

        public static Guid[] ServiceIdentifiers = { new Guid("e3cc78d7-de67-4264-6999-e143957be71f") };
        #endregion

        #region Properties
        public float RelativeHumidity
        {
            get { return relativeHumidity; }

            private set
            {
                relativeHumidity = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Takes an interval in minutes from 0 to 1440; values outside that range throw
        /// ArgumentException before any communication. The sensor must report status 0 first, then
        /// the SetInterval command, the interval and StartLogging are written in that order, and
        /// success requires the sensor to report Active afterwards. Any failure returns false, and
        /// cancellations are not logged.
        /// </summary>
        public async Task<bool> ActivateSensorAsync(int interval, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (interval < 0 || interval > 1440)
                throw new ArgumentException("Value in minutes must be between 0 and 1440", nameof(interval));

            try
            {
                await UnlockAsync();

                if (await Device.GetByteValueAsync(GTDeviceServices.DeviceStatusService, GTDeviceCharacteristics.DeviceStatus, cancellationToken) != 0)
                    throw new InvalidSensorStatusException("Sensor was not idle");

                if (!await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.GattClientCommand, GTDeviceCommands.SetInterval, cancellationToken))
                    return false;

                // Sent as a little-endian ushort. Example: 15 minutes goes out as the two bytes 15
                // and 0.
                var dataByte = ((ushort)interval).ToLittleEndianBytes();
                if (!await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.DataBuffer, dataByte, cancellationToken))
                    return false;

                if (!await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.GattClientCommand, GTDeviceCommands.StartLogging, cancellationToken))
                    return false;

                await ReadSensorStatusAsync();
                if (SensorStatus != SensorStatus.Active)
                    return false;

                return true;
            }
            catch(Exception exception)
            {
                if (!(exception is OperationCanceledException))
                    Logger.Debug(exception);

                return false;
            }
        }

        /// <summary>
        /// Erases only from the Inactive or Active status; any other status throws, which is caught
        /// and gives false. Success requires the write to succeed and the status to read 0
        /// afterwards.
        /// </summary>
        public async Task<bool> ResetSensorAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                await UnlockAsync();

                await ReadSensorStatusAsync();
                if (SensorStatus != SensorStatus.Inactive && SensorStatus != SensorStatus.Active)
                    throw new InvalidSensorStatusException($"{SensorStatus}");

                if (await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.GattClientCommand, GTDeviceCommands.EraseFlash, cancellationToken))
                {
                    var deviceStatus = await Device.GetByteValueAsync(GTDeviceServices.DeviceStatusService, GTDeviceCharacteristics.DeviceStatus, cancellationToken);
                    if (deviceStatus == 0)
                        return true;
                }
            }
            catch(Exception exception)
            {
                if(!(exception is OperationCanceledException))
                    Logger.Debug(exception);
            }

            return false;
        }

        public override FirmwareSupportStatus GetFirmwareSupportStatus()
        {
            return FirmwareSupportStatus.Supported;
        }

        /// <summary>
        /// Always true, whatever the firmware version.
        /// </summary>
        public override bool SupportsPartialDownloading { get { return true; } }

        protected override async Task SubscribeCharacteristicsAsync()
        {
            await Device.SubscribeCharacteristicAsync(GTDeviceServices.DeviceDataService, GTDeviceCharacteristics.TemperatureSensor1, value =>
            {
                Temperature = Equation.CalculateEvraVel2Temperature(value.ToIntFromBigEndian());
            });

            await Device.SubscribeCharacteristicAsync(GTDeviceServices.DeviceDataService, GTDeviceCharacteristics.RelativeHumidity, value =>
            {
                RelativeHumidity = Equation.CalculateEvraVel2RelativeHumidity(value.ToIntFromBigEndian());
            });
        }
        #endregion

        #region Overrides
        public override DeviceType DeviceType { get { return DeviceType.EvraVel2; } }

        public override int SampleSize { get { return 4; } }

        public override int MaximumSampleCount { get { return 2500; } }
        #endregion

        /// <summary>
        /// Splits LogData into 4-byte samples: big-endian temperature in the first two bytes,
        /// humidity in the next two. A trailing group of fewer than 4 bytes is ignored. Example: 10
        /// bytes give two samples.
        /// </summary>
        protected override void CalculateDataFromLogData()
        {
            for (int i = 0, count = LogData.Count; i < count; i += 4)
            {
                if (i + 3 < count)
                {
                    var temp = LogData.GetRange(i, 2).ToIntFromBigEndian();
                    var humidity = LogData.GetRange(i + 2, 2).ToIntFromBigEndian();
                    var temperature = Equation.CalculateEvraVel2Temperature(temp);
                    var relativeHumidity = Equation.CalculateEvraVel2RelativeHumidity(humidity);
                    Data.Add((float)Math.Round(temperature, 2));
                    DataHumidity.Add((float)Math.Round(relativeHumidity, 2));
                }
            }

            OnPropertyChanged(nameof(Data));
            OnPropertyChanged(nameof(DataHumidity));
        }
    }
}
