/*
 * Backs the settings page: a unit picker and a scanning toggle, each saved through
 * AppSettingValues as soon as its setter runs, plus a command that opens thresholds editing. The
 * constructor reads stored values into these properties, so their setters also write the same
 * values back once.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public class SettingViewModel : NavigationPageBase
    {
        public SettingViewModel(ContentPage page) : base(page)
        {
            InitializeToolBar(StringService.GetLocalizedString("all_settings"));
            // Index 0 means metric and index 1 imperial. This mapping must match the check in the
            // SelectedUnit setter.
            SelectedUnit = AppSettingValues.GetUnit() == UnitType.Metric ? Units[0] : Units[1];
            IsToggled = AppSettingValues.GetScanningType() == ScanningType.EveryTime;
        }

        /// <summary>
        /// A new Command is created on every read of this property.
        /// </summary>
        public Command ThresholdTapCommand { get => new Command(() => { NavigateToThresholdsPage(); }); }

        /// <summary>
        /// Rebuilt from localized strings on each access, so comparisons rely on string equality
        /// and on this order.
        /// </summary>
        public List<string> Units
        {
            get
            {
                var units = new List<string>();
                units.Add(StringService.GetLocalizedString("all_metric"));
                units.Add(StringService.GetLocalizedString("all_imperial"));
                return units;
            }
        }

        private string _selectedUnit;
        public string SelectedUnit
        {
            get
            {
                return _selectedUnit;
            }
            set
            {
                _selectedUnit = value;
                OnPropertyChanged("SelectedUnit");
                // Any value other than the metric label saves Imperial. A null value would throw
                // here.
                if (value.Equals(Units[0]))
                {
                    AppSettingValues.SetUnit(UnitType.Metric);
                }
                else
                {
                    AppSettingValues.SetUnit(UnitType.Imperial);
                }
            }
        }

        private bool _isToggled;
        public bool IsToggled
        {
            get
            {
                return _isToggled;
            }
            set
            {
                _isToggled = value;
                OnPropertyChanged("IsToggled");
                // On saves EveryTime; off saves SkipWhilConnecting.
                if (IsToggled)
                {
                    AppSettingValues.SetScanningType(ScanningType.EveryTime);
                }
                else
                {
                    AppSettingValues.SetScanningType(ScanningType.SkipWhilConnecting);
                }
            }
        }

        void NavigateToThresholdsPage()
        {
            try
            {
                if (!AboutToLeave) // Prevent pushing the page multiple times when the button is hitten on the first time.
                {
                    AboutToLeave = true;
                    ServiceLocator.GetService<INavigationService>().NavigateAsync("Thresholds", ThresholdsPageOpenType.Edit);
                }
            }
            catch (Exception)
            {
                // The flag is reset when the navigation call throws. The exception is otherwise
                // discarded.
                AboutToLeave = false;
            }

        }
    }
}
