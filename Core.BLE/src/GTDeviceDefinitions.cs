/*
 * Constant identifiers for the sensor's Bluetooth services and characteristics, plus its one-byte
 * command codes, shared by code that reads, writes or subscribes to the device. Standard entries
 * are built from 16-bit values through UuidFromPartial; vendor-specific ones are full 128-bit
 * GUIDs.
 */
using Core.Utility.Extentions;
using System;

namespace Core.BLE
{
    /// <summary>
    /// Characteristic ids, used together with the matching service id from GTDeviceServices in the
    /// read, write and subscribe methods.
    /// </summary>
    public static class GTDeviceCharacteristics
    {
        // service 0x180A Device Information 
        public static Guid ModelNumber = GuidExtension.UuidFromPartial(0x2A24);
        public static Guid FirmwareVersion = GuidExtension.UuidFromPartial(0x2A26);
        public static Guid HardwareVersion = GuidExtension.UuidFromPartial(0x2A27);
        public static Guid ManufacturerName = GuidExtension.UuidFromPartial(0x2A29);

        // service Generic Access 0x1800
        public static Guid DeviceName = GuidExtension.UuidFromPartial(0x2A00);

        /// <summary>
        /// Vendor-specific characteristics, identified by full GUIDs rather than 16-bit values.
        /// </summary>
        public static Guid TemperatureSensor1 = new Guid("9565d10b-ed0c-447e-add7-e4fbc250860c");
        public static Guid RelativeHumidity = new Guid("48a3ea9d-d0f6-4c05-ab5d-943fbe9f10b6");
        public static Guid DeviceStatus = new Guid("0a559d95-fc23-4158-89f9-45f305442aa8");
        public static Guid InternalLoggerCounter = new Guid("1a622937-385e-49d9-8fa2-11cc0495a6bd");
        public static Guid GattClientCommand = new Guid("00a3437c-c802-4ace-b7d5-0ad0d1e1d56d");
        public static Guid DataBuffer = new Guid("073e771d-f8bf-4eed-8da0-54cc77c85f0f");
        public static Guid OTAControl = new Guid("f7bf3564-fb6d-4e53-88a4-5e37e0326063");
    }

    /// <summary>
    /// Service ids; a characteristic is found only when it is looked up under the service that
    /// contains it.
    /// </summary>
    public static class GTDeviceServices
    {
        public static Guid DeviceInformationService = GuidExtension.UuidFromPartial(0x180A);

        public static Guid GenericAccessService = GuidExtension.UuidFromPartial(0x1800);

        public static Guid DeviceDataService = new Guid("7d4e97c0-943f-11e3-9166-0002a5d5c51b");

        public static Guid DeviceStatusService = new Guid("03b1e89c-0792-4d29-a60e-25a6a4eef23b");

        public static Guid CommunicationService = new Guid("b0453913-6c30-4821-9940-584ac44c84e1");
    }

    /// <summary>
    /// Single-byte command codes running consecutively from 0xd0 to 0xdf. Each is its own array, so
    /// it can be passed directly as the byte[] data of WriteCharacteristicAsync.
    /// </summary>
    public static class GTDeviceCommands
    {
        public static byte[] StartLogging = new byte[] { 0xd0 };
        public static byte[] StopLogging = new byte[] { 0xd1 };
        public static byte[] SetTime = new byte[] { 0xd2 };
        public static byte[] Measure = new byte[] { 0xd3 };
        public static byte[] UART1Send = new byte[] { 0xd4 };
        public static byte[] UART1Receive = new byte[] { 0xd5 };
        public static byte[] Suicide = new byte[] { 0xd6 };
        public static byte[] ReadLog = new byte[] { 0xd7 };
        public static byte[] ChangeCh = new byte[] { 0xd8 };
        public static byte[] ResetSt = new byte[] { 0xd9 };
        public static byte[] ShutDown = new byte[] { 0xda };
        public static byte[] SetInterval = new byte[] { 0xdb };
        public static byte[] TimerTick = new byte[] { 0xdc };
        public static byte[] UnlockV40 = new byte[] { 0xdd };
        public static byte[] EraseFlash = new byte[] { 0xde };
        public static byte[] ReadInterval = new byte[] { 0xdf };
    }
}
