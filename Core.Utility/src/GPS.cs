/*
 * Returns the current position, waiting up to ten seconds, once the location-permission check
 * passes and geolocation is enabled; otherwise returns null.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Core.Utility
{
    public static class GPS
    {
        public async static Task<Position> GetCurrentLocation()
        {
            if (await DevicePermissionManager.CheckLocationPermissions())
            {
                var locator = CrossGeolocator.Current;
                if (locator.IsGeolocationEnabled)
                {
                    return await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                }
            }
            return null;
        }
    }
}
