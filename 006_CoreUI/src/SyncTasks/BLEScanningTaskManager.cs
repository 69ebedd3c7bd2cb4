using Core.BLE;
using Core.BLE.Enum;
using Core.BLE.Models;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Messages;
using Core.Utility.Properties;
using Plugin.Geolocator;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.UI.SyncTasks
{
    public static class BLEScanningTaskManager
    {
        /// <summary>
        /// Start a filtered scan by service id or by device name
        /// </summary>
        /// <returns>IS_SUCCESS: Boolean</returns>
        public static async Task<bool> StartScanningAsync(int scanPeriod = 2000000)
        {
            if (Device.RuntimePlatform == Device.Android && !GlobleValues.IsMockup)
            {
                if (GlobleValues.LocationForbiddenInThisSession)
                {
                    return false;
                }

                GlobleValues.LocationForbiddenInThisSession = !(await DevicePermissionManager.CheckLocationPermissions());

                var geolocator =  CrossGeolocator.Current;
                if (!GlobleValues.LocationForbiddenInThisSession && !geolocator.IsGeolocationEnabled)
                {
                    if (GlobleValues.LocationDisableInThisSession)
                    {
                        return false;
                    }
                    GlobleValues.LocationDisableInThisSession = true;
                    MessagingCenter.Send<object, Message>("BLEScanningTaskManager", "message", new Message
                    {
                        Title = Utility.Services.StringService.GetLocalizedString("location_not_available_title"),
                        Text = Utility.Services.StringService.GetLocalizedString("location_not_available"),
                        Code = 34,
                        Type = MessageType.CONFIRM_OPEN_SETTINGS,
                        OkText = Utility.Services.StringService.GetLocalizedString("all_settings"),
                        ConfirmAction = () =>
                        {
                            Utility.ServiceLocator.GetService<Utility.Services.ISettingsService>().OpenLocationSettings();
                        },
                    });
                    return false;
                }
            }

            return (bool)await TaskManager.StartBackgroundTask(async token =>
                        {
                            GTBLEManager gtBLEManagerInstance = GTBLEManager.Instance();
                            try
                            {
                                if (AppSettingValues.GetScanningType() == ScanningType.GUID_ONLY)
                                {
                                    if (GlobleValues.App == AppType.Lannelor)
                                    {
                                        await gtBLEManagerInstance?.ScanAsync(mode: ScanFilterMode.SERVICE_ID_ONLY, filter: null, serviceId: SmartRockDevice.ServiceIdentifiers, scanPeriodMS: scanPeriod);
                                    }
                                    else if (GlobleValues.App == AppType.Altabex)
                                    {
                                        await gtBLEManagerInstance?.ScanAsync(mode: ScanFilterMode.SERVICE_ID_ONLY, filter: null, serviceId: EvraVelDevice.ServiceIdentifiers, scanPeriodMS: scanPeriod);
                                    }
                                }
                                else
                                {
                                    await gtBLEManagerInstance?.ScanAsync(mode: ScanFilterMode.NAME_ONLY, filter: PropertyGenerator.GetAppBLENameFilter(), serviceId: null, scanPeriodMS: scanPeriod);
                                }
                                return true;
                            }
                            catch (Exception ex)
                            {
                                if (ex is BluetoothNotAvailableException)
                                {
                                    if (GlobleValues.BLEDisableInThisSession)
                                    {
                                        return false;
                                    }
                                    GlobleValues.BLEDisableInThisSession = true;
                                    MessagingCenter.Send<object, Message>("BLEScanningTaskManager", "message", new Message
                                    {
                                        Title = Utility.Services.StringService.GetLocalizedString("ble_not_available_title"),
                                        Text = Utility.Services.StringService.GetLocalizedString("ble_not_available"),
                                        Code = 35,
                                        Type = Device.RuntimePlatform == Device.Android ? MessageType.CONFIRM_OPEN_SETTINGS : MessageType.DEFAULT,
                                        OkText = Device.RuntimePlatform == Device.Android ? Utility.Services.StringService.GetLocalizedString("all_enable") : Utility.Services.StringService.GetLocalizedString("all_ok_uppercase"),
                                        ConfirmAction = () =>
                                        {
                                            if (Device.RuntimePlatform == Device.Android)
                                            {
                                               gtBLEManagerInstance.BLEService.EnableBluetooth();
                                            }
                                        },
                                    });
                                }
                                else
                                {
                                    Logger.Debug(ex);
                                }
                            }
                            return false;
                        });
        }

    }
}
