/*
 * Lists the events a GATT callback raises: services discovered, characteristic value updates,
 * reads, writes and lost connections. Value updates and read results share one argument type.
 */
using Core.BLE.EventArgs.Droid;
using System;

namespace Core.BLE.Services.Droid
{
    public interface IGattCallback
    {   
        event EventHandler<ServicesDiscoveredCallbackEventArgs> ServicesDiscovered;
    
        event EventHandler<CharacteristicReadCallbackEventArgs> CharacteristicValueUpdated;

        event EventHandler<CharacteristicReadCallbackEventArgs> CharacteristicValueRead;

        event EventHandler<CharacteristicWriteCallbackEventArgs> CharacteristicValueWritten;

        event EventHandler ConnectionInterrupted;
    }
}
