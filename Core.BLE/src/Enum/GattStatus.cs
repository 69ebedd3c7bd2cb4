/*
 * Names two numeric status codes, given explicit values so that a raw code converts to its member
 * by cast.
 */
namespace Core.BLE.Enum
{
    public enum GattStatus
    {
        UnrecognizedCommand = 128,
        InvalidStartingLogCount = 129
    }
}
