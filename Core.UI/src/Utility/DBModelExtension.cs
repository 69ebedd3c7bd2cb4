/*
 * Converts database models into UI-side objects. A Sensor becomes a smart-sensor device whose
 * class is picked from its stored integer type code. Concrete mixes are copied field by field
 * between the stored form and a localized form, with localization applied after copying and undone
 * before copying back.
 */
using Core.BLE.Models;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.Utility;
using Core.Utility.Services;

namespace Core.UI.Utility
{
    public static class DBModelExtension
    {
        /// <summary>
        /// Fills only the MAC address, name and a "project &lt; section" path. For example, project
        /// Tower and section Slab 3 give "Tower &lt; Slab 3". A sensor with no section gives " &lt;
        /// ", because string.Format prints nulls as empty text.
        /// </summary>
        public static SmartSensorDevice ToSmartSensor(this Sensor sensor)
        {
            var section = sensor.Section;
            var project = section?.Project;
            SmartSensorDevice smartDevice = null;

            switch (sensor.GetDeviceType())
            {
                case DeviceType.EvraVel:
                    smartDevice = new EvraVelDevice();
                    break;
                case DeviceType.SmartRock:
                    smartDevice = new SmartRockDevice();
                    break;
                case DeviceType.LanviNo:
                // Any stored code outside the listed values also lands here, because GetDeviceType
                // casts the integer without checking it.
                default:
                    smartDevice = new LanviNoDevice();
                    break;
            }

            smartDevice.MacAddress = sensor.MacAddress;
            smartDevice.SensorName = sensor.Name;
            smartDevice.SensorPath = string.Format("{0} < {1}", project?.Name, section?.Name);
            return smartDevice;
        }

        public static void SetDeviceType(this Sensor sensor, DeviceType type)
        {
            sensor.DeviceType = (int)type;
        }

        public static DeviceType GetDeviceType(this Sensor sensor)
        {
            return (DeviceType)sensor.DeviceType;
        }

        public static LocalConcreteMix ToLocalConcreteMix(this ConcreteMix mix)
        {
            var localMix = new LocalConcreteMix();
            // Localize runs only after the copy, so it works on the copied values rather than on
            // the database object.
            VersusTool<ConcreteMix, LocalConcreteMix>.CopyPrimitiveFields(mix, localMix);
            localMix.Localize();
            return localMix;
        }

        public static ConcreteMix ToConcreteMix(this LocalConcreteMix localMix)
        {
            // Delocalize runs on the caller's own instance before the copy, so whatever it changes
            // stays on that object after this returns.
            localMix.Delocalize();
            var mix = new ConcreteMix();
            VersusTool<LocalConcreteMix, ConcreteMix>.CopyPrimitiveFields(localMix, mix);
            return mix;
        }
    }
}
