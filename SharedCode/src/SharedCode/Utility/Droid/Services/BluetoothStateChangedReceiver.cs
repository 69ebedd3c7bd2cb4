/*
 * Listens for Bluetooth adapter state-change broadcasts and passes the new state integer to
 * subscribers through an internal event.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Core.Utility.EventArgs;
using Core.Utility.Services;
using System;

namespace SharedCode.Utility.Droid.Services
{
    public class BluetoothStateChangedReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Starts with an empty handler, so raising it never finds a null delegate.
        /// </summary>
        internal event EventHandler<DoneEventArgs> BluetoothStateChanged = delegate { };

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals(Android.Bluetooth.BluetoothAdapter.ActionStateChanged))
            {
                // int.MinValue is returned when the broadcast lacks the state extra, which
                // subscribers can tell apart from real state values.
                int state = intent.GetIntExtra(Android.Bluetooth.BluetoothAdapter.ExtraState, int.MinValue);
                BluetoothStateChanged?.Invoke(this, new DoneEventArgs() { Data = state });
            }
        }

        public BluetoothStateChangedReceiver() {}
    }
}
