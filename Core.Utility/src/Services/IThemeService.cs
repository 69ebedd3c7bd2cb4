/*
 * Service that applies a tint color given as a Xamarin.Forms Color.
 */
using Xamarin.Forms;
namespace Core.Utility.Services
{
    public interface IThemeService
    {
        void ChangeTintColor(Color color);
    }
}
