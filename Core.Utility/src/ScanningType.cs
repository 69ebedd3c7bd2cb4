/*
 * Two scan modes, where GUID_ONLY and EveryTime equal ServiceUUIDScan and SkipWhilConnecting
 * equals Name.
 */
namespace Core.Utility
{
    public enum ScanningType
    {
        Name,
        ServiceUUIDScan,
        GUID_ONLY = ServiceUUIDScan,
        EveryTime = ServiceUUIDScan,
        SkipWhilConnecting = Name,
    }
}
