/*
 * Extracts manufacturer-specific data from a raw BLE advertisement scan record. AdvertisementData
 * keeps the bytes and defers parsing to InternalScanRecord.Parse until ManufacturerData is first
 * read, and the Lazy then caches that single result. Parse walks the record as a chain of
 * length-prefixed fields, each made of a type byte and a payload, and keeps only the manufacturer
 * field's payload. AdRecord pairs a record type with its data.
 */
using System;

namespace Core.BLE.Services.Droid
{
    /// <summary>
    /// Advertisement data native implementation, Android
    /// </summary>
    public class AdvertisementData : IAdvertisementData
    {

        /// <summary>
        /// Lazy created from a factory alone uses thread-safe initialization, so concurrent readers
        /// share a single parse.
        /// </summary>
        readonly Lazy<InternalScanRecord> lazyParse;

        public AdvertisementData(byte[] scanRecord)
        {
            lazyParse = new Lazy<InternalScanRecord>(() => InternalScanRecord.Parse(scanRecord));
        }

        public byte[] ManufacturerData => lazyParse.Value.ManufacturerData;
    }

    /// <summary>
    /// ScanRecord wrapper, Android
    /// </summary>
    public class InternalScanRecord
    {
        /// <summary>
        /// Stays null when the record contains no manufacturer-specific field.
        /// </summary>
        public byte[] ManufacturerData { get; private set; }

        public static InternalScanRecord Parse(byte[] scanRecord)
        {
            InternalScanRecord result = new InternalScanRecord();

            int currentPos = 0;
            while (currentPos < scanRecord.Length)
            {
                // Each field begins with a length byte that counts the type byte plus the payload;
                // a zero length marks the end of the meaningful data.
                byte length = scanRecord[currentPos++];
                if (length == 0)
                {
                    break;
                }

                // Stops when the declared length runs past the buffer, for example length 10 with
                // only 4 bytes left, so a truncated record keeps only the fields parsed before it.
                if (length > scanRecord.Length - currentPos)
                {
                    break;
                }

                int fieldType = scanRecord[currentPos];
                if (fieldType == 0)
                {
                    break;
                }

                //Consume additional scan record data
                byte[] data = new byte[length - 1];
                // The payload leaves out the type byte: for a field whose length byte is 5, the
                // type sits at currentPos and the 4 bytes after it are copied.
                Array.Copy(scanRecord, currentPos + 1, data, 0, length - 1);

                AdvertisementRecordType type = (AdvertisementRecordType)fieldType;

                switch (type)
                {
                    case AdvertisementRecordType.ShortLocalName:
                    case AdvertisementRecordType.CompleteLocalName:
                    case AdvertisementRecordType.TxPowerLevel:
                    case AdvertisementRecordType.ServiceData16Bit:
                    case AdvertisementRecordType.ServiceData32Bit:
                    case AdvertisementRecordType.ServiceData128Bit:
                        {
                            
                        }
                        break;
                    // If several manufacturer fields appear, the last one wins, because each one
                    // overwrites the property.
                    case AdvertisementRecordType.ManufacturerSpecificData:
                            result.ManufacturerData = data;
                        break;
                }

                // currentPos points at the type byte here, so adding length lands on the next
                // field's length byte.
                currentPos += length;
            }

            return result;
        }
    }

    public class AdRecord
    {

        public AdRecord(AdvertisementRecordType type, byte[] data)
        {
            this.Data = data;
            this.Type = type;
        }

        public byte[] Data { get; }

        public AdvertisementRecordType Type { get; }
    }



}
