/*
 * Types of the AD structures in a Bluetooth LE advertisement, by their GAP numbers.
 */
namespace Core.BLE.Services.Droid
{
    public enum AdvertisementRecordType
    {
        ShortLocalName = 0x08,
        CompleteLocalName = 0x09,
        TxPowerLevel = 0x0A,
        ServiceData16Bit = 0x16,
        ServiceData32Bit = 0x20,
        ServiceData128Bit = 0x21,
        ManufacturerSpecificData = 0xFF
    }
}
