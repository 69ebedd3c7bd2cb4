/*
 * Turns a sensor record into a list row whose left icon follows the sensor's live signal strength.
 * Setting DBEntity builds Device from the sensor and hides rows of archived projects. The RSSI
 * value is kept on Device. The Rssi setter and NotifyRSSIUpdated both raise a LeftImage change, so
 * the binding re-reads the icon the getter computes. The icon also depends on whether the sensor
 * is read and whether the account has connect permission.
 */
using Core.Authentication.Model;
using Core.BLE.Models;
using Core.DAL.DBModel;
using Core.UI.Utility;
using Core.Utility;
using Xamarin.Forms;

namespace Core.UI.Models
{
    public class SensorCell : ImpEntityCellBase<Sensor>
    {
        public SensorCell() : base()
        {
            AspectRatio = Aspect.AspectFill;
        }

        public LannelorDevice Device { get; set; }

        /// <summary>
        /// Device is rebuilt from the new sensor before the base setter runs, so Device matches the
        /// entity once the setter returns. SetValues reads Device without a null check.
        /// </summary>
        public override Sensor DBEntity { get => base.DBEntity; set
            {
                Device = DBModelExtension.ToSmartSensor(value);
                base.DBEntity = value;
                // DBEntity.Section is read here, so a sensor needs a section. Rows of archived
                // projects are hidden.
                if (DBEntity.Section.Project != null)
                {
                    IsVisible = !DBEntity.Section.Project.IsArchived;
                }
                
            }
        }

        /// <summary>
        /// Call this after Device.RSSI has changed outside the Rssi setter, so that bound views
        /// recompute the signal icon.
        /// </summary>
        public void NotifyRSSIUpdated()
        {
            OnPropertyChanged("LeftImage");
        }

        public override void SetValues()
        {
            base.SetValues();
            Subtitle = DBEntity.LastUpdateString;

            RightImage = ResourceManager.GetIconOf3dotMenu();

            if (!Device.HasSignal)
            {
                LeftImage = ResourceManager.GetIconOfNOSensorSignal();
            }

        }

        /// <summary>
        /// Reading gives null when there is no Device. Writing needs a Device, stores the value on
        /// it and raises a LeftImage change.
        /// </summary>
        public int? Rssi {
            get {
                return Device?.RSSI;
            }
            set
            {
                Device.RSSI = value;
                if (Device.RSSI == value)
                {
                    OnPropertyChanged("LeftImage");
                }
                    
            }
        }

        /// <summary>
        /// The icon is chosen by RSSI band: above -60 is strong, -60 down to just above -80 is
        /// moderate, and -80 down to just above -200 is weak. For example, -70 gives the moderate
        /// icon. Unread sensors get the notify variant of each icon.
        /// </summary>
        public override ImageSource LeftImage
        {
            get
            {
                if (Device != null && Account.Current.AppConnectGranted)
                {
                    if (Device.RSSI != null)
                    {
                        if (DBEntity.IsRead == false)
                        {
                            if (Device.RSSI>-60)
                            {
                                return ResourceManager.GetIconOfStrongSensorSignalNotify();
                            }
                            if (Device.RSSI <= -60 && Device.RSSI > -80)
                            {
                                return ResourceManager.GetIconOfModerateSensorSignalNotify();
                            }
                            if (Device.RSSI <= -80 && Device.RSSI > -200)
                            {
                                return ResourceManager.GetIconOfWeakSensorSignalNotify();
                            }
                        }
                        else
                        {
                            if (Device.RSSI > -60)
                            {
                                return ResourceManager.GetIconOfStrongSensorSignal();
                            }
                            if (Device.RSSI <= -60 && Device.RSSI > -80)
                            {
                                return ResourceManager.GetIconOfModerateSensorSignal();
                            }
                            if (Device.RSSI <= -80 && Device.RSSI > -200)
                            {
                                return ResourceManager.GetIconOfWeakSensorSignal();
                            }
                        }
                        
                    }
                }
                // This is reached when there is no Device, connect permission is not granted, RSSI
                // is null, or RSSI is -200 or lower. For example, -210 shows the no-signal icon.
                if (DBEntity.IsRead == false)
                {
                    return ResourceManager.GetIconOfNOSensorSignalNotify();
                }
                else
                {
                    return ResourceManager.GetIconOfNOSensorSignal();
                }
            }

            set
            {
                // The value is stored only in the base property. The getter above never reads it,
                // so the icon shown always comes from RSSI and read state, including the icon
                // assigned in SetValues.
                base.LeftImage = value;
            }
        }
    }
}
