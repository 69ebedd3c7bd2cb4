/*
 * Shared logic for a connected Bluetooth device; subclasses do the platform work of connecting,
 * discovering services and reading, writing or subscribing to characteristics. Every read, write
 * or subscription first reloads services, resolves the service and then the characteristic by id,
 * and hands the characteristic to the abstract platform method. Notifications come back through
 * OnCharacteristicValueUpdated, which passes each value to the callbacks stored for that
 * characteristic id. Setting the state to Disconnected cancels pending work and disposes and
 * forgets all services, so the next access loads them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.BLE.EventArgs;
using Core.Utility;
using Core.Utility.Extentions;
using Core.BLE.Enum;

namespace Core.BLE.Services
{
    public abstract class BLEDeviceBase : IBLEDevice
    {
        /// <summary>
        /// Discovered services keyed by service id, filled by subclasses in LoadServicesAsync and
        /// emptied by ClearServices.
        /// </summary>
        protected readonly Dictionary<Guid, IBLEService> services = new Dictionary<Guid, IBLEService>();

        /// <summary>
        /// Callbacks per characteristic id. The service id is not part of the key, so two services
        /// with the same characteristic id share one list.
        /// </summary>
        private Dictionary<Guid, List<Action<byte[]>>> subscriptions = new Dictionary<Guid, List<Action<byte[]>>>();

        private DeviceState deviceState;

        public abstract object NativeDevice { get; }
        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged = delegate { };

        private CancellationToken _connectionCancelToken;

        /// <summary>
        /// The setter also passes the new token to GetCombinedSource and discards the returned
        /// source.
        /// </summary>
        public CancellationToken ConnectionCancelToken
        {
            get
            {
                return _connectionCancelToken;
            }
            set
            {
                _connectionCancelToken = value;
                this.GetCombinedSource(_connectionCancelToken);
            }
        }

        /// <summary>
        /// Explicit implementation, reachable only through an ICancellationMaster reference.
        /// </summary>
        CancellationTokenSource ICancellationMaster.TokenSource { get; set; } = new CancellationTokenSource();
        public Guid Id { get; protected set; }

        public string Name { get; protected set; }

        /// <summary>
        /// Every assignment, even of the current value, raises DeviceStateChanged.
        /// </summary>
        public DeviceState DeviceState
        {
            get { return deviceState; }
            private set
            {
                deviceState = value;
                OnDeviceStateChanged();
            }
        }

        /// <summary>
        /// Services are reloaded on every call before a snapshot list is returned.
        /// </summary>
        public async Task<IList<IBLEService>> GetServicesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await LoadServicesAsync(cancellationToken);
            return services.Values.ToList();
        }

        /// <summary>
        /// An unknown id is logged, and then the dictionary lookup throws KeyNotFoundException. A
        /// stored service whose Id differs from its key throws InvalidOperationException.
        /// </summary>
        public async Task<IBLEService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            await LoadServicesAsync(cancellationToken);
            if (!services.ContainsKey(id))
            {
                Logger.Debug(string.Format("Service {0} was not found on device", id), "GetServiceAsync");
            }
            var bLEService = services[id];
            if (bLEService.Id != id)
            {
                throw new InvalidOperationException();
            }
            return bLEService;
        }

        /// <summary>
        /// Pending work is cancelled before services are disposed. A Dispose that throws is logged,
        /// so the remaining services are still disposed before the map is emptied.
        /// </summary>
        public void ClearServices()
        {
            this.CancelEverythingAndReInitialize();
            foreach (var service in services.Values)
            {
                try
                {
                    service.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Debug(string.Format("Exception while cleanup of service: {0}", ex.Message), "ClearServices");
                }
            }
            Logger.Message("Before clearing services array");
            services.Clear();
        }

        /// <summary>
        /// Equal only for the same concrete type and the same Id; GetHashCode also uses Id, so the
        /// two agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            var bLEDeviceBase = (BLEDeviceBase)obj;
            return Id == bLEDeviceBase.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public abstract void Disconnect();

        /// <summary>
        /// Any failure gives null; cancellations are returned the same way but are not logged.
        /// </summary>
        public async Task<string> GetStringValueAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken)
        {
            try
            {
                var values = await ReadCharacteristicAsync(serviceId, characteristicId, cancellationToken);
                return values.ToCharacters(); 
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                {
                    Logger.Debug(ex, "GetStringValueAsync");
                }
            }
            return default(string);
        }

        /// <summary>
        /// Bytes are read as a little-endian integer. Failures give 0, which callers cannot tell
        /// apart from a real zero.
        /// </summary>
        public async Task<int> GetIntValueAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken)
        {
            try
            {
                var values = await ReadCharacteristicAsync(serviceId, characteristicId, cancellationToken);
                return values.ToIntFromLittleEndian();
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                { 
                    Logger.Debug(ex, "GetIntValueAsync");
                }
            }
            return default(int);
        }

        /// <summary>
        /// Only the first byte is returned; an empty or null result ends in the catch and gives 0.
        /// </summary>
        public async Task<byte> GetByteValueAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken)
        {
            try
            {
                var values = await ReadCharacteristicAsync(serviceId, characteristicId, cancellationToken);
                return values[0];
            }
            catch (Exception ex)
            { 
                if (!(ex is OperationCanceledException))
                { 
                    Logger.Debug(ex, "GetByteValueAsync");
                }
            }
            return default(byte);
        }


        /// <summary>
        /// Resolves the service and then the characteristic, and passes the data and the token to
        /// the subclass's write.
        /// </summary>
        public async Task<bool> WriteCharacteristicAsync(Guid serviceId, Guid characteristicId, byte[] data, CancellationToken cancellationToken = default(CancellationToken))
        {
            var service = await GetServiceAsync(serviceId, cancellationToken);
            var characteristic = await service.GetCharacteristicAsync(characteristicId, cancellationToken);

            return await WriteCharacteristicAsync(characteristic, data, cancellationToken);
        }

        /// <summary>
        /// Returns the characteristic's Value after a successful subclass read, and null when the
        /// read reports failure. A missing characteristic is logged and still passed on.
        /// </summary>
        public async Task<byte[]> ReadCharacteristicAsync(Guid serviceId, Guid characteristicId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var service = await GetServiceAsync(serviceId, cancellationToken);
            var characteristic = await service.GetCharacteristicAsync(characteristicId, cancellationToken);

            if (characteristic == null)
            {
                Logger.Debug(string.Format("Characteristic is null {0}", characteristicId), "ReadCharacteristicAsync");
            }

            if (await ReadCharacteristicAsync(characteristic, cancellationToken))
            {
                return characteristic.Value;
            }
            return null;
        }


        public abstract Task<bool> Connect(ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken));

        public void OnDeviceStateChanged()
        {
            // The event starts with an empty delegate, so there is always at least one handler.
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs()
            {
                deviceState = DeviceState
            });
        }

        protected abstract Task<bool> LoadServicesAsync(CancellationToken cancellationToken);

        protected abstract Task<bool> WriteCharacteristicAsync(IBLECharacteristic characteristic, byte[] data, CancellationToken cancellationToken);

        protected abstract Task<bool> ReadCharacteristicAsync(IBLECharacteristic characteristic, CancellationToken cancellationToken);

        /// <summary>
        /// The callback is stored before the platform subscription is made. Subscribing the same
        /// callback twice makes it run twice per update.
        /// </summary>
        public async Task SubscribeCharacteristicAsync(Guid serviceId, Guid characteristicId, Action<byte[]> callback)
        {
            if (!subscriptions.ContainsKey(characteristicId))
            {
                subscriptions[characteristicId] = new List<Action<byte[]>>();
            }
            subscriptions[characteristicId].Add(callback);
            var service = await GetServiceAsync(serviceId);
            var characteristic = await service.GetCharacteristicAsync(characteristicId);
            await SubscribeCharacteristicAsync(service, characteristic);
        }

        protected abstract Task SubscribeCharacteristicAsync(IBLEService service, IBLECharacteristic characteristic, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Called by subclasses when a value arrives. Callbacks run in the order they were added,
        /// and ids with no subscription are ignored.
        /// </summary>
        protected void OnCharacteristicValueUpdated(Guid id, byte[] value)
        {
            if (subscriptions.ContainsKey(id))
            {
                foreach (var callback in subscriptions[id])
                {
                    callback(value);
                }
            }
        }

        /// <summary>
        /// The state event fires before services and subscriptions are cleared. After Disconnected, the next read or
        /// write reloads services through LoadServicesAsync.
        /// </summary>
        public void SetDeviceState(DeviceState state)
        {
            DeviceState = state;
            if (state == DeviceState.Disconnected)
            {
                subscriptions?.Clear();
                ClearServices();
            }
        }

        public abstract void Dispose();
    }
}
