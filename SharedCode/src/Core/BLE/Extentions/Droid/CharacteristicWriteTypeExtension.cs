/*
 * Translates the shared write-type choice into Android's GattWriteType: with-response becomes
 * Default and without-response becomes NoResponse.
 */
using Android.Bluetooth;
using Core.BLE.Enum;
using System;

namespace Core.BLE.Extentions.Droid
{
    static class CharacteristicWriteTypeExtension
    {
        public static GattWriteType ToNative(this CharacteristicWriteType writeType)
        {
            switch (writeType)
            {
                case CharacteristicWriteType.WithResponse:
                    return GattWriteType.Default;
                case CharacteristicWriteType.WithoutResponse:
                    return GattWriteType.NoResponse;
                default:
                    // Any other enum value, such as an unnamed integer cast to the enum, throws
                    // instead of picking a write mode.
                    throw new ArgumentOutOfRangeException(nameof(writeType));
            }
        }
    }
}
