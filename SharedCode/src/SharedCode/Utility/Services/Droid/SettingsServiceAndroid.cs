/*
 * Opens the system location-source settings screen by starting its intent from the Forms context.
 */
using Android.Content;
using Core.Utility.Services;

namespace SharedCode.Utility.Services.Droid
{
    public class SettingsServiceAndroid : ISettingsService
    {
        public void OpenLocationSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            Xamarin.Forms.Forms.Context.StartActivity(intent);
        }

        public SettingsServiceAndroid() {}
    }
}
