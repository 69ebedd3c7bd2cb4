/*
 * Checks runtime permissions through the Permissions plugin and requests them where needed,
 * returning whether the app may proceed. Each public check returns true at once in mockup mode.
 * Otherwise it delegates to CheckPermissions, which asks the user and, on refusal, posts a
 * confirmation message over MessagingCenter offering to open the app settings.
 * IsLocationPermissionGranted only reads the status and never prompts.
 */
using Core.Utility.Messages;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.Utility
{
    public static class DevicePermissionManager
    {
        public static async Task<bool> CheckCameraPermissions()
        {
            if (GlobleValues.IsMockup) return true;
            return await CheckPermissions(Permission.Camera);
        }

        public static async Task<bool> CheckPhotosPermissions()
        {
            if (GlobleValues.IsMockup) return true;
            return await CheckPermissions(Permission.Photos);
        }

        public static async Task<bool> CheckLocationPermissions()
        {
            if (GlobleValues.IsMockup) return true;
            // Android asks for Location, while other platforms ask for LocationWhenInUse.
            if (Device.RuntimePlatform == Device.Android)
            {
                return await CheckPermissions(Permission.Location);
            }
            return await CheckPermissions(Permission.LocationWhenInUse);
        }

        public static async Task<bool> IsLocationPermissionGranted()
        {
            if (GlobleValues.IsMockup) return true;
            return await IsPermissionGranted(Permission.LocationWhenInUse);
        }

        public static async Task<bool> CheckStoragePermissions()
        {
            if (GlobleValues.IsMockup) return true;
            return await CheckPermissions(Permission.Storage);
        }

        /// <summary>
        /// Returns true when the permission is already granted, when the request grants it, or when
        /// the result dictionary has no entry for it. It returns false only on an explicit refusal.
        /// </summary>
        private static async Task<bool> CheckPermissions(Permission permission)
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(permission) != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                //Best practice to always check that the key exists
                if (results.ContainsKey(permission) && results[permission] != PermissionStatus.Granted)
                {
                    // Permissions not listed below keep code 36, and all three location kinds
                    // share code 38.
                    var code = 36;
                    switch (permission)
                    {
                        case Permission.Camera: code = 40; break;
                        case Permission.Photos: code = 39; break;
                        case Permission.Storage: code = 37; break;
                        case Permission.Location: 
                        case Permission.LocationAlways:
                        case Permission.LocationWhenInUse: code = 38; break;
                    }
                    // Location refusals on iOS return false without posting any message.
                    if(code == 38 && Device.RuntimePlatform == Device.iOS){
                        //don't open the existing message because IOS will show the system permission message itself
                        return false;
                    }
                    // The message is fire-and-forget: false is returned right away, and the
                    // settings screen opens only if the user confirms.
                    MessagingCenter.Send<object, Message>("DevicePermissionManager", "message", new Message()
                    {
                        Title = $"{permission} Permission",
                        Text = $"{permission} permission is required.",
                        Code = code,
                        Type = MessageType.Confirmation,
                        OkText = Core.Utility.Services.StringService.GetLocalizedString("all_settings"),
                        ConfirmAction = () =>
                        {
                            CrossPermissions.Current.OpenAppSettings();
                        },
                    });
                    return false;
                }
            }
            return true;
        }

        private static async Task<bool> IsPermissionGranted(Permission permission)
        {
            return await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted;
        }
    }
}
