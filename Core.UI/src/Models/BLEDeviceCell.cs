/*
 * Wraps a SmartSensorDevice as a list cell. The title, subtitle and signal-strength icon are read
 * live from the device, not from the base class. The name, MAC and RSSI setters write back to the
 * device. Code that changes the device's RSSI directly calls NotifyRSSIUpdated so the icon is
 * evaluated again.
 */
using Xamarin.Forms;
using Core.BLE.Models;
using Core.Utility;
using Core.Authentication.Model;
using Core.Utility.Custom;

namespace Core.UI.Models
{
    public class BLEDeviceCell : ImpGridCellWithRightImageAndTwoTitlesItemBase
    {

        public SmartSensorDevice Device { get; set; }

        /// <summary>
        /// Raises a change for RightImage only. Use it when the RSSI was changed on the device
        /// without going through the Rssi property.
        /// </summary>
        public void NotifyRSSIUpdated()
        {
            OnPropertyChanged("RightImage");
        }

        /// <summary>
        /// The getter always reads the device, so a value passed to the setter is not shown while a
        /// device is attached, and no device gives a null title.
        /// </summary>
        public override string Title { get => Device?.SensorName; set => base.Title = value; }
        public override string Subtitle
        {
            // Falls back to the MAC address when the device has no sensor path.
            get
                   => Device?.SensorPath ?? Device?.MacAddress;
            set => base.Subtitle = value;
        }
        public string DeviceName
        {
            get => Device?.SensorName ?? null;
            set
            {
                if (value == Device.SensorName)
                    return;

                Device.SensorName = value;
            }
        }
        public string MacAddress
        {
            get => Device?.MacAddress ?? null;
            set
            {
                if (value == Device.MacAddress)
                    return;

                Device.MacAddress = value;
            }
        }

        /// <summary>
        /// The getter yields null when no device is attached. A change raises both RightImage and
        /// Subtitle so the bound row redraws its icon and second line.
        /// </summary>
        public int? Rssi {
            get => Device?.RSSI;
            set
            {
                Device.RSSI = value;
                if (Device.RSSI == value)
                {
                    OnPropertyChanged("RightImage");
                    OnPropertyChanged("Subtitle");
                }
            }
        }

        public override FontAttributes Attributes { get => FontAttributes.Bold; set => base.Attributes = value; }
        public override bool IsSubTitleAvailable { get => true; set => base.IsSubTitleAvailable = value; }

        public override ImageSource RightImage
        {
            get
            {
                if (Device != null)
                {
                    // Unless app-connect access is granted, the no-signal icon is shown whatever
                    // the RSSI is.
                    if (Account.Current.AppConnectGranted == true)
                    {
                        // Signal bands: -55 is strong, -70 moderate, -85 weak and -210 none. A
                        // null RSSI fails every lifted comparison and also gets the no-signal
                        // icon.
                        if (Device.RSSI > -60)
                            return ResourceManager.GetIconOfStrongSensorSignal();
                        else if (Device.RSSI <= -60 && Device.RSSI > -80)
                            return ResourceManager.GetIconOfModerateSensorSignal();
                        else if (Device.RSSI <= -80 && Device.RSSI > -200)
                            return ResourceManager.GetIconOfWeakSensorSignal();
                        else
                            return ResourceManager.GetIconOfNOSensorSignal();
                    }
                } return ResourceManager.GetIconOfNOSensorSignal();
            }
            set { base.RightImage = value; }
        }
    }
}
