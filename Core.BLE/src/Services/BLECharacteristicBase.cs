/*
 * Base for a characteristic that derives its read, notify and write abilities from the platform
 * property flags and checks the write type against those flags. A chosen write type is stored only
 * when the flags allow it; otherwise one is picked from the flags.
 */
using System;
using Core.BLE.Enum;

namespace Core.BLE.Services
{
    public abstract class BLECharacteristicBase : IBLECharacteristic
{
        /// <summary>
        /// Holds the write type set through WriteType; when it is Unknown, getWriteType works one
        /// out from Properties.
        /// </summary>
        private CharacteristicWriteType writeType;

        public abstract Guid Id { get; }


        public bool CanRead
        {
            get
            {
                return Properties.HasFlag(DeviceCharacteristicPropertyType.Read);
            }
        }


        public bool CanUpdate
        {
            get
            {
                return Properties.HasFlag(DeviceCharacteristicPropertyType.Notify) || Properties.HasFlag(DeviceCharacteristicPropertyType.Indicate);
            }
        }

        public bool CanWrite
        {
            get
            {
                return Properties.HasFlag(DeviceCharacteristicPropertyType.Write) || Properties.HasFlag(DeviceCharacteristicPropertyType.WriteWithoutResponse);
            }
        }

        public CharacteristicWriteType WriteType
        {
            get
            {
                return getWriteType();
            }
            set
            {
                // Example: with only WriteWithoutResponse in Properties, setting WithResponse
                // throws. Unknown is always accepted and brings back the derived type.
                if (value == CharacteristicWriteType.WithResponse && !Properties.HasFlag(DeviceCharacteristicPropertyType.Write) ||
                    value == CharacteristicWriteType.WithoutResponse && !Properties.HasFlag(DeviceCharacteristicPropertyType.WriteWithoutResponse))
                {
                    throw new InvalidOperationException(string.Format("Write type {0} is not supported", value));
                }
                writeType = value;
            }
        }

        public abstract object ToNative();

        public CharacteristicWriteType getWriteType()
        {
            // With no stored type, the Write flag gives WithResponse. Any other flags, even with
            // no write flag at all, give WithoutResponse.
            if (writeType != CharacteristicWriteType.Unknown)
            {
                return writeType;
            }
            if (!Properties.HasFlag(DeviceCharacteristicPropertyType.Write))
            {
                return CharacteristicWriteType.WithoutResponse;
            }
            return CharacteristicWriteType.WithResponse;
        }

        public abstract DeviceCharacteristicPropertyType Properties { get; }

        public abstract byte[] Value { get; }

    }
}
