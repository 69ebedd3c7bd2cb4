/*
 * Discovery result holding device name, MAC address, UUID and RSSI, which may be absent.
 */
namespace Core.BLE.EventArgs
{
    public struct DeviceDiscoveryInformation
    {
        public string DeviceName;
        public int? RSSI;
        public string MacAddress;
        public string UUID;
    }
}
