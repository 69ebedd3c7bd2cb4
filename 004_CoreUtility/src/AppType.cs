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
    }
}
