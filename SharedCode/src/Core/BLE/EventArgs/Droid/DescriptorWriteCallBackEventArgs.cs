/*
 * Carries the native GATT descriptor from a descriptor write callback, together with any exception
 * raised by the write.
 */
using System;
using Android.Bluetooth;

namespace Core.BLE.EventArgs.Droid
{
    public class DescriptorWriteCallBackEventArgs : System.EventArgs
    {
        public BluetoothGattDescriptor Descriptor { get; set; }
        public Exception Exception { get; set; }
    }
}
