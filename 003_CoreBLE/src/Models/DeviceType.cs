namespace Core.BLE.Models
{
    public enum DeviceType
    {
        SmartRock2 = 0,
        LanviNo = 1,
        EvraVel2 = 2,
        Unknown = 3
    }
}
