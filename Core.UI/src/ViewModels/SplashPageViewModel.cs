/*
 * Supplies the splash screen's icon and app-name text, both set once in the constructor and
 * exposed as bindable properties.
 */
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public class SplashPageViewModel : ImpNotifyPropertyChangedBase
    {
        public SplashPageViewModel()
        {
            SplashScreenIcon = ResourceManager.GetSplashScreenIcon();
            // The localized name key depends on the app type: LanviNo uses its own key, and every
            // other type uses the smartrock key.
            SplashScreenText = StringService.GetLocalizedString(GlobleValues.App == AppType.LanviNo ? "all_app_name_lanvino" : "all_app_name_smartrock");
        }

        ImageSource _splashScreenIcon;
        public ImageSource SplashScreenIcon
        {
            get
            {
                return _splashScreenIcon;
            }
            set
            {
                _splashScreenIcon = value;
                OnPropertyChanged("SplashScreenIcon");
            }
        }

        string _splashScreenText;
        public string SplashScreenText
        {
            get
            {
                return _splashScreenText;
            }
            set
            {
                _splashScreenText = value;
                OnPropertyChanged("SplashScreenText");
            }
        }
    }
}
