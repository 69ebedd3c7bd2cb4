/*
 * Scan states of the BLE service, where Scanning and NotScanning alias StartScanning and
 * StopScanning.
 */
using Core.BLE.EventArgs;

namespace Core.BLE.Services
{
    public enum BLEServiceState
    {
        Unknown = 0,
        StartScanning = 3,
        StopScanning = 4,
        Scanning = StartScanning,
        NotScanning = StopScanning
    }
}
