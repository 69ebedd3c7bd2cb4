/*
 * Builds the chart state for one sensor's graph: axis titles, units, colors, threshold strip
 * lines, a pouring-time band and the plotted points. The constructor sets labels and units by
 * chart type, then calls OnPouringTimeSet and OnThresholdSet. SensorPropertyChanged reruns parts
 * of that setup on the UI thread when the sensor's threshold, mix or times change. OnDataSet
 * copies the sensor's readings, turns them into time-stamped points spaced by the log interval,
 * and calls UpdateYzoom. Only OnDataSet fills _dataMainForGetMaxAndMin and _isMaxOverthousand, so
 * the y-range includes data only after OnDataSet has run.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Core.Utility.Chart;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Core.UI.ViewModels.SensorDataPageViewModels
{
    /// <summary>
    /// Adds sensor-specific data, thresholds and labels to ChartGraphViewModel; the chart type
    /// chosen at construction decides which readings and limits are used.
    /// </summary>
    public class SensorGraphViewModel : ChartGraphViewModel
    {
        private Sensor _sensor;
        /// <summary>
        /// Scaled main-series Y values from the last OnDataSet run; UpdateYzoom returns early while
        /// this list is empty.
        /// </summary>
        private List<float> _dataMainForGetMaxAndMin = new List<float>();
        /// <summary>
        /// True when the largest raw main reading is at least 1000; main Y values and thresholds
        /// are then divided by 1000, so 2500 plots as 2.5.
        /// </summary>
        private bool _isMaxOverthousand;
        /// <summary>
        /// OnDataSet replaces these only when the sensor has data, so a null or empty sensor list
        /// leaves the previous readings in place.
        /// </summary>
        public List<float> MainFloatPoints;
        public List<float> SecondaryFloatPoints;

        public SensorGraphViewModel(Sensor sensor, ChartType chartType = ChartType.Temperature)
        {
            _sensor = sensor;

            var mix = _sensor.Mix;
            SelectedMix = mix;
            SelectedDate = _sensor.LocalPouringTime;
            // No mix gives the generic icon, equivalent age the EA icon, and any other method the
            // TTF icon.
            MixIcon = mix == null ? ImageSource.FromFile("all_mixtruckicon.png") :
                ((mix.MethodType == MethodType.EquivilentAge) ? ImageSource.FromFile("all_truckEAicon.png") : ImageSource.FromFile("all_truckTTFicon.png"));

            switch (chartType)
            {
                case ChartType.Temperature:
                    YAxisTitleMain = YAxisTitleTemperature;
                    YAxisTitleColor = GlobleValues.App == AppType.Smart? Color.Red:Color.Black;
                    HorizontalStripLineUpperTextMain = StringService.GetLocalizedString("temperaturegraph_upperlimit");
                    HorizontalStripLineLowerTextMain = StringService.GetLocalizedString("temperaturegraph_lowerlimit");
                    GraphTitle = StringService.GetLocalizedString("all_temperature_uppercase");
                    // The unit setting picks the C or F label, wrapped in parentheses.
                    DataUnitMain = (AppSettingValues.GetUnit() == UnitType.Celsius) ? "(" + StringService.GetLocalizedString("all_c_uppercase") + ")" :
                        "(" + StringService.GetLocalizedString("all_f_uppercase") + ")";
                    break;

                case ChartType.Maturity:
                    YAxisTitleMain = YAxisTitleMaturity;
                    YAxisTitleColor = Color.Black;
                    GraphTitle = StringService.GetLocalizedString("all_maturity_uppercase");
                    // A temperature-time-factor mix gets C or F maturity units from the unit
                    // setting; no mix or any other method gets days.
                    DataUnitMain = (mix != null && mix.MethodType == MethodType.TemperatureTimeFactor) ? ((AppSettingValues.GetUnit() == UnitType.Celsius) ? StringService.GetLocalizedString("all_maturity_c_uppercase_units") :
                        StringService.GetLocalizedString("all_maturity_f_uppercase_units")) : StringService.GetLocalizedString("all_days_uppercase");
                    break;

                case ChartType.Strength:
                    YAxisTitleMain = YAxisTitleStrength;
                    YAxisTitleColor = Color.Black;
                    HorizontalStripLineLowerTextMain = StringService.GetLocalizedString("strengthgraph_strengthlimit");
                    GraphTitle = StringService.GetLocalizedString("all_strength_uppercase");
                    // Strength follows the same unit setting: Celsius selects MPa, anything else
                    // psi.
                    DataUnitMain = (AppSettingValues.GetUnit() == UnitType.Celsius) ? "(" + StringService.GetLocalizedString("all_mpa_uppercase") + ")" :
                        "(" + StringService.GetLocalizedString("all_psi_uppercase") + ")";
                    break;

                case ChartType.Humidity:
                    YAxisTitleMain = YAxisTitleHumidity;
                    YAxisTitleColor = GlobleValues.App == AppType.Smart ? Color.Blue : Color.Black;
                    HorizontalStripLineLowerTextMain = StringService.GetLocalizedString("humiditygraph_humiditylimit");
                    GraphTitle = StringService.GetLocalizedString("all_humidity_uppercase");
                    DataUnitMain = StringService.GetLocalizedString("unit_humiditygraph") ;
                    break;

                // Main series is temperature and secondary is humidity; no strip line texts are
                // set for this type.
                case ChartType.TemperatureHumidity:
                    YAxisTitleMain = YAxisTitleTemperature;
                    YAxisTitleColor = Color.Red;
                    GraphTitle = StringService.GetLocalizedString("all_temperatureandhumidity_uppercase");
                    DataUnitMain = (AppSettingValues.GetUnit() == UnitType.Celsius) ? "(" + StringService.GetLocalizedString("all_c_uppercase") + ")" :
                        "(" + StringService.GetLocalizedString("all_f_uppercase") + ")";
                    DataUnitSecondary = StringService.GetLocalizedString("unit_humiditygraph");
                    break;
            }

            // Set after the switch but before MainSeriesColor and OnThresholdSet, which both read
            // ChartType.
            ChartType = chartType;
            // Only the combined chart starts with the secondary series visible; OnDataSet later
            // resets this from whether any secondary points were built.
            IsVisibleDataPointsSecondary = (chartType == ChartType.TemperatureHumidity);
            if (GlobleValues.App == AppType.Smart)
            {
                MainSeriesColor = ChartType == ChartType.Humidity ? Color.Blue : Color.Red;
            }
            else
            {
                MainSeriesColor = GTColor.getLannelorBaseColor();
            }
            SecondaryYAxisColor = Color.Blue;
            SecondaryYAxisTitle = StringService.GetLocalizedString("yaxistitle_humiditygraph");
            SecondarySeriesColor = Color.Blue;

            OnPouringTimeSet();
            OnThresholdSet();
        }

        /// <summary>
        /// Handler for the sensor's property changes; each handled name posts its work through
        /// Device.BeginInvokeOnMainThread, so bound properties change on the UI thread, and other
        /// names are ignored.
        /// </summary>
        public void SensorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Threshold"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnThresholdSet();
                });
            }
            else if (e.PropertyName.Equals("Mix"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SelectedMix = _sensor.Mix;
                    // Only the maturity chart's unit depends on the mix, so the other chart types
                    // just update SelectedMix.
                    if(ChartType == ChartType.Maturity)
                    {
                        var mix = _sensor.Mix;
                        DataUnitMain = (mix != null && mix.MethodType == MethodType.TemperatureTimeFactor) ? ((AppSettingValues.GetUnit() == UnitType.Celsius) ? StringService.GetLocalizedString("all_maturity_c_uppercase_units") :
                        StringService.GetLocalizedString("all_maturity_f_uppercase_units")) : StringService.GetLocalizedString("all_days_uppercase");
                    }
                });
            }
            else if (e.PropertyName.Equals("PouringTimeAt"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SelectedDate = _sensor.LocalPouringTime;
                    OnPouringTimeSet();
                });
            }
            else if (e.PropertyName.Equals("StartTimeAt"))
            {
                // A start time change moves the pouring band without touching SelectedDate.
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnPouringTimeSet();
                });
            }
        }

        /// <summary>
        /// Shows a vertical band starting at the sensor's local start time and as wide as the
        /// seconds passed at pouring, but only when both that value and StartTimeAt are nonzero;
        /// when hidden, the old start and width are left as they were.
        /// </summary>
        private void OnPouringTimeSet()
        {
            double seconds = _sensor.SecondsPassedAtPourting;
            IsVisibleVerticalStripLine = (!seconds.Equals(0) && !_sensor.StartTimeAt.Equals(0));

            if (IsVisibleVerticalStripLine)
            {
                VerticalStripLineStart = _sensor.LocalStartTime;
                VerticalStripLineWidth = seconds;
            }
        }

        /// <summary>
        /// Pads the range by 5% past the extremes of the data plus thresholds: a min of 20 gives
        /// 19, -10 gives -10.5; a max of 30 gives 31.5, -2 gives -1.9. The lower threshold is added
        /// before the minimum is taken, so it can affect both ends, while the upper threshold
        /// affects only the maximum.
        /// </summary>
        private void UpdateYzoom()
        {
            if (_dataMainForGetMaxAndMin == null || !_dataMainForGetMaxAndMin.Any())
            {
                return;
            }

            List<float> datas = new List<float>(_dataMainForGetMaxAndMin);

            if (ThresholdLowerValueMain.HasValue)
            {
                // Thresholds are scaled like the data so they share one axis; a limit of 3000
                // becomes 3 when readings reach 1000.
                float value = (_isMaxOverthousand) ? (((float)ThresholdLowerValueMain.Value) / 1000) : ((float)ThresholdLowerValueMain.Value);
                datas.Add(value);
            }
            float min = datas.Min();
            YAxisMinimum = (min > 0) ? min * 0.95 : min * 1.05;

            if (ThresholdUpperValueMain.HasValue)
            {
                float value = (_isMaxOverthousand) ? (((float)ThresholdUpperValueMain.Value) / 1000) : ((float)ThresholdUpperValueMain.Value);
                datas.Add(value);
            }
            float max = datas.Max();
            YAxisMaximum = (max > 0) ? max * 1.05 : max * 0.95;
        }

        /// <summary>
        /// Points start at LocalStartTime and step LogInterval minutes, so with a 15-minute
        /// interval three readings land at start, +15 and +30. Any exception is logged and
        /// swallowed, leaving the previous point collections in place.
        /// </summary>
        public void OnDataSet()
        {
            try
            {
                switch (ChartType)
                {
                    case ChartType.Temperature:
                        if (_sensor.LocalTemperaturesData != null && _sensor.LocalTemperaturesData.Any())
                        {
                            MainFloatPoints = new List<float>(_sensor.LocalTemperaturesData);
                        }

                        break;

                    case ChartType.Humidity:
                        if (_sensor.HumiditiesData != null && _sensor.HumiditiesData.Any())
                        {
                            MainFloatPoints = new List<float>(_sensor.HumiditiesData);
                        }

                        break;

                    case ChartType.TemperatureHumidity:
                        if (_sensor.LocalTemperaturesData != null && _sensor.LocalTemperaturesData.Any())
                        {
                            MainFloatPoints = new List<float>(_sensor.LocalTemperaturesData);
                        }

                        if (_sensor.HumiditiesData != null && _sensor.HumiditiesData.Any())
                        {
                            SecondaryFloatPoints = new List<float>(_sensor.HumiditiesData);
                        }

                        break;
                }

                // Without main readings nothing is rebuilt and the current points stay.
                if (MainFloatPoints == null || !MainFloatPoints.Any() || _sensor.LocalStartTime == null)
                {
                    return;
                }

                DateTime xValue = _sensor.LocalStartTime;

                ObservableCollection<ChartDataModel> dataPointsMain = new ObservableCollection<ChartDataModel>();
                ObservableCollection<ChartDataModel> dataPointsSecondary = new ObservableCollection<ChartDataModel>();

                int interval = _sensor.LogInterval;

                // Decided once per run from the raw main readings and applied to every point and
                // to the thresholds in UpdateYzoom.
                _isMaxOverthousand = MainFloatPoints.Max() >= 1000;
                // Secondary readings pair with main readings by index; ones beyond the main count
                // are never plotted, and main readings past the secondary count get no partner.
                int countIfHaveSecondData = SecondaryFloatPoints?.Count() ?? 0;
                _dataMainForGetMaxAndMin.Clear();

                for (int i = 0; i < MainFloatPoints.Count(); i++)
                {
                    float mainData = MainFloatPoints[i];

                    ChartDataModel mainPoint = new ChartDataModel();
                    dataPointsMain.Add(mainPoint);

                    mainPoint.XValue = xValue;
                    // OriginalYValue keeps the rounded unscaled reading for display, while YValue
                    // may be divided by 1000.
                    mainPoint.OriginalYValue = GetPrecisionedData(mainData);
                    if (DataUnitMain != null)
                    {
                        mainPoint.Unit = DataUnitMain;
                    }

                    mainPoint.YValue = (_isMaxOverthousand) ? (mainData / 1000) : mainData;
                    _dataMainForGetMaxAndMin.Add(mainPoint.YValue);

                    float? secondaryData = i >= countIfHaveSecondData ? null : SecondaryFloatPoints?.ElementAt(i);
                    if (secondaryData != null)
                    {
                        ChartDataModel data = new ChartDataModel();
                        dataPointsSecondary.Add(data);
                        // Secondary values are never scaled by 1000.
                        data.YValue = (float)secondaryData;
                        data.XValue = xValue;
                        data.OriginalYValue = GetPrecisionedData((float)secondaryData);
                        if (DataUnitSecondary != null)
                        {
                            data.Unit = DataUnitSecondary;
                        }
                    }

                    xValue = xValue.AddMinutes(interval);
                }

                UpdateYzoom();

                // When the pouring minutes are not a multiple of the log interval, a zero-valued
                // point at the pouring time goes right after IndexPourtingAt. With 10 points,
                // index 3 inserts at position 4, index 0 inserts at 1, and index 8 is skipped. It
                // is inserted after UpdateYzoom, so its zero never widens the axis range.
                if (_sensor.MinutesPassedAtPourting != 999999 && (_sensor.MinutesPassedAtPourting % (int)interval) != 0)
                {
                    if (IndexPourtingAt != null && (IndexPourtingAt < dataPointsMain.Count - 2 || IndexPourtingAt == 0))
                    {
                        dataPointsMain.Insert((int)IndexPourtingAt + 1, new ChartDataModel
                        {
                            YValue = 0,
                            XValue = _sensor.LocalPouringTime,
                        });
                    }
                }
                // Fresh collections are assigned whole, so bindings see one replacement each
                // rather than item-by-item changes.
                DataPointsMain = dataPointsMain;
                IsVisibleDataPointsSecondary = dataPointsSecondary.Any();
                DataPointsSecondary = dataPointsSecondary;
            }
            catch (Exception e)
            {
                Logger.Debug(e);
            }
        }

        /// <summary>
        /// Position of the main point after which OnDataSet inserts the pouring point; it is set
        /// from outside and only read here.
        /// </summary>
        public int? IndexPourtingAt { get; set; }


        /// <summary>
        /// Rounding depends on magnitude: below 100 keeps one decimal (23.46 becomes 23.5), 100 to
        /// 999 rounds to whole, 1000 to 9999 keeps two decimals, 10000 to 99999 one, and larger
        /// values whole. Negative values fall into the first band.
        /// </summary>
        private float GetPrecisionedData(float data)
        {
            if (data < 100)
            {
                return (float)Math.Round(data, 1);
            }
            else if (data >= 100 && data < 1000)
            {
                return (float)Math.Round(data, 0);
            }
            else if (data >= 1000 && data < 10000)
            {
                return (float)Math.Round(data, 2);
            }
            else if (data >= 10000 && data < 100000)
            {
                return (float)Math.Round(data, 1);
            }
            else
            {
                return (float)Math.Round(data, 0);
            }
        }

        /// <summary>
        /// Copies limits from the sensor's threshold by chart type; a null threshold clears them,
        /// and maturity and combined charts leave them untouched. It then raises change
        /// notifications for the strip line properties the base class computes and recomputes the
        /// y-range.
        /// </summary>
        private void OnThresholdSet()
        {
            var threshold = _sensor.Threshold;

            if (this.ChartType == ChartType.Temperature)
            {
                ThresholdUpperValueMain = threshold?.LocalTempLimitUpper;
                ThresholdLowerValueMain = threshold?.LocalTempLimitLower;
            }
            else if (this.ChartType == ChartType.Strength)
            {
                ThresholdLowerValueMain = threshold?.LocalStrengthLimit;
            }
            else if (this.ChartType == ChartType.Humidity)
            {
                ThresholdLowerValueMain = threshold?.HumidityLimitLower;
            }

            OnPropertyChanged("IsVisibleHorizontalStripLineLowerMain");
            OnPropertyChanged("IsVisibleHorizontalStripLineUpperMain");
            // The strip width is recomputed only while the lower line is visible.
            if (IsVisibleHorizontalStripLineLowerMain)
            {
                SetHorizontalStripLineWidthMain();
            }
            OnPropertyChanged("HorizontalStripLineLowerStartMain");
            OnPropertyChanged("HorizontalStripLineUpperStartMain");

            UpdateYzoom();
        }

        public ChartType ChartType { get; protected set; }

        /// <summary>
        /// Setting a mix is offered only for maturity and strength charts, and only when the base
        /// class also allows it.
        /// </summary>
        public override bool IsVisibleSetMix
        {
            get
            {
                return (ChartType != ChartType.Temperature && 
                    ChartType != ChartType.TemperatureHumidity && 
                    ChartType != ChartType.Humidity) 
                    && base.IsVisibleSetMix;
            }
        }

        /// <summary>
        /// Same rule as IsVisibleSetMix, applied to setting the time.
        /// </summary>
        public override bool IsVisibleSetTime
        {
            get
            {
                return (ChartType != ChartType.Temperature &&
                    ChartType != ChartType.TemperatureHumidity &&
                    ChartType != ChartType.Humidity)
                    && base.IsVisibleSetTime;
            }
        }

        public string YAxisTitleTemperature
        {
            get
            {
                // Read on each access, so a unit setting change shows once the title is read
                // again.
                return (AppSettingValues.GetUnit() == UnitType.Celsius) ? StringService.GetLocalizedString("all_temperature_c_uppercase") : StringService.GetLocalizedString("all_temperature_f_uppercase");
            }
        }

        public string YAxisTitleHumidity
        {
            get
            {
                return StringService.GetLocalizedString("yaxistitle_humiditygraph");
            }
        }

        /// <summary>
        /// Setting Maturity raises only its own change, so YAxisTitleMaturity picks up the new
        /// value the next time it is read.
        /// </summary>
        public float? _maturity;
        public float? Maturity
        {
            set
            {
                _maturity = value;
                OnPropertyChanged("Maturity");
            }
            get { return _maturity; }
        }

        public string YAxisTitleMaturity
        {
            get
            {
                string max = "";

                // The thousand suffix depends on Maturity, not on _isMaxOverthousand, so title and
                // point scaling are decided separately.
                if (Maturity != null && Maturity >= 1000)
                {
                    max = " " + StringService.GetLocalizedString("sensorgraphview_thousand");
                }

                // A null mix compares unequal here, so the days title is used.
                if (_sensor.Mix?.MethodType == MethodType.TemperatureTimeFactor)
                {
                    return (AppSettingValues.GetUnit() == UnitType.Celsius) ? StringService.GetLocalizedString("all_maturity_c_uppercase") + max : StringService.GetLocalizedString("all_maturity_f_uppercase") + max;
                }
                
                return StringService.GetLocalizedString("all_maturity_d_uppercase") + max;
            }
        }

        /// <summary>
        /// YAxisTitleStrength reads this backing field directly, so the thousand suffix follows the
        /// last value set.
        /// </summary>
        public float? _strength;
        public float? Strength
        {
            set
            {
                _strength = value;
                OnPropertyChanged("Strength");
            }
            get { return _strength; }
        }

        public string YAxisTitleStrength
        {
            get
            {
              var  max = "";
               // Same rule as maturity: the suffix is added only when strength is at least 1000,
               // and the unit setting picks the MPa or psi title.
               if(_strength != null)
                {
                    if (_strength >= 1000)
                    {
                        max = " " + StringService.GetLocalizedString("sensorgraphview_thousand");
                    }
                }
                return (AppSettingValues.GetUnit() == UnitType.Celsius) ? StringService.GetLocalizedString("all_strength_mpa_uppercase") + max : StringService.GetLocalizedString("all_strength_psi_uppercase") + max;
            }
        }
    }
}
