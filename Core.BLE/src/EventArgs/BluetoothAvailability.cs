/*
 * Two-valued flag telling whether Bluetooth is currently disabled or enabled.
 */
namespace Core.BLE.EventArgs
{
    public enum BluetoothAvailability
    {
        BluetoothDisabled = 0,
        BluetoothEnabled = 1,
    }
}
