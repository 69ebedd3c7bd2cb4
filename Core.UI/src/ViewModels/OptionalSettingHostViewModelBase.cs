/*
 * Shows and hides a collapsible optional-settings section. OpenOptionalSettings toggles
 * IsOptionalSettingsVisible, and that setter swaps OptionalSettingsIcon between an up arrow when
 * open and a down arrow when closed before notifying the view. Derived view models inherit this
 * together with the page passed to the base constructor.
 */
using Core.Utility.Services;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public class OptionalSettingHostViewModelBase : AuthorizedViewModelBase
    {
        
        private ImageSource _optionalSettingsIcon;
        private ICommand _openOptionalSettings;
        private bool _isOptionalSettingsVisible;
        
        public OptionalSettingHostViewModelBase(Page page) : base(page)
        {
           
            // Assigning through the setter rather than the field also sets the initial down-arrow
            // icon.
            IsOptionalSettingsVisible = false;
            OpenOptionalSettings = new Command(()=>ToggleOptionalSettings());
        }

        private void ToggleOptionalSettings()
        {
            IsOptionalSettingsVisible = !IsOptionalSettingsVisible;
        }
        public ImageSource OptionalSettingsIcon
        {
            get { return _optionalSettingsIcon; }
            set
            {
                _optionalSettingsIcon = value;
                OnPropertyChanged("OptionalSettingsIcon");
            }
        }
        void OpenCloseOptionSetting(object obj)
        {
            IsOptionalSettingsVisible = !IsOptionalSettingsVisible;

        }
        public ICommand OpenOptionalSettings
        {
            get { return _openOptionalSettings; }
            set
            {
                _openOptionalSettings = value;
                OnPropertyChanged("OpenOptionalSettings");
            }
        }
        public bool IsOptionalSettingsVisible
        {
            get { return _isOptionalSettingsVisible; }
            set
            {
                _isOptionalSettingsVisible = value;
                // The icon is set before the visibility notification, so bindings see the matching
                // arrow when the section opens or closes.
                if (value)
                {
                    OptionalSettingsIcon = ImageSource.FromFile("all_arrowdropupgreenicon");
                }
                else
                {
                    OptionalSettingsIcon = ImageSource.FromFile("all_arrowdropdowngreenicon");
                }
                OnPropertyChanged("IsOptionalSettingsVisible");
            }
        }

    }
}
