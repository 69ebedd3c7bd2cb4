/*
 * Gets and sets the culture that the app uses for localization.
 */
using System.Globalization;

namespace Core.Utility.Services
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
