using System;
using System.Threading.Tasks;
using Core.BLE.EventArgs;
using Core.Utility.Extentions;
using Core.BLE.Services.Mock;

namespace Core.BLE.Services
{
    //Device multi-purpose class for a connection especially GATT
    //You can communicate with GATT characteristics
    public interface IBLEDevice : IDisposable, ICancellationMaster
    {
        Guid Id { get; }
        string Name { get; }
        object NativeDevice { get; }//representing the underlying, platform-specific device

        // Summary:
        //     Device state(Connected,Disconnected...)...
        Core.BLE.Enum.DeviceState DeviceState { get; }

        //Set device state from out of BLE Service level
        void SetDeviceState(Core.BLE.Enum.DeviceState state);


        // Summary:
        //     Raised when device state has changed.
        event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        Task<bool> Connect(ConnectParameters connectParameters = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        //
        // Summary:
        //     Disconnects this device.
        void Disconnect();
        
        Task<string> GetStringValueAsync(Guid serviceId,Guid characteristicId, System.Threading.CancellationToken cancellationToken);
        Task<int> GetIntValueAsync(Guid serviceId, Guid characteristicId, System.Threading.CancellationToken cancellationToken);
        Task<byte> GetByteValueAsync(Guid serviceId, Guid characteristicId, System.Threading.CancellationToken cancellationToken);

        Task<byte[]> ReadCharacteristicAsync(Guid serviceId, Guid characteristicId,System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        Task<bool> WriteCharacteristicAsync(Guid serviceId, Guid characteristicId, byte[] data, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        Task SubscribeCharacteristicAsync(Guid serviceId, Guid characteristicId,Action<byte[]> callback);        

        
    }
}
