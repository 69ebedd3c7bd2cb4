/*
 * Characteristic properties as bit flags, so several combine with a bitwise or.
 */
using System;
namespace Core.BLE.Enum
{
    /// <summary>
    /// Each member is a distinct bit. Example: Read | Notify is 0x12.
    /// </summary>
    [Flags]
    public enum DeviceCharacteristicPropertyType : int
    {
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80
    }
}
