/*
 * Turns one Sensor's readings and settings into bindable, display-ready values for a sensor detail
 * page. The constructor seeds the selected mix and pouring time from the sensor. Most other
 * members are plain strings, colors and flags that are set from outside, and each setter raises a
 * change notification. Several read-only properties build their text from the sensor, the unit
 * setting and localized strings. The setters that feed them also raise notifications under those
 * derived names, so a binding to a derived property refreshes only when one of those setters runs.
 */
#region Using Directives

using System;
using System.Windows.Input;
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Services;
using Xamarin.Forms;

#endregion

namespace Core.UI.ViewModels.SensorDataPageViewModels
{
    public class SensorDetailViewModel : ImpNotifyPropertyChangedBase
    {     
        /// <summary>
        /// The sensor stays fixed for the view model's life. The constructor reads sensor.Mix
        /// straight away, so the sensor passed in must not be null.
        /// </summary>
        private readonly Sensor _sensor;
        private string _relativeHumidity;
        private string _sensorStatus;
        private double _sensorStatusFontSize;
        private Color _colorTemperatureText;
        private Color _colorHumidityText;
        private string _minimumTemperature;
        private string _maximumTemperature;
        private string _minimumHumidity;
        private bool _isMinimumHumidityLimitReached;
        private string _maximumHumidity;
        private bool _isMaximumTemperatureLimitReached;
        private bool _isMinimumTemperatureLimitReached;
        public string _maturity;
        public string _strength;
        private bool _isStrengthLimitReached;

        private ICommand _pickPouringTime;
        /// <summary>
        /// Pouring time. TextSelectedDate shows it as unset when it is null or does not convert to
        /// a positive timestamp.
        /// </summary>
        private DateTime? _selectedDate;

        private ICommand _pickMix;
        private ConcreteMix _selectedMix;

        /// <summary>
        /// Assigns through the SelectedMix and SelectedDate setters rather than the fields, so the
        /// mix name, icon, maturity title and date text raise their notifications from the start.
        /// </summary>
        public SensorDetailViewModel(Sensor sensor)
        {
            _sensor = sensor;
            SelectedMix = _sensor.Mix;
            SelectedDate = _sensor.LocalPouringTime;
        }

        #region Properties

        public string TitleMaturity
        {
            get
            {
             
                    // An Arrhenius mix takes precedence over the unit setting. Otherwise Imperial
                    // gives the Fahrenheit title and any other unit gives the Celsius one. This
                    // reads _sensor.Mix rather than SelectedMix.
                    if (_sensor.Mix != null && _sensor.Mix.MethodType == MethodType.Arrhenius)
                        return StringService.GetLocalizedString("all_maturity_d_capital");

                    if (AppSettingValues.GetUnit() == UnitType.Imperial)
                        return StringService.GetLocalizedString("all_maturity_f_capital");

                    return StringService.GetLocalizedString("all_maturity_c_capital");
               
            }
        }

        public string TitleTemperature
        {
            get
            {
                // The temperature and strength titles are recomputed from the current unit setting
                // on each read and raise no notification of their own.
                return AppSettingValues.GetUnit() == UnitType.Imperial ? StringService.GetLocalizedString("all_temperature_f_capital") : StringService.GetLocalizedString("all_temperature_c_capital");
            }

        }

        public string TitleStrength
        {
            get
            {
                return AppSettingValues.GetUnit() == UnitType.Imperial ? StringService.GetLocalizedString("all_strength_psi_capital") : StringService.GetLocalizedString("all_strength_mpa_capital");
            }
        }


        public string RelativeHumidity
        {
            get => _relativeHumidity;
            set
            {
                _relativeHumidity = value;
                OnPropertyChanged("RelativeHumidity");
            }
        }

        public string SensorStatus
        {
            get => _sensorStatus;
            set
            {
                _sensorStatus = value;
                OnPropertyChanged("SensorStatus");
            }
        }

        public double SensorStatusFontSize
        {
            get => _sensorStatusFontSize;
            set
            {
                _sensorStatusFontSize = value;
                OnPropertyChanged("SensorStatusFontSize");
            }
        }

        public Color ColorTemperatureText
        {
            get => _colorTemperatureText;
            set
            {
                _colorTemperatureText = value;
                OnPropertyChanged("ColorTemperatureText");
            }
        }

