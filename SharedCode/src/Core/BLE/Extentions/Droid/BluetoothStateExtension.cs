/*
 * Maps Android adapter State values onto the shared BluetoothState enum, so platform-neutral code
 * can react to adapter changes.
 */
using Android.Bluetooth;
using Core.BLE.Enum;

namespace Core.BLE.Extentions.Droid
{
    public static class BluetoothStateExtension
    {
        public static BluetoothState ToBluetoothState(this State state)
        {
            switch (state)
            {

                // The four connection states only occur while the adapter is on, so all of them
                // collapse to PoweredOn.
                case State.Disconnected:
                case State.Connecting:
                case State.Connected:
                case State.Disconnecting:
                    return BluetoothState.PoweredOn;
                case State.Off:
                    return BluetoothState.PoweredOff;
                case State.On:
                    return BluetoothState.PoweredOn;
                // Transitional adapter states map to the enum's connecting and disconnecting
                // members, and any other value falls through to unknown.
                case State.TurningOff:
                    return BluetoothState.BLE_DISCONNECTING;
                case State.TurningOn:
                    return BluetoothState.BLE_CONNECTING;
                default:
                    return BluetoothState.unknown;
            }
        }
    }
}
