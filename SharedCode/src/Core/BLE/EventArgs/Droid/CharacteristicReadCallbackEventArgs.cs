/*
 * Carries the native Android GATT characteristic delivered by a characteristic read callback.
 */
using Android.Bluetooth;
using System;

namespace Core.BLE.EventArgs.Droid
{
    public class CharacteristicReadCallbackEventArgs : System.EventArgs
    {
        public BluetoothGattCharacteristic Characteristic { get; set; }
    }
}
