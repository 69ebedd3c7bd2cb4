/*
 * Marks that service discovery has finished and carries no data.
 */
using System;

namespace Core.BLE.EventArgs.Droid
{
    public class ServicesDiscoveredCallbackEventArgs
    {
    }
}
