/*
 * Returns the key itself in mockup mode; otherwise looks it up in AppStringResources using the
 * device culture from ILocalize.
 */
using Core.Utility.Resx;
using Xamarin.Forms;

namespace Core.Utility.Services
{
    public static class StringService
    {
        public static string GetLocalizedString(string key)
        {
            if (GlobleValues.IsMockup)
            {
                return key;
            }

            return AppStringResources.ResourceManager.GetString(key, DependencyService.Get<ILocalize>().GetCurrentCultureInfo());
        }
    }
}
