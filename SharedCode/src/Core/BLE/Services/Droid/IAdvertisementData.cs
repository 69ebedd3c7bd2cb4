/*
 * Exposes the manufacturer-specific bytes of a Bluetooth LE advertisement.
 */
namespace Core.BLE.Services.Droid
{
    public interface IAdvertisementData
    {
        byte[] ManufacturerData { get; }
    }
}
