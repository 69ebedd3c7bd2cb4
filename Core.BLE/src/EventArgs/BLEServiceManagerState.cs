/*
 * States a BLE service manager reports, from Unknown through Scanning.
 */
using System;
namespace Core.BLE.EventArgs
{
    public enum BLEServiceManagerState
    {
        Unknown = 0,
        Inited = 1,
        ReadyToScan = 2,
        Scanning = 4
    }
}
