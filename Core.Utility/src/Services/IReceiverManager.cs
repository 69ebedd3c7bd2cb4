/*
 * Registers and unregisters a Bluetooth state-change receiver, with changes arriving through
 * BluetoothStateChanged as DoneEventArgs.
 */
using System;
using Core.Utility.EventArgs;

namespace Core.Utility.Services
{
    public interface IReceiverManager
    {
        void registerBluetoothStateChangedReceiver();

        void unregisterBluetoothStateChangedReceiver();

        event EventHandler<DoneEventArgs> BluetoothStateChanged;
    }
}
