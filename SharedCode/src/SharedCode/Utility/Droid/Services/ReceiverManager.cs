/*
 * Registers broadcast receivers on the application context and tracks them in a list shared by
 * every instance. Unregistering only touches receivers on that list. The Bluetooth methods create
 * a receiver for adapter state changes and relay its events through this manager's
 * BluetoothStateChanged event.
 */
using Android.Content;
using Android.Locations;
using Core.Utility.EventArgs;
using Core.Utility.Services;
using System;
using System.Collections.Generic;

namespace SharedCode.Utility.Droid.Services
{
    public class ReceiverManager : IReceiverManager
    {
        /// <summary>
        /// Static, so a receiver registered by one manager counts as registered for all of them.
        /// </summary>
        private static List<BroadcastReceiver> receivers = new List<BroadcastReceiver>();
        private Context appContext = Android.App.Application.Context;
        private BluetoothStateChangedReceiver bluetoothStateChangedReceiver;
        private IntentFilter bluetoothStateChangedIntentFilter;

        public event EventHandler<DoneEventArgs> BluetoothStateChanged = delegate { };

        private Intent registerReceiver(BroadcastReceiver receiver, IntentFilter intentFilter)
        {
            receivers.Add(receiver);
            return appContext.RegisterReceiver(receiver, intentFilter);
        }

        private bool isReceiverRegistered(BroadcastReceiver receiver)
        {
            return receivers.Contains(receiver);
        }

        private void unregisterReceiver(BroadcastReceiver receiver)
        {
            if (isReceiverRegistered(receiver))
            {
                receivers.Remove(receiver);
                appContext.UnregisterReceiver(receiver);
            }
        }

        /// <summary>
        /// Calling again while the receiver is registered does nothing. After an unregister, a
        /// fresh receiver and filter are created.
        /// </summary>
        public void registerBluetoothStateChangedReceiver()
        {
            if (bluetoothStateChangedReceiver != null && isReceiverRegistered(bluetoothStateChangedReceiver))
                return;

            bluetoothStateChangedReceiver = new BluetoothStateChangedReceiver();
            bluetoothStateChangedIntentFilter = new IntentFilter(Android.Bluetooth.BluetoothAdapter.ActionStateChanged);
            registerReceiver(bluetoothStateChangedReceiver, bluetoothStateChangedIntentFilter);

            // Relayed with this manager as the sender, so subscribers never see the inner
            // receiver.
            bluetoothStateChangedReceiver.BluetoothStateChanged += (sender, e) => { BluetoothStateChanged(this, e); };
        }

        public void unregisterBluetoothStateChangedReceiver()
        {
            // If registration never happened, the field is null, the list does not contain it, and
            // nothing is unregistered.
            unregisterReceiver(bluetoothStateChangedReceiver);
        }
    }
}
