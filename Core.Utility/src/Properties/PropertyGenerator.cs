/*
 * Builds server, sharing and image-storage addresses and app identifiers from the stored
 * environment and the app type. GetServerURL is the root of the server-based addresses, and its
 * trailing slash is what lets the share links append api/ directly. App name and BLE filter come
 * from GlobleValues.App. The share links also add the device UUID obtained through ServiceLocator.
 */
using System;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.Utility.Properties
{
    public static class PropertyGenerator
    {
        /// <summary>
        /// App names used as a path segment in share URLs.
        /// </summary>
        const string SmartRock = "smartrock";
        const string LanviNo = "lanvino";
        const string EvraVel = "evravel";

        /// <summary>
        /// Filters for BLE device names. The LanviNo filter differs from its app name by
        /// containing a space.
        /// </summary>
        const string SmartRockFilter = "smartrock";
        const string LanviNoFilter = "lanvino";
        const string EvraVelFilter = "evravel";


        public static string GetServerURL()
        {
            switch (AppProperties.Instance().Environment)
            {
                case "Production":
                    return "https://cloud.vendor.example/";
                case "Testing":
                    return "https://test-cloud.vendor.example/";
                case "Development":
                    return "https://dev-cloud.vendor.example/";
                case "Local":                    
                    var url = string.Format("http://{0}:8000/", AppProperties.Instance().LocalApiBaseUrl);
                    return url;                
            }

            //default production
            return "https://cloud.vendor.example/";
        }

        /// <summary>
        /// Returns the full server URL, not a port number.
        /// </summary>
        public static string GetServerPort()
        {
            return GetServerURL();
        }

        /// <summary>
        /// Unrecognised app types fall back to smartrock.
        /// </summary>
        public static string GetAppName()
        {
            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                    return SmartRock;
                case AppType.LanviNo:
                    return LanviNo;
                case AppType.EvraVel:
                    return EvraVel;
            }

            return SmartRock;
        }

        public static string GetAppBLENameFilter()
        {
            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                    return SmartRockFilter;
                case AppType.LanviNo:
                    return LanviNoFilter;
                case AppType.EvraVel:
                    return EvraVelFilter;
            }
            return SmartRockFilter;
        }

        /// <summary>
        /// Builds the server root, then api/, the app name, /v2/share/, the project UUID, a slash
        /// and a device_uuid query. The UUIDs are inserted without escaping.
        /// </summary>
        public static string GetShareURL(string projectUUID)
        {
            return string.Format("{0}api/{1}/v2/share/{2}/?device_uuid={3}", GetServerURL(), PropertyGenerator.GetAppName(), projectUUID, ServiceLocator.GetService<IDeviceInformation>().DeviceUUID);
        }

        public static string GetShareMixURL(string mixUUID)
        {
            return string.Format("{0}api/{1}/v2/share_mix/{2}/?device_uuid={3}", GetServerURL(), PropertyGenerator.GetAppName(), mixUUID, ServiceLocator.GetService<IDeviceInformation>().DeviceUUID);
        }

        /// <summary>
        /// iOS gets an empty name, Android a fixed folder name, and any other platform null, so
        /// callers there must handle null.
        /// </summary>
        public static string GetSmartRockRootDirectoryName()
        {
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    return string.Empty;
                case "Android":
                    return "smartrock2App";
            }

            return null;
        }

        //Azure Media
        public static string GetImagesContainerReferenceName()
        {
            return "test-images";
        }

        public static string GetBackupFileContainerReferenceName()
        {
            
            return "backup-xamarin";
        }

        /// <summary>
        /// Joins the storage base, the images container name and the key; the key is not escaped.
        /// </summary>
        public static string GetAzureImageURI(string imageKey)
        {
            var storage = AppProperties.Instance().Environment == "Local" ? "http://127.0.0.1:10000/devstoreaccount1/" : "https://media-storage.example/";
            return string.Format("{0}{1}/{2}", storage,
                                 PropertyGenerator.GetImagesContainerReferenceName(),
                                 imageKey);
        }

        /// <summary>
        /// The storage account's connection string; Local is Azurite on this machine (127.0.0.1:10000).
        /// </summary>
        public static string GetAzureAcountURI()
        {
            switch (AppProperties.Instance().Environment)
            {
                case "Local":
                    return "UseDevelopmentStorage=true";
            }
            return "DefaultEndpointsProtocol=https;AccountName=<account-name>;AccountKey=<account-key>";
        }
    }
}
