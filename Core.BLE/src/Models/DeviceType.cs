/*
 * Device kinds; aliases share values, so SmartRock equals SmartRock2, and EvraVel, Pro and
 * RockGeniePro equal EvraVel2.
 */
namespace Core.BLE.Models
{
    public enum DeviceType
    {
        SmartRock2 = 0,
        LanviNo = 1,
        EvraVel2 = 2,
        Unknown = 3,
        SmartRock = SmartRock2,
        EvraVel = EvraVel2,
        Pro = EvraVel2,
        RockGeniePro = EvraVel2,
        ConcreteMix = 4
    }
}
