/*
 * Write modes for a characteristic, either with or without an acknowledgement.
 */
namespace Core.BLE.Enum
{
    public enum CharacteristicWriteType
    {
        Default,
        WithResponse,
        WithoutResponse,
        Unknown = Default
    }
}
