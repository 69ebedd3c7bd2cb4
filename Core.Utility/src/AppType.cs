/*
 * The three kinds of app this shared code can run as, numbered from zero.
 */
namespace Core.Utility
{
    public enum AppType
    {
        SmartRock = 0,
        LanviNo = 1,
        EvraVel = 2,
        LanneLor_LanviNo = LanviNo,
        // Other apps and editions: their branches do not run for LanviNo.
        ITS_SmartRock = 3,
        ITS_EvraVel = 4,
        Altabex = 5,
        Beta = 6,
        Beta2 = 7,
        Free = 8,
        Calibration = 9,
        CC = 10,
        LannelorIoT = 11,
        LannelorIoTInt = 12,
        Pelvenia = 13,
        PRO = 14,
        Smart = 15,
        Test = 16,
        Enginner = 17,
        Lannelor = 18,
    }
}
