/*
 * Simulates a sensor device for tests. Tests preload properties such as version strings, Data,
 * DataBytes, LogInterval and status bytes. The characteristic read and write methods then answer
 * from them the way a real sensor would: a write records the command and can move the read cursor,
 * and DataBuffer reads stream DataBytes until the buffer runs out. Connection calls only change
 * the stored state. TokenSource lets the cancellation extension methods work on the mock.
 */
using Core.Utility.Extentions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using Core.BLE.Enum;
using Core.BLE.EventArgs;

namespace Core.BLE.Services.Mock
{
    public class IDeviceMock : IBLEDevice, IDisposable, Core.Utility.Extentions.ICancellationMaster
    {
        /// <summary>
        /// Starts with an empty delegate, so changeState can Invoke without a null check.
        /// </summary>
        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged = delegate { };

        #region Public Properties
        /// <summary>
        /// A new mock starts in Limited until a connect or SetDeviceState changes it.
        /// </summary>
        private DeviceState deviceState = DeviceState.Limited;
        public DeviceState DeviceState
        {
            get { return this.deviceState; }
            private set { this.deviceState = value; }
        }

        public int SampleSize { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public float[] Data { get; set; }

        public List<byte[]> DataBytes { get; set; } = new List<byte[]>();

        /// <summary>
        /// The readers below return these values: the three version strings from
        /// GetStringValueAsync, LogInterval and TimeTick from GetIntValueAsync, and
        /// SensorCurrentStatus from GetByteValueAsync. DataIndex is the read cursor into DataBytes,
        /// and SensorFinalStatus is applied once reads run past the end.
        /// </summary>
        public int TimeTick { get; set; }        public int LogInterval { get; set; }        public int DataIndex { get; set; }        public string ModelNumber { get; set; }        public string SerialNumber { get; set; }        public string HardwareVersion { get; set; }        public string FirewareVersion { get; set; }        public float Temperature { get; set; }        public object NativeDevice { get; set; }        public byte SensorCurrentStatus { get; set; }        public Models.SensorStatus SensorFinalStatus { get; set; }

        public float liveTemperature { get; set; }        public byte[] liveTemperatureBytes { get; set; }

        /// <summary>
        /// StartingIndex, writeID and writeCommand record the last WriteCharacteristicAsync call.
        /// TokenSource serves both ICancellationMaster interfaces.
        /// </summary>
        public int StartingIndex { get; set; }        public Guid writeID { get; set; }        public byte[] writeCommand { get; set; }        public System.Threading.CancellationTokenSource TokenSource { get; set; }
        #endregion

        #region Device Handling
        public Models.SensorStatus DeviceOnlineStatus
        {
            // Always returns the default SensorStatus, whatever the other state.
            get { return default(Models.SensorStatus); }
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// new Guid() gives the empty Guid, so every instance shares the same Id until a test
        /// assigns one.
        /// </summary>
        public IDeviceMock()
        {
            Id = new Guid();
            
        }

        /// <summary>
        /// Only sets the flag and releases nothing, so repeated Dispose calls do no harm.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        #region State Change Methods
        /// <summary>
        /// Raises the event but leaves DeviceState unchanged. SetDeviceState does the opposite, so
        /// tests must call both to keep them in step.
        /// </summary>
        public void changeState(DeviceState newState)
        {
            DeviceStateChanged.Invoke(this, new DeviceStateChangedEventArgs() { deviceState = newState });
        }
        #endregion

        #region Mock Methods
        public void readData(float[] logData)
        {
            int index = 0;
            for (int i = 0; i < logData.Length; i++)
            {
                if ((i + 1) < logData.Length)
                {
                    index++;
                }
            }
        }
        #endregion

        public void Dispose()
        {
            this.Dispose(true);
        }

        public void Connect(ConnectParameters connectParameters) 
        {
            this.SetDeviceState(DeviceState.Connected);
        }

        /// <summary>
        /// Neither Connect overload raises DeviceStateChanged, and both ignore the cancellation
        /// token.
        /// </summary>
        public void Connect(ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken)) 
        {
            this.SetDeviceState(DeviceState.Connected);
        }

        /// <summary>
        /// The interface version always completes at once with true.
        /// </summary>
        Task<bool> IBLEDevice.Connect(ConnectParameters connectParameters, CancellationToken cancellationToken)
        {
            this.Connect(connectParameters, cancellationToken);
            return Task.FromResult(true);
        }

        public void Disconnect() { this.SetDeviceState(DeviceState.Disconnected); }

        public void SetDeviceState(DeviceState state) { this.deviceState = state; }

        public void SetCancellationToken(CancellationToken token)
        {
        }

        public async Task ReadDataAsync(CancellationToken cancellationToken) { await ReadAsync(); }

        public async Task ReadAsync()
        {
            int index = 0;
            for (int i = 0; i < Data.Length; i++)
            {
                if ((i + 1) < Data.Length)
                {
                    index++;
                }
            }
        }

        public async Task<string> GetStringValueAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken)
        {
            // serviceId is ignored, and any characteristic not listed returns null.
            if (characteristicId == GTDeviceCharacteristics.FirmwareVersion) { return FirewareVersion; }            else if (characteristicId == GTDeviceCharacteristics.ModelNumber) { return ModelNumber; }            else if (characteristicId == GTDeviceCharacteristics.HardwareVersion) { return HardwareVersion; }
            return null;
        }

