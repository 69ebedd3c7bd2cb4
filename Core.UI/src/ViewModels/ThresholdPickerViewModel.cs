/*
 * Formats one ParameterThreshold for display as a name, a coloured temperature range and a
 * strength limit, with unit labels taken from the stored unit setting. All values are computed
 * once in the constructor; a null threshold leaves every property unset.
 */
using System;
using Xamarin.Forms;
using Core.Utility;
using Core.Utility.Services;
using Core.Utility.Custom;
using Core.DAL.DBModel;

namespace Core.UI.ViewModels
{
    public class ThresholdPickerViewModel : ImpNotifyPropertyChangedBase
    {
        public ThresholdPickerViewModel(ParameterThreshold threshold)
        {
            if (threshold != null)
            {
                // Units must be set first because the spans and the strength text below append
                // them.
                SetUnit();
                ThresholdName = threshold.Name;
                // Example with lower "5", upper "30" and metric: the spans read a blue "5", " - ",
                // a red "30", then the Celsius label.
                var temperatureLimits = new FormattedString();
                temperatureLimits.Spans.Add(new Span { Text = threshold.LocalTempLimitLowerString, ForegroundColor = Color.Blue });
                temperatureLimits.Spans.Add(new Span { Text = " - " });
                temperatureLimits.Spans.Add(new Span { Text = threshold.LocalTempLimitUpperString, ForegroundColor = Color.Red });
                temperatureLimits.Spans.Add(new Span { Text = TemperatureUnit });
                ThresholdTemperatureLimits = temperatureLimits;
                // The unit label is appended directly, with no separator added here.
                ThresholdStrengthLimit = threshold.LocalStrengthLimitString + StrengthUnit;
            }

        }

        /// <summary>
        /// Metric selects the Celsius and MPa labels; any other unit setting selects Fahrenheit and
        /// PSI.
        /// </summary>
        private void SetUnit()
        {
            if (AppSettingValues.GetUnit() == UnitType.Metric)
            {
                TemperatureUnit = StringService.GetLocalizedString("all_c_uppercase");
                StrengthUnit = StringService.GetLocalizedString("all_mpa_uppercase");
            }
            else
            {
                TemperatureUnit = StringService.GetLocalizedString("all_f_uppercase");
                StrengthUnit = StringService.GetLocalizedString("all_psi_uppercase");
            }
        }

        private string _thresholdName;
        public string ThresholdName
        {
            get
            {
                return _thresholdName;
            }
            set
            {
                _thresholdName = value;
                OnPropertyChanged("ThresholdName");
            }
        }

        private FormattedString _thresholdTemperatureLimits;
        public FormattedString ThresholdTemperatureLimits
        {
            get
            {
                return _thresholdTemperatureLimits;
            }
            set
            {
                _thresholdTemperatureLimits = value;
                OnPropertyChanged("ThresholdTemperatureLimits");
            }
        }

        private string _thresholdStrengthLimit;
        public string ThresholdStrengthLimit
        {
            get
            {
                return _thresholdStrengthLimit;
            }
            set
            {
                _thresholdStrengthLimit = value;
                OnPropertyChanged("ThresholdStrengthLimit");
            }
        }

        private string _temperatureUnit;
        public string TemperatureUnit
        {
            get
            {
                return _temperatureUnit;
            }
            set
            {
                _temperatureUnit = value;
                OnPropertyChanged("TemperatureUnit");
            }
        }

        private string _strengthUnit;
        public string StrengthUnit
        {
            get
            {
                return _strengthUnit;
            }
            set
            {
                _strengthUnit = value;
                OnPropertyChanged("StrengthUnit");
            }
        }
    }
}