        public Color ColorHumidityText
        {
            get => _colorHumidityText;
            set
            {
                _colorHumidityText = value;
                OnPropertyChanged("ColorHumidityText");
            }
        }

        public string MinimumTemperature
        {
            get => _minimumTemperature;
            set
            {
                _minimumTemperature = value;
                OnPropertyChanged("MinimumTemperature");
            }
        }

        public string MaximumTemperature
        {
            get => _maximumTemperature;
            set
            {
                _maximumTemperature = value;
                OnPropertyChanged("MaximumTemperature");
            }
        }

        public string MinimumHumidity
        {
            get => _minimumHumidity;
            set
            {
                _minimumHumidity = value;
                OnPropertyChanged("MinimumHumidity");
            }
        }

        /// <summary>
        /// Raising ColorMinimumHumidityText as well keeps the bound red/black color in step with
        /// the flag. The temperature limit setters below pair their flags with their colors the
        /// same way.
        /// </summary>
        public bool IsMinimumHumidityLimitReached
        {
            get => _isMinimumHumidityLimitReached;
            set
            {
                _isMinimumHumidityLimitReached = value;
                OnPropertyChanged("IsMinimumHumidityLimitReached");
                OnPropertyChanged("ColorMinimumHumidityText");
            }
        }

        public string MaximumHumidity
        {
            get => _maximumHumidity;
            set
            {
                _maximumHumidity = value;
                OnPropertyChanged("MaximumHumidity");
            }
        }

        public bool IsMaximumTemperatureLimitReached
        {
            get => _isMaximumTemperatureLimitReached;
            set
            {
                _isMaximumTemperatureLimitReached = value;
                OnPropertyChanged("IsMaximumTemperatureLimitReached");
                OnPropertyChanged("ColorMaximumTemperatureText");
            }
        }

        public bool IsMinimumTemperatureLimitReached
        {
            get => _isMinimumTemperatureLimitReached;
            set
            {
                _isMinimumTemperatureLimitReached = value;
                OnPropertyChanged("IsMinimumTemperatureLimitReached");
                OnPropertyChanged("ColorMinimumTemperatureText");
            }
        }

        /// <summary>
        /// These colors have no setter. They are red while the matching flag is set and black
        /// otherwise, and they refresh only through the flag setters' extra notifications.
        /// </summary>
        public Color ColorMinimumTemperatureText
        {
            get { return _isMinimumTemperatureLimitReached ? Color.Red : Color.Black; }
        }

        public Color ColorMaximumTemperatureText
        {
            get { return IsMaximumTemperatureLimitReached ? Color.Red : Color.Black; }
        }

        public Color ColorMinimumHumidityText
        {
            get { return _isMinimumHumidityLimitReached ? Color.Red : Color.Black; }
        }


        public string Maturity
        {
            get => _maturity;
            set
            {
                _maturity = value;
                OnPropertyChanged("Maturity");
            }
        }

        public string Strength
        {
            get => _strength;
            set
            {
                _strength = value;
                OnPropertyChanged("Strength");
            }
        }

        public bool IsStrengthLimitReached
        {
            get => _isStrengthLimitReached;
            set
            {
                _isStrengthLimitReached = value;
                // StrengthSpacing and ColorStrength are both computed from this flag, so they are
                // notified together with it.
                OnPropertyChanged(nameof(IsStrengthLimitReached));
                OnPropertyChanged(nameof(StrengthSpacing));
                OnPropertyChanged(nameof(ColorStrength));
            }
        }

        /// <summary>
        /// A reached strength limit gives 6 units of spacing and green text; otherwise the spacing
        /// is 0 and the text is black.
        /// </summary>
        public double StrengthSpacing => IsStrengthLimitReached ? 6 : 0;

        public Color ColorStrength => IsStrengthLimitReached ? Color.Green : Color.Black;


        public string NoPouringTimeSetText
        {
            get
            {
                return StringService.GetLocalizedString("sensor_data_no_pouring_time");
            }
        }

        public string PouringTimeText
        {
            get
            {
                return StringService.GetLocalizedString("sensor_data_set_pouring_time");
            }
        }

