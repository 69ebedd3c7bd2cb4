/*
 * Base for a service that loads its characteristics through the subclass and looks them up by id
 * in a dictionary; each lookup reloads first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Utility;

namespace Core.BLE.Services
{
    public abstract class BLEServiceBase : IBLEService
    {
        public abstract Guid Id { get; }
        public IBLEDevice Device { get; }

        public abstract bool IsPrimary { get; }

        /// <summary>
        /// Filled by subclasses in LoadCharacteristicsAsync, keyed by characteristic id.
        /// </summary>
        protected Dictionary<Guid, IBLECharacteristic> characteristics = new Dictionary<Guid, IBLECharacteristic>();

        protected BLEServiceBase(IBLEDevice device)
        {
            Device = device;
        }

        public async Task<IList<IBLECharacteristic>> GetCharacteristicsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await LoadCharacteristicsAsync();
            return characteristics.Values.ToList();
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing, unlike the device's GetServiceAsync;
        /// the id is logged on every call.
        /// </summary>
        public async Task<IBLECharacteristic> GetCharacteristicAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            Logger.Message($"id: {id}");
            await LoadCharacteristicsAsync();
            IBLECharacteristic characteristic;
            return (characteristics.TryGetValue(id, out characteristic)) ? characteristic : null;
        }

        public abstract void Dispose();

        protected abstract Task<bool> LoadCharacteristicsAsync();
    }
}
