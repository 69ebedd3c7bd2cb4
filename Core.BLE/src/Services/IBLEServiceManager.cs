using System;
using System.Threading.Tasks;
using Core.BLE.EventArgs;
using Core.BLE.Enum;

namespace Core.BLE.Services
{
    public interface IBLEServiceManager
    {
        //
        // Summary:
        //     Occurs when a device is discovered.
        event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
        //
        // Summary:
        //     Occurs when a device is connected.
        event EventHandler<DeviceEventArgs> DeviceConnected;
        //
        // Summary:
        //     Occurs when the connection to a device is lost.
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        //
        // Summary:
        //     Occurs when an error occurs while connecting to a device.
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionError;
        //
        // Summary:
        //     Initializes bluetooth
        void InitializeBluetooth();
        //
        // Summary:
        //     Bluetooth initilized
        bool IsBluetoothInitialized { get; }
        //
        // Summary:
        //     Enable Bluetooth
        void EnableBluetooth();
        //
        // Summary:
        //     Occurs when the Bluetooth state changes.
        event EventHandler<BluetoothAvailabilityChangedEventArgs> BluetoothAvailabilityChanged;
        //
        // Summary:
        //     Occurs when the state of the BLE system changes.
        event EventHandler<BLEServiceStateChangedEventArgs> BLEServiceStateChanged;
       

        //
        // Summary:
        //     Gets a value indicating whether this Bluetooth manager is enabled.
        //
        // Returns:
        //     true if this instance is enabled; otherwise, false.
        bool IsEnabled { get; }
        //
        // Summary:
        //     Gets a value indicating whether this instance is ready to scan.
        //
        // Returns:
        //     true if this instance is ready to scan; otherwise, false.
        bool IsReadyToScan { get; }

      
        //
        // Summary:
        //     Scans for devices for the given duration using the given filter
        //
        // Parameters:
        //   serviceIds:
        //     Service ids.
        Task ScanAsync(int duration,ScanFilterMode filterMode, string nameFilter = null,Guid[] serviceIds = null);
        //
        // Summary:
        //     Gets whether scanning is active       
        //
        // Returns:
        //     true if this instance is scanning; otherwise, false.
        bool IsScanning { get; }
        //
        // Summary:
        //     Stops scanning
        void StopScanning();

        IBLEDevice GetDeviceFromIdentity(string identity);

        Task<bool> ConnectDeviceAsync(IBLEDevice device, ConnectParameters connectParameters = default, System.Threading.CancellationToken cancellationToken = default);
    }
}