        /// <summary>
        /// Needs a value that converts to a positive timestamp in seconds; otherwise it falls back
        /// to the set-pouring-time prompt. The date part uses the "MMM dd, yyyy" pattern and the
        /// time part the short time pattern "t", both in the current UI culture. They are joined by
        /// the localized "at" word and placed into the localized template.
        /// </summary>
        public string TextSelectedDate => SelectedDate.HasValue && DateTimeTool.ConvertDateTimeToTimestampInSecond(SelectedDate) > 0 ? string.Format(StringService.GetLocalizedString("sensor_data_template_pouring_time"), $"{SelectedDate.Value.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.CurrentUICulture)} {StringService.GetLocalizedString("all_at")} {SelectedDate.Value.ToString("t", System.Globalization.CultureInfo.CurrentUICulture)}") : StringService.GetLocalizedString("sensor_data_set_pouring_time");

        public ICommand PickPouringTime
        {
            get => _pickPouringTime;
            set
            {
                _pickPouringTime = value;
                OnPropertyChanged("PickPouringTime");
            }
        }

        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set
            {
                // Only TextSelectedDate is notified; no notification is raised under
                // SelectedDate's own name.
                _selectedDate = value;
                OnPropertyChanged("TextSelectedDate");
            }
        }

        /// <summary>
        /// The label comes from ConcreteMix.ToString. With no mix selected, the set-mix prompt is
        /// shown instead.
        /// </summary>
        public string MixName => SelectedMix != null ? SelectedMix.ToString() : StringService.GetLocalizedString("sensor_data_set_mix");

        public ICommand PickMix
        {
            get => _pickMix;
            set
            {
                _pickMix = value;
                OnPropertyChanged("PickMix");
            }
        }

        public ImageSource MixIcon
        {
            get
            {
                // The null check comes first so the MethodType read further down never meets a
                // null mix. A missing mix, or the one app type tested next, gets the generic truck
                // icon. An Arrhenius mix gets the EA icon, and any other method gets the TTF icon.
                if (SelectedMix == null)
                    return ImageSource.FromFile("all_mixtruckicon.png");
                if(GlobleValues.App == AppType.LanneLor_LanviNo)
                    return ImageSource.FromFile("all_mixtruckicon.png");

                if (SelectedMix.MethodType == MethodType.Arrhenius)
                    return ImageSource.FromFile("all_truckEAicon.png");

                return ImageSource.FromFile("all_truckTTFicon.png");
            }
        }

        public ConcreteMix SelectedMix
        {
            get { return _selectedMix; }
            set
            {
                // MixName, MixIcon and TitleMaturity are the properties read from the mix here, so
                // all three are notified on every assignment, even a repeated one.
                _selectedMix = value;
                OnPropertyChanged(nameof(MixName));
                OnPropertyChanged(nameof(MixIcon));
                OnPropertyChanged(nameof(TitleMaturity));
            }
        }

        public string TextSelectedLogInterval
        {
            get
            {
                // The lifted comparison is false when _sensor is null or the interval is zero or
                // negative, which gives the dash text. Above 60 the interval is divided by 60.0
                // and labelled in hours, so 90 gives "1.5 hours" and 120 gives "2 hours". Exactly
                // 60 stays "60 minutes", and 1 takes the singular "minute".
                if (_sensor?.LogInterval > 0)
                {
                    if (_sensor.LogInterval > 60)
                    {
                        return StringService.GetLocalizedString("csvandpdf_logging_interval") + " " + (_sensor.LogInterval / 60.0) + " hours";
                    }
                    if(_sensor.LogInterval == 1)
                        return StringService.GetLocalizedString("csvandpdf_logging_interval") + " " + _sensor.LogInterval + " minute";

                    return StringService.GetLocalizedString("csvandpdf_logging_interval") + " " + _sensor.LogInterval + " minutes";
                }
                
                return StringService.GetLocalizedString("csvandpdf_logging_interval") + " -";
            }
        }
        public string EstimatedEndOfLife
        {
            get
            {
                // A StartTimeAt of 0 counts as not started and yields an empty string. Otherwise
                // 2500 log intervals, in minutes, are added to the local start time. For example,
                // a 15-minute interval gives 37,500 minutes, about 26 days after the start. The
                // DateTime is appended after two spaces using its default ToString formatting.
                var startTime = _sensor.LocalStartTime;
                var totalLogsPossibleFor20Days = 2500;
                if (_sensor.StartTimeAt != 0)
                {
                    return StringService.GetLocalizedString("sensor_data_estimatedtimetext") + "  " + startTime.AddMinutes(totalLogsPossibleFor20Days * _sensor.LogInterval);
                }
                return "";
            }
        }

    

        #endregion
    }
}