        public async Task<int> GetIntValueAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken)
        {
            // Example: 10 Data entries with SampleSize 2 give 20.
            if (characteristicId == GTDeviceCharacteristics.InternalLoggerCounter)            {
                return Data.Length * SampleSize;
            }            else if (characteristicId == GTDeviceCharacteristics.DataBuffer && writeCommand == GTDeviceCommands.ReadInterval)            {
                return LogInterval;
            }            else if (characteristicId == GTDeviceCharacteristics.DataBuffer && writeCommand == GTDeviceCommands.TimerTick)            {
                return TimeTick;
            }
            return 0;
        }

        public async Task<byte> GetByteValueAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken)
        {
            if (characteristicId == GTDeviceCharacteristics.DeviceStatus)            {
                return SensorCurrentStatus;
            }
            return 0;
        }

        #region characteristic levels
        /// <summary>
        /// A DataBuffer read returns the next DataBytes entry and advances DataIndex. Once
        /// DataIndex reaches Data.Length it resets to 0, copies SensorFinalStatus into
        /// SensorCurrentStatus and returns null as the end marker, so DataBytes needs at least
        /// Data.Length entries. Other characteristics return the four bytes of int 0.
        /// </summary>
        public async Task<byte[]> ReadCharacteristicAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (characteristicId == GTDeviceCharacteristics.DataBuffer)
            {
                if (DataIndex >= Data.Length)
                {
                    DataIndex = 0;
                    SensorCurrentStatus = (byte)SensorFinalStatus;
                    return null;
                }
                byte[] returnData = DataBytes[DataIndex];
                DataIndex++;
                return returnData;
            }
            return BitConverter.GetBytes(0);
        }

        public async Task<bool> WriteCharacteristicAsync(Guid serviceId, Guid characteristicId, byte[] data, CancellationToken cancellationToken = default(CancellationToken))
        {
            writeID = characteristicId;
            writeCommand = data;

            // Also a reference comparison. Only the GTDeviceCommands.ReadLog instance changes the
            // status, and it stays changed until a DataBuffer read runs past the end.
            if(data == GTDeviceCommands.ReadLog) { SensorCurrentStatus = 0x03; }
            if (characteristicId == GTDeviceCharacteristics.DataBuffer)            {
                // The payload is converted with ToIntFromLittleEndian and halved, so a value of 20
                // starts the next DataBuffer reads at entry 10.
                StartingIndex = data.ToIntFromLittleEndian() / 2;
                DataIndex = StartingIndex;
            }
            return true;
        }


        /// <summary>
        /// Only TemperatureSensor1 invokes the callback, once and at once, with
        /// liveTemperatureBytes. Other characteristics never call it.
        /// </summary>
        public async Task SubscribeCharacteristicAsync(Guid serviceId, Guid characteristicId, Action<byte[]> callback)
        {
            if (characteristicId == GTDeviceCharacteristics.TemperatureSensor1)
            {
                callback(liveTemperatureBytes);
            }
        }
        #endregion
        #endregion
    }
}
