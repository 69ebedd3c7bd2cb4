/*
 * Reads a logging sensor over a BLE connection and decodes its stored samples into Data and
 * DataHumidity. ReadSensorDataAsync is the main path: unlock, read device information, status,
 * time tick and log interval, download the log, then subscribe to live temperature. Each read is a
 * command written to GattClientCommand followed by a read of DataBuffer, so those pairs must stay
 * together. LogCount, startingLogCount and LogData together decide whether a download is complete.
 * Subclasses change the sample size, the support rules and the decoding.
 */
using Core.BLE.EventArgs;
using Core.BLE.Exceptions;
using Core.BLE.Services;
using Core.Utility;
using Core.Utility.Extentions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Core.BLE.Models
{
    public class SmartSensorDevice : LannelorDevice
    {
        private string sensorName;

        private string sensorPath;

        private int timeTick;

        private int startingLogCount;

        private int logCount;

        private float temperature;

        /// <summary>
        /// Raw log bytes from every chunk of the current download, in arrival order; it is cleared
        /// at the start of each download and decoded only after the download is complete.
        /// </summary>
        protected List<byte> LogData { get; } = new List<byte>();

        /// <summary>
        /// Decoded temperatures, one per full sample in LogData, rounded to two decimals.
        /// </summary>
        public List<float> Data { get; } = new List<float>();

        /// <summary>
        /// Filled only by decoders that also carry humidity; the base decoder leaves it empty.
        /// </summary>
        public List<float> DataHumidity { get; } = new List<float>();

        /// <summary>
        /// Used until ReadLogIntervalAsync reads a positive value from the sensor.
        /// </summary>
        private int logInterval = 30;

        private SensorStatus sensorStatus = SensorStatus.Unknown;

        #region Constructor
        public SmartSensorDevice() { }

        public SmartSensorDevice(string deviceName) :
            base(deviceName)
        { }

        public SmartSensorDevice(IBLEDevice device) :
            base(device)
        { }

        public SmartSensorDevice(DeviceDiscoveryInformation deviceDiscoveryInformation) :
            base(deviceDiscoveryInformation)
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Falls back to DeviceName while no name has been set or it was set to an empty string.
        /// </summary>
        public string SensorName
        {
            get
            {
                if (!string.IsNullOrEmpty(sensorName))
                    return sensorName;
                else
                    return DeviceName;
            }
            set
            {
                sensorName = value;
                OnPropertyChanged();
            }
        }

        public string SensorPath
        {
            get { return sensorPath; }

            set
            {
                sensorPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bytes per logged sample; it converts the logger counter into LogCount, byte totals into
        /// DownloadCount and the partial start into a byte offset.
        /// </summary>
        public virtual int SampleSize { get { return 2; } }

        public int TimeTick
        {
            get { return timeTick; }

            protected set
            {
                timeTick = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Samples known so far: the partial start plus the whole samples in LogData. Example:
        /// startingLogCount 150 with 100 bytes at SampleSize 2 gives 150 + 50 = 200; a trailing odd
        /// byte is not counted.
        /// </summary>
        public int DownloadCount { get { return startingLogCount + LogData.Count / SampleSize; } }

        public int StartingLogCount
        {
            get { return startingLogCount; }

            protected set
            {
                startingLogCount = value;
                OnPropertyChanged();
            }
        }

        public int LogCount
        {
            get { return logCount; }

            protected set
            {
                logCount = value;
                OnPropertyChanged();
            }
        }

        public float Temperature
        {
            get { return temperature; }

            protected set
            {
                temperature = value;
                OnPropertyChanged();
            }
        }

        public int LogInterval
        {
            get { return logInterval; }

            protected set
            {
                logInterval = value;
                OnPropertyChanged();
            }
        }

        public SensorStatus SensorStatus
        {
            get { return sensorStatus; }

            protected set
            {
                sensorStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only declared here; no shown method reads it.
        /// </summary>
        public virtual int MaximumSampleCount { get { return 2800; } }
        #endregion

        #region Methods
        /// <summary>
        /// Accepts firmware 3.1 up to but not including 6.0. Example: 3.0 gives OldUnsupported, 3.1
        /// and 5.9 give Supported, 6.0 gives NewUnsupported.
        /// </summary>
        public override FirmwareSupportStatus GetFirmwareSupportStatus()
        {
            if (FirmwareMajorVersion < 3 || (FirmwareMajorVersion == 3 && FirmwareMinorVersion < 1))
                return FirmwareSupportStatus.OldUnsupported;

            if (FirmwareMajorVersion >= 6)
                return FirmwareSupportStatus.NewUnsupported;

            return FirmwareSupportStatus.Supported;
        }

        /// <summary>
        /// Depends on FirmwareMajorVersion, so it is only meaningful after the firmware version has
        /// been read or parsed from the name.
        /// </summary>
        public virtual bool SupportsPartialDownloading { get { return FirmwareMajorVersion >= 5; } }

        public bool IsCancelledReadSensorDataAsync { get; private set; }

        /// <summary>
        /// Returns true only when every step finished and cancellation was not requested. The order
        /// matters: device information sets the firmware version that SupportsPartialDownloading
        /// checks, and the status read sets LogCount, which the download compares against. A
        /// previousLogCount above zero asks to download only the samples after that count.
        /// </summary>
        public async Task<bool> ReadSensorDataAsync(int previousLogCount = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            IsCancelledReadSensorDataAsync = false;

            // Combines the caller's token with the device's token; without a combined source the
            // default token is used, which never cancels.
            var token = Device.GetCombinedSource(cancellationToken)?.Token ?? default(CancellationToken);

            try
            {
                await Task.Run(() => UnlockAsync(token), token);
                await Task.Run(() => ReadDeviceInformationAsync(token), token);
                await Task.Run(() => ReadDeviceStatusAsync(token), token);
                await Task.Run(() => ReadTimetickAsync(token), token);
                await Task.Run(() => ReadLogIntervalAsync(token), token);

                // A download that does not end with exactly LogCount samples stops the sequence
                // here, before live temperature is subscribed.
                if (!await Task.Run(() => ReadAndSaveLogDataAsync(previousLogCount, token), token))
                    return false;

                await Task.Run(() => SubscribeCharacteristicsAsync(), token);

                // Cancellation may arrive after the last step finished, so it is checked once more
                // to decide the result.
                IsCancelledReadSensorDataAsync = token.IsCancellationRequested;

                return !IsCancelledReadSensorDataAsync;
            }
            catch (Exception exception)
            {
                IsCancelledReadSensorDataAsync = token.IsCancellationRequested;

                // An unexpected sensor status during the log download drops the connection
                // altogether, leaving the device Disconnected and reinitialised, whereas other
                // failures only return false.
                if (exception is InvalidSensorStatusException)
                {
                    Device.SetDeviceState(Enum.DeviceState.Disconnected);
                    Device?.CancelEverythingAndReInitialize();
                    Device?.Disconnect();
                }

                if (exception is OperationCanceledException)
                    Logger.Message(exception.Message);
                else
                    Logger.Debug(exception);

                return false;
            }
        }

        /// <summary>
        /// Clears earlier results, optionally positions the sensor at previousLogCount, pulls
        /// chunks until the sensor stops sending, and decodes them only when the total equals
        /// LogCount.
        /// </summary>
        private async Task<bool> ReadAndSaveLogDataAsync(int previousLogCount = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            LogData.Clear();
            Data.Clear();
            DataHumidity.Clear();

            // Partial downloading is used only if supported, previousLogCount is positive and it
            // does not exceed LogCount. Example: LogCount 200 and previousLogCount 150 starts at
            // 150 and fetches 50 samples; previousLogCount 250 falls back to a full download.
            var usePartialDownloading = SupportsPartialDownloading && previousLogCount > 0 && !(previousLogCount > LogCount);

            // Assigned to the field, so no change notification is raised for StartingLogCount.
            startingLogCount = usePartialDownloading ? previousLogCount : 0;

            // When the known count already reaches LogCount nothing is requested from the sensor,
            // and LogData stays empty.
            bool readingStarted = DownloadCount < LogCount;

            if (readingStarted)
                readingStarted = await StartReadingLogAsync(usePartialDownloading);

            if (readingStarted)
            {
                // Each pass reads one chunk; the loop ends when a read returns no data,
                // cancellation is requested, or a read returns false.
                do
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    readingStarted = await ReadLogDataAsync(cancellationToken);
                } while (readingStarted);

                // A byte total that does not divide into whole samples means a sample was cut
                // short, so the download is rejected.
                if (LogData.Count % SampleSize != 0)
                    return false;
            }

            // Rejects an empty log and any count mismatch. Example: LogCount 200, start 150 and 98
            // bytes at SampleSize 2 gives 199, so it fails.
            if (DownloadCount == 0 || DownloadCount != LogCount)
                return false;

            // Decoding runs on the thread pool with the same token; cancellation during decoding
            // makes the method return false.
            await Task.Run(() =>
            {
                CalculateDataFromLogData();
            }, cancellationToken);

            return !cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Runs the same information reads as ReadSensorDataAsync, but directly, without the
        /// combined token or a download; any exception is logged and gives false, and the
        /// connection is left as it is.
        /// </summary>
        public async Task<bool> ReadSensorInformationAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                await UnlockAsync(cancellationToken);
                await ReadDeviceInformationAsync(cancellationToken);
                await ReadDeviceStatusAsync(cancellationToken);
                await ReadTimetickAsync(cancellationToken);
                await ReadLogIntervalAsync(cancellationToken);

                return true;
            }
            catch (Exception exception)
            {
                Logger.Debug(exception);
                return false;
            }
        }

        protected virtual async Task SubscribeCharacteristicsAsync()
        {
            // Each notified value is read as a little-endian integer and converted with the same
            // equation used for logged samples.
            await Device.SubscribeCharacteristicAsync(GTDeviceServices.DeviceDataService, GTDeviceCharacteristics.TemperatureSensor1, value =>
            {
                Temperature = Equation.CalculateTemperature(value.ToIntFromLittleEndian());
            });
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no device or it is Disconnected or
        /// Limited. An already Unlocked device is left as is, so repeated calls send the unlock
        /// command only once.
        /// </summary>
        protected virtual async Task UnlockAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (Device == null || Device.DeviceState == Enum.DeviceState.Disconnected || Device.DeviceState == Enum.DeviceState.Limited)
                throw new InvalidOperationException("Device is null or disconnected");

            if (Device.DeviceState != Enum.DeviceState.Unlocked)
            {
                Device.SetDeviceState(Enum.DeviceState.Unlocking);

                // A false write result and any exception from the write both end in the same
                // InvalidOperationException after logging, and the state is left at Unlocking.
                try
                {
                    if (!await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.GattClientCommand, GTDeviceCommands.UnlockV40, cancellationToken))
                        throw new InvalidOperationException("Could not unlock sensor");
                }
                catch(Exception exception)
                {
                    Logger.Debug(exception);
                    throw new InvalidOperationException("Could not unlock sensor");
                }

                // Reached only after a successful write.
                Device.SetDeviceState(Enum.DeviceState.Unlocked);
            }
        }

        protected virtual async Task ReadDeviceStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The counter is in bytes per SampleSize unit. Example: a counter of 400 gives
            // LogCount 200 at SampleSize 2 and 100 at SampleSize 4.
            var loggerCounter = await Device.GetIntValueAsync(GTDeviceServices.DeviceStatusService, GTDeviceCharacteristics.InternalLoggerCounter, cancellationToken);
            LogCount = loggerCounter / SampleSize;

            var deviceStatus = await Device.GetByteValueAsync(GTDeviceServices.DeviceStatusService, GTDeviceCharacteristics.DeviceStatus, cancellationToken);
            // The raw status byte is cast straight to SensorStatus without range checks.
            SensorStatus = (SensorStatus)deviceStatus;
        }

        protected virtual async Task ReadSensorStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var deviceStatus = await Device.GetByteValueAsync(GTDeviceServices.DeviceStatusService, GTDeviceCharacteristics.DeviceStatus, cancellationToken);
            SensorStatus = (SensorStatus)deviceStatus;
        }

        /// <summary>
        /// BufferTimeTick marks that DataBuffer is about to hold the time tick rather than log
        /// data.
        /// </summary>
        protected virtual async Task ReadTimetickAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            Device.SetDeviceState(Enum.DeviceState.BufferTimeTick);
            await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.GattClientCommand, GTDeviceCommands.TimerTick, cancellationToken);
            TimeTick = await Device.GetIntValueAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.DataBuffer, cancellationToken);
        }

        protected virtual async Task ReadLogIntervalAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.GattClientCommand, GTDeviceCommands.ReadInterval, cancellationToken);
            var interval = await Device.GetIntValueAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.DataBuffer, cancellationToken);
            // Zero or a negative reply falls back to 30.
            LogInterval = interval > 0 ? interval : 30;
        }

        /// <summary>
        /// Refuses to start when a log read is already running, by device state or by a busy sensor
        /// status, then sends ReadLog and requires the sensor to report busy afterwards. Either
        /// check failing throws InvalidSensorStatusException.
        /// </summary>
        protected virtual async Task<bool> StartReadingLogAsync(bool usePartialDownloading, CancellationToken cancellationToken = default(CancellationToken))
        {
            var isBusy = Device.DeviceState == Enum.DeviceState.ReadingLogData;

            if (!isBusy)
                isBusy = await GetIsBusyAsync();

            if (isBusy)
                throw new InvalidSensorStatusException();

            await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.GattClientCommand, GTDeviceCommands.ReadLog, cancellationToken);

            if(!await GetIsBusyAsync())
                throw new InvalidSensorStatusException();

            if (usePartialDownloading)
            {
                try
                {
                    // The start is sent as a byte offset, startingLogCount times SampleSize, as a
                    // little-endian ushort; the cast keeps only the low 16 bits. Example: 150
                    // samples at SampleSize 2 sends 300.
                    var bytesValue = ((ushort)(startingLogCount * SampleSize)).ToLittleEndianBytes();
                    // If the offset cannot be written the download starts from the first sample,
                    // so startingLogCount returns to 0 and DownloadCount counts from zero.
                    if (!await Device.WriteCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.DataBuffer, bytesValue, cancellationToken))
                        startingLogCount = 0;
                }
                catch(Exception exception)
                {
                    Logger.Debug(exception);
                    startingLogCount = 0;
                }
            }

            // ReadLogDataAsync requires this state and throws without it.
            Device.SetDeviceState(Enum.DeviceState.ReadingLogData);

            return true;
        }

        /// <summary>
        /// Appends one chunk and returns whether to keep reading. An empty chunk ends the download,
        /// unless the sensor still reports busy, which throws InvalidSensorStatusException.
        /// </summary>
        protected virtual async Task<bool> ReadLogDataAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (Device.DeviceState != Enum.DeviceState.ReadingLogData)
                throw new InvalidSensorStatusException();

            var logData = await Device.ReadCharacteristicAsync(GTDeviceServices.CommunicationService, GTDeviceCharacteristics.DataBuffer, cancellationToken);

            if (logData == null || logData.Length == 0)
            {
                if (await GetIsBusyAsync())
                    throw new InvalidSensorStatusException();

                return false;
            }

            LogData.AddRange(logData);
            // Lets bound views follow download progress as chunks arrive.
            OnPropertyChanged(nameof(DownloadCount));

            return !cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Status byte 3 is treated as busy; every other value counts as not busy.
        /// </summary>
        protected virtual async Task<bool> GetIsBusyAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var sensorStatus = await Device.GetByteValueAsync(GTDeviceServices.DeviceStatusService, GTDeviceCharacteristics.DeviceStatus, cancellationToken);
            return sensorStatus == 3;
        }

        /// <summary>
        /// Decodes each 2-byte little-endian pair into a temperature. Example: 7 bytes give three
        /// values, and the last byte is ignored.
        /// </summary>
        protected virtual void CalculateDataFromLogData()
        {
            for (int i = 0, count = LogData.Count; i < count; i += 2)
            {
                // Skips a trailing odd byte instead of reading past the end of the list.
                if (i + 1 < count)
                {
                    var temperature = Equation.CalculateTemperature(LogData.GetRange(i, 2).ToIntFromLittleEndian());
                    Data.Add((float)Math.Round(temperature, 2));
                }
            }

            OnPropertyChanged(nameof(Data));
        }
        #endregion
    }
}
