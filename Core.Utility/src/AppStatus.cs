/*
 * Whether the app is inactive (0) or active (1).
 */
namespace Core.Utility
{
    public enum AppStatus
    {
        IsInactive = 0,
        IsActive = 1,
        Start = 2,
        Simulated = 3,
    }
}
