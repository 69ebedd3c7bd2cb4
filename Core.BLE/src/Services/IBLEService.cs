using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Core.BLE.Enum;
using Core.Utility.Extentions;
using System.Threading;


namespace Core.BLE.Services
{
    public interface IBLECharacteristic
    {
        Guid Id { get; }
        byte[] Value { get; }
        // Summary:
        //     Gets the characteristic properties.
        DeviceCharacteristicPropertyType Properties { get; }
        //
        // Summary:
        //     Gets or sets the write type.
        //
        // Value:
        //     The type of the write.
        CharacteristicWriteType WriteType { get;set; }
        // Summary:
        //     Gets a value indicating whether this instance can read/write.
        //
        // Returns:
        //     true if this instance can read; otherwise, false.
        bool CanRead { get; }
        bool CanWrite { get; }
        bool CanUpdate { get; }

        object ToNative();
    }

    // Defines a BluetoothLE service of a device
    public interface IBLEService : IDisposable
    {
        //
        // Summary:
        //     Gets the identifier.
        //
        // Value:
        //     The identifier.
        Guid Id { get; }
        //
        // Summary:
        //     Gets a value indicating whether this instance is primary.
        //
        // Returns:
        //     true if this instance is primary; otherwise, false.
        bool IsPrimary { get; }
        //
        // Summary:
        //     Gets the device.
        //
        // Value:
        //     The device.
        IBLEDevice Device { get; }
        //
        // Summary:
        //     Gets the characteristics.
        //
        // Parameters:
        //   cancellationToken:
        //     Cancellation token.
        Task<IList<IBLECharacteristic>> GetCharacteristicsAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        //
        // Summary:
        //     Gets the characteristic.
        //
        // Parameters:
        //   id:
        //     Identifier.
        //
        //   cancellationToken:
        //     Cancellation token.
        Task<IBLECharacteristic> GetCharacteristicAsync(Guid id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }
}
