/*
 * Starts a Bluetooth LE scan for the app's sensors. On Android outside mockup mode, it first
 * checks location permission and location services, and remembers a refusal for the session so the
 * user is asked or warned only once. The scan runs as a background task and filters by service IDs
 * or by name, according to the scanning setting. A missing Bluetooth adapter raises a message once
 * per session that offers to enable it.
 */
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
            // Location checks apply only on Android, where BLE scans need location access; mockup
            // mode skips them.
            if (Device.RuntimePlatform == Device.Android && !GlobleValues.IsMockup)
            {
                if (GlobleValues.LocationForbiddenInThisSession)
                {
                    return false;
                }

                // The permission result is cached. Once it is denied, later calls return false at
                // the check above without asking again.
                GlobleValues.LocationForbiddenInThisSession = !(await DevicePermissionManager.CheckLocationPermissions());
                if (GlobleValues.LocationForbiddenInThisSession)
                {
                    return false;
                }

                var geolocator =  CrossGeolocator.Current;
                if (!GlobleValues.LocationForbiddenInThisSession && !geolocator.IsGeolocationEnabled)
                {
                    // The first time location services are off, the settings prompt is sent and
                    // the flag is set. Later calls in the same session fail silently.
                    if (GlobleValues.LocationDisableInThisSession)
                    {
                        return false;
                    }
                    GlobleValues.LocationDisableInThisSession = true;
                    MessagingCenter.Send<object, Message>("BLEScanningTaskManager", "message", new Message
                    {
                        Title = Core.Utility.Services.StringService.GetLocalizedString("location_not_available_title"),
                        Text = Core.Utility.Services.StringService.GetLocalizedString("location_not_available"),
                        Code = MessageCode.LocationNoAvailable,
                        Type = MessageType.CONFIRM_OPEN_SETTINGS,
                        OkText = Core.Utility.Services.StringService.GetLocalizedString("all_settings"),
                        ConfirmAction = () =>
                        {
                            // Runs only when the user confirms, and opens the system location
                            // settings.
                            Core.Utility.ServiceLocator.GetService<Core.Utility.Services.ISettingsService>().OpenLocationSettings();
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
                                // With GUID_ONLY and an app type other than these two, no scan is
                                // started, but the task still returns true.
                                if (AppSettingValues.GetScanningType() == ScanningType.GUID_ONLY)
                                {
                                    if (GlobleValues.App == AppType.Lannelor)
                                    {
                                        await gtBLEManagerInstance?.ScanAsync(scanFilterMode: ScanFilterMode.SERVICE_ID_ONLY, nameFilter: null, serviceIds: SmartRockDevice.ServiceIdentifiers, scanPeriod: scanPeriod);
                                    }
                                    else if (GlobleValues.App == AppType.Altabex)
                                    {
                                        await gtBLEManagerInstance?.ScanAsync(scanFilterMode: ScanFilterMode.SERVICE_ID_ONLY, nameFilter: null, serviceIds: EvraVelDevice.ServiceIdentifiers, scanPeriod: scanPeriod);
                                    }
                                }
                                else
                                {
                                    // Name filtering uses the app-specific filter from
                                    // PropertyGenerator instead of service IDs.
                                    await gtBLEManagerInstance?.ScanAsync(scanFilterMode: ScanFilterMode.NAME_ONLY, nameFilter: PropertyGenerator.GetAppBLENameFilter(), serviceIds: null, scanPeriod: scanPeriod);
                                }
                                return true;
                            }
                            catch (Exception ex)
                            {
                                // Bluetooth being unavailable is reported once per session, and
                                // other failures are only logged. Both paths end by returning
                                // false.
                                if (ex is BluetoothNotAvailableException)
                                {
                                    if (GlobleValues.BLEDisableInThisSession)
                                    {
                                        return false;
                                    }
                                    GlobleValues.BLEDisableInThisSession = true;
                                    MessagingCenter.Send<object, Message>("BLEScanningTaskManager", "message", new Message
                                    {
                                        Title = Core.Utility.Services.StringService.GetLocalizedString("ble_not_available_title"),
                                        Text = Core.Utility.Services.StringService.GetLocalizedString("ble_not_available"),
                                        Code = MessageCode.BLENoAvailable,
                                        Type = Device.RuntimePlatform == Device.Android ? MessageType.CONFIRM_OPEN_SETTINGS : MessageType.DEFAULT,
                                        OkText = Device.RuntimePlatform == Device.Android ? Core.Utility.Services.StringService.GetLocalizedString("all_enable") : Core.Utility.Services.StringService.GetLocalizedString("all_ok_uppercase"),
                                        ConfirmAction = () =>
                                        {
                                            // On Android the prompt offers to enable Bluetooth.
                                            // Elsewhere it is a plain OK message, and this action
                                            // does nothing.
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
