/*
 * Wraps an Android GattService as the shared BLE service type, exposing its UUID as a Guid and
 * whether it is primary. LoadCharacteristicsAsync fills the base class's characteristics
 * collection from the native list, keyed by each characteristic's UUID, and reports success
 * through an already-completed task.
 */
using Android.Bluetooth;
using Core.Utility.Extentions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.BLE.Services.Droid
{
    /// <summary>
    /// BLE service for Android.
    /// </summary>
    public class BLEService : BLEServiceBase
    {
        private readonly BluetoothGattService nativeService;

        public override Guid Id => nativeService.Uuid.ToString().ToGuid();

        public override bool IsPrimary => nativeService.Type == GattServiceType.Primary;

        public BLEService(BluetoothGattService service, IBLEDevice device) : base(device)
        {
            this.nativeService = service ?? throw new ArgumentNullException(nameof(service));
        }

        public override void Dispose()
        {
        }

        protected override Task<bool> LoadCharacteristicsAsync()
        {
            // When the collection is already filled, the method returns true without reading the
            // native service again, so later changes to the native list are not picked up.
            if (characteristics.Any())
                return Task.FromResult(true); ;

            try
            {
                IList<BluetoothGattCharacteristic> chars = this.nativeService.Characteristics;

                characteristics.Clear();

                foreach (var c in chars)
                {
                    // An exception from the native call or from Add is caught below, logged and
                    // reported as false.
                    characteristics.Add(c.Uuid.ToString().ToGuid(), new BLECharacteristic(c));
                }

                return Task.FromResult(true);
            }
            catch(Exception ex)
            {
                Utility.Logger.Debug(ex);

                return Task.FromResult(false);
            }
        }
    }
}
