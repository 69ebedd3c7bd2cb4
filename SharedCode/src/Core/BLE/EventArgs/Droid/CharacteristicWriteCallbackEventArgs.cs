/*
 * Carries the native characteristic from a write callback, plus any exception that describes a
 * failed write.
 */
using Android.Bluetooth;
using System;

namespace Core.BLE.EventArgs.Droid
{
    public class CharacteristicWriteCallbackEventArgs : System.EventArgs
    {
        public BluetoothGattCharacteristic Characteristic { get; set; }
        public Exception Exception { get; set; } 
    }
}
