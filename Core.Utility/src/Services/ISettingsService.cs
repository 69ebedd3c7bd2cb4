/*
 * Service with one call that opens the device's location settings.
 */
namespace Core.Utility.Services
{
    public interface ISettingsService
    {
        void OpenLocationSettings();
    }
}
