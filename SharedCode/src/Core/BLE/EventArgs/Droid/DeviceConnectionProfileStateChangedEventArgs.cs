/*
 * Holds the Android profile state reported when a device's connection changes.
 */
using Android.Bluetooth;
using System;

namespace Core.BLE.EventArgs.Droid
{
    public class DeviceConnectionProfileStateChangedEventArgs
    {
        public ProfileState ProfileState { get; set; }
    }
}
