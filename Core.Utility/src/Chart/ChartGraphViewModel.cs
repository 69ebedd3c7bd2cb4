/*
 * Holds the state behind a sensor chart and the pickers shown in its place: until a date is chosen
 * the time picker shows, then the mix picker until a mix is chosen, and only then the graph.
 * RefreshView is the entry point for new readings; once the graph is visible it hands them to
 * SetData. SetData rebuilds the two point collections, scales and rounds values, places strip
 * lines and derives the Y axis range. Setters and SetData raise change notifications for dependent
 * computed properties by name, so renaming a property means updating those strings. ChartGenerator
 * reads these values to build the chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Linq;
using System.Windows.Input;
using Syncfusion.SfChart.XForms;
using Core.Utility.Custom;
using Core.Utility.Services;

namespace Core.Utility.Chart
{
    /// <summary>
    /// Provides data model for chart graph.
    /// </summary>
    public class ChartGraphViewModel : ImpNotifyPropertyChangedBase
    {
        //Base values
        private double _horizontalStripLineWidthMain;
        /// <summary>
        /// Public fields backing DataPointsMain and DataPointsSecondary; writing them directly
        /// skips the change notification the properties raise.
        /// </summary>
        public ObservableCollection<ChartDataModel> _dataPointsMain;
        public ObservableCollection<ChartDataModel> _dataPointsSecondary;
        private bool _isVisibleDataPointsSecondary;
        private string _graphTitle;
        private bool _isVisibleVerticalStripLine;
        private DateTime? _verticalStripLineStart;
        private double _verticalStripLineWidth;
        private string _yAxisTitleMain;
        private Color _yAxisTitleColor;
        private double _yAxisMinimum;
        private double _yAxisMaximum;
        private ICommand _pickPouringTime;
        private DateTime? _selectedDate;
        private ICommand _pickMix;
        private ImageSource _mixIcon;
        private object _selectedMix = null;
        private Color _mainSeriesColor;
        private Color _secondaryYAxisColor;
        private string _secondaryYAxisTitle;
        private Color _secondarySeriesColor;
        private ChartZoomPanBehavior _zoomPanGraphBehaviour;

        //Calculation values
        public double? ThresholdUpperValueMain { get; protected set; }
        /// <summary>
        /// Set only by SetData, in the units the caller passed; a null threshold hides its strip
        /// line and makes its start property read 0.
        /// </summary>
        public double? ThresholdLowerValueMain { get; protected set; }
        public string HorizontalStripLineUpperTextMain { get; protected set; }
        public string HorizontalStripLineLowerTextMain { get; protected set; }
        /// <summary>
        /// When non-null these replace ChartDataModel's default unit on each point built by
        /// SetData; only this class or a subclass can assign them, and this class never does.
        /// </summary>
        public string DataUnitMain { get; protected set; }
        public string DataUnitSecondary { get; protected set; }

        //Visibility
        public bool IsVisibleHorizontalStripLineLowerMain { get { return ThresholdLowerValueMain.HasValue; } }
        public bool IsVisibleHorizontalStripLineUpperMain { get { return ThresholdUpperValueMain.HasValue; } }

        //Line position
        public double HorizontalStripLineUpperStartMain { get { return ThresholdUpperValueMain ?? 0; } }
        public double HorizontalStripLineLowerStartMain { get { return ThresholdLowerValueMain ?? 0; } }
        public double HorizontalStripLineWidthMain { get { return _horizontalStripLineWidthMain; } set { _horizontalStripLineWidthMain = value; OnPropertyChanged("HorizontalStripLineWidthMain"); } }

        //Data points
        public ObservableCollection<ChartDataModel> DataPointsMain { get { return _dataPointsMain; } set { _dataPointsMain = value; OnPropertyChanged("DataPointsMain"); } }
        public ObservableCollection<ChartDataModel> DataPointsSecondary { get { return _dataPointsSecondary; } set { _dataPointsSecondary = value; OnPropertyChanged("DataPointsSecondary"); } }
        /// <summary>
        /// Set by SetData to whether a secondary list was passed at all, so an empty list still
        /// counts as visible.
        /// </summary>
        public bool IsVisibleDataPointsSecondary { get { return _isVisibleDataPointsSecondary; } set { _isVisibleDataPointsSecondary = value; OnPropertyChanged("IsVisibleDataPointsSecondary"); } }
        public string GraphTitle { get { return _graphTitle; } set { _graphTitle = value; OnPropertyChanged("GraphTitle"); } }

        //Vertical strip line
        public bool IsVisibleVerticalStripLine { get { return _isVisibleVerticalStripLine; } set { _isVisibleVerticalStripLine = value; OnPropertyChanged("IsVisibleVerticalStripLine"); } }
        public DateTime? VerticalStripLineStart { get { return _verticalStripLineStart; } set { _verticalStripLineStart = value; OnPropertyChanged("VerticalStripLineStart"); } }
        public double VerticalStripLineWidth { get { return _verticalStripLineWidth; } set { _verticalStripLineWidth = value; OnPropertyChanged("VerticalStripLineWidth"); } }

        //Y axis title
        public string YAxisTitleMain { get { return _yAxisTitleMain; } set { _yAxisTitleMain = value; OnPropertyChanged("YAxisTitleMain"); } }
        public Color YAxisTitleColor { get { return _yAxisTitleColor; } set { _yAxisTitleColor = value; OnPropertyChanged("YAxisTitleColor"); } }

        //Y axis label
        public double YAxisMinimum { get { return _yAxisMinimum; } set { _yAxisMinimum = value; OnPropertyChanged("YAxisMinimum"); } }
        public double YAxisMaximum { get { return _yAxisMaximum; } set { _yAxisMaximum = value; OnPropertyChanged("YAxisMaximum"); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Core.Utility.Chart.ChartGraphViewModel"/> class.
        /// </summary>
        public ChartGraphViewModel()
        {
            // Both collections are created once here; SetData clears and refills these same
            // instances, so a chart series bound to them keeps the same source.
            DataPointsMain = new ObservableCollection<ChartDataModel>();
            DataPointsSecondary = new ObservableCollection<ChartDataModel>();
        }

        /// <summary>
        /// Sets the width of the horizontal strip line main.
        /// </summary>
        public virtual void SetHorizontalStripLineWidthMain()
        {
            // A subclass may override this value; SetData calls it only when a lower threshold is
            // present, and the result also sizes the upper band.
            HorizontalStripLineWidthMain = 0.1;
        }

        /// <summary>
        /// Sets the content values of the graph view model.
        /// </summary>
        /// <param name="mainDataPoints">Main data points.</param>
        /// <param name="xStartValue">X start value.</param>
        /// <param name="intervalMinute">Interval minute.</param>
        /// <param name="xStripLineWidth">X strip line width.</param>
        /// <param name="thresholdLowerValue">Threshold lower value.</param>
        /// <param name="thresholdUpperValue">Threshold upper value.</param>
        /// <param name="dataPointsSecondary">Secondary data points.</param>
        public void RefreshView(List<float> mainDataPoints, DateTime? xStartValue, int intervalMinute, double xStripLineWidth = 0, double? thresholdLowerValue = null, double? thresholdUpperValue = null, List<float> dataPointsSecondary = null)
        {
            //Setting visibilities
            OnPropertyChanged("IsVisibleSetMix");
            // These notifications go out before the input checks, so bound pickers and graph
            // visibility update even when there is no data to show.
            OnPropertyChanged("IsVisibleSetTime");
            OnPropertyChanged("IsVisibleGraph");

            // A missing start time, or a null or empty main list, ends here and leaves the
            // previous points, thresholds and axis range in place; SetData relies on this guard
            // because Max and Min throw on empty sequences.
            if (xStartValue == null || mainDataPoints == null || mainDataPoints.Any() == false) return;

            //Setting data
            if (IsVisibleGraph) SetData(mainDataPoints, xStartValue, intervalMinute, xStripLineWidth, thresholdLowerValue, thresholdUpperValue, dataPointsSecondary);
        }

        /// <summary>
        /// Sets the graph data values.
        /// </summary>
        /// <param name="mainDataPoints">Main data points.</param>
        /// <param name="xStartValue">X start value.</param>
        /// <param name="intervalMinute">Interval minute.</param>
        /// <param name="xStripLineWidth">X strip line width.</param>
        /// <param name="thresholdLowerValue">Threshold lower value.</param>
        /// <param name="thresholdUpperValue">Threshold upper value.</param>
        /// <param name="dataPointsSecondary">Secondary data points.</param>
        private void SetData(List<float> mainDataPoints, DateTime? xStartValue, int intervalMinute, double xStripLineWidth = 0, double? thresholdLowerValue = null, double? thresholdUpperValue = null, List<float> dataPointsSecondary = null)
        {
            // Both collections are emptied first, so each call fully replaces the plotted points
            // rather than appending.
            DataPointsMain.Clear();
            DataPointsSecondary.Clear();

            ThresholdUpperValueMain = thresholdUpperValue;
            ThresholdLowerValueMain = thresholdLowerValue;
            // The vertical strip line is shown only when a nonzero width is given and the start is
            // not DateTime's default; otherwise its start and width keep their earlier values, and
            // ChartGenerator ignores them.
            IsVisibleVerticalStripLine = !xStripLineWidth.Equals(0) && xStartValue.Value != default(DateTime);
            if (IsVisibleVerticalStripLine)
            {
                VerticalStripLineStart = xStartValue.Value;
                VerticalStripLineWidth = xStripLineWidth;
            }

            // The visibility and start properties are computed from the thresholds, so they are
            // notified by name after the thresholds change.
            OnPropertyChanged("IsVisibleHorizontalStripLineLowerMain");
            OnPropertyChanged("IsVisibleHorizontalStripLineUpperMain");
            if (IsVisibleHorizontalStripLineLowerMain)
            {
                SetHorizontalStripLineWidthMain();
            }
            OnPropertyChanged("HorizontalStripLineLowerStartMain");
            OnPropertyChanged("HorizontalStripLineUpperStartMain");

            // Each point's X is the start plus i times intervalMinute: a 10:00 start with a
            // 15-minute interval gives 10:00, 10:15, 10:30, and secondary points reuse the same
            // times.
            DateTime dataTimeToDisplay = xStartValue.Value;
            // If any main reading is 1000 or more, every main Y value and both thresholds used for
            // the axis range are divided by 1000; for example [800, 1500] plots as [0.8, 1.5]
            // while OriginalYValue keeps 800 and 1500.
            var shouldAdjustDataMain = mainDataPoints.Max() >= 1000;
            var dataPointsSecondaryCount = dataPointsSecondary != null ? dataPointsSecondary.Count() : 0;
            var yAxisValues = new List<float>();

            for (int i = 0; i < mainDataPoints.Count(); i++)
            {
                var dataPointMain = mainDataPoints.ElementAt(i);

                ChartDataModel data1 = new ChartDataModel();
                DataPointsMain.Add(data1);
                data1.XValue = dataTimeToDisplay;
                // OriginalYValue is the rounded unscaled reading, e.g. 1234.567 becomes about
                // 1234.57, independent of the division applied to YValue.
                data1.OriginalYValue = GetPrecisionedData(dataPointMain);
                // A null DataUnitMain leaves the ChartDataModel default unit in place.
                if (DataUnitMain != null) data1.Unit = DataUnitMain;

                data1.YValue = shouldAdjustDataMain ? dataPointMain / 1000 : dataPointMain;
                yAxisValues.Add(data1.YValue);

                // Secondary readings pair with main readings by index; the index check keeps
                // ElementAt within the secondary list, so a missing or shorter list yields null
                // and no secondary point, and entries beyond the main list's length are never
                // read.
                var dataPointSecondary = i < dataPointsSecondaryCount ? (float?)dataPointsSecondary?.ElementAt(i) : null;

                if (dataPointSecondary != null)
                {
                    ChartDataModel data2 = new ChartDataModel();
                    DataPointsSecondary.Add(data2);
                    // Secondary Y values are plotted as given, without the division by 1000
                    // applied to main values.
                    data2.YValue = dataPointSecondary.Value;
                    data2.XValue = dataTimeToDisplay;
                    data2.OriginalYValue = GetPrecisionedData(dataPointSecondary.Value);
                    if (DataUnitSecondary != null) data2.Unit = DataUnitSecondary;
                }
                dataTimeToDisplay = dataTimeToDisplay.AddMinutes(intervalMinute);
            }

            // The lower threshold joins the values before the minimum is taken, so the axis always
            // reaches down to it; it also stays in the list when the maximum is taken.
            if (ThresholdLowerValueMain != null)
            {
                var thresholdLowerValueMain = shouldAdjustDataMain ? (float)ThresholdLowerValueMain / 1000 : (float)ThresholdLowerValueMain;
                yAxisValues.Add(thresholdLowerValueMain);
            }
            var yAxisMinimum = yAxisValues.Min();
            // Padding widens the range by 5%: a minimum of 20 becomes 19 and -10 becomes -10.5,
            // while a minimum of exactly 0 stays 0.
            YAxisMinimum = yAxisMinimum > 0 ? yAxisMinimum * (0.95) : yAxisMinimum * 1.05;

            // The upper threshold is added only after the minimum is taken, so it can raise the
            // maximum but never lower the minimum.
            if (ThresholdUpperValueMain != null)
            {
                var thresholdUpperValueMain = shouldAdjustDataMain ? (float)ThresholdUpperValueMain / 1000 : (float)ThresholdUpperValueMain;
                yAxisValues.Add(thresholdUpperValueMain);
            }
            var yAxisMaximum = yAxisValues.Max();
            // Mirror padding for the top: 40 becomes 42, -10 becomes -9.5 and 0 stays 0.
            YAxisMaximum = yAxisMaximum > 0 ? yAxisMaximum * (1.05) : yAxisMaximum * 0.95;

            OnPropertyChanged("DataPointsMain");

            IsVisibleDataPointsSecondary = dataPointsSecondary != null;
            // Notification for the secondary collection is raised only when a secondary list was
            // passed, though that collection was cleared either way.
            if (IsVisibleDataPointsSecondary) OnPropertyChanged("DataPointsSecondary");
        }

        /// <summary>
        /// Gets the precisioned data.
        /// </summary>
        /// <returns>The precisioned data.</returns>
        /// <param name="data">Data.</param>
        private float GetPrecisionedData(float data)
        {
            // Decimal places depend on magnitude: values below 100 keep one (57.84 becomes 57.8,
            // negatives included), 100 up to 1000 keep none, 1000 up to 10000 keep two, 10000 up
            // to 100000 keep one, and anything larger keeps none; Math.Round's default rounds ties
            // to even.
            if (data < 100) //up to 100
            {
                return (float)Math.Round(data, 1);
            }
            else if (data >= 100 && data < 1000)//100 ~ 1000
            {
                return (float)Math.Round(data, 0);
            }
            else if (data >= 1000 && data < 10000)//1000 ~ 10000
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

        //Calculation values
        public bool IsVisibleGraph { get { return !(IsVisibleSetTime || IsVisibleSetMix); } }

        //Set time

        /// <summary>
        /// Value to determine the visibility of pouring time choices instead of graph.
        /// </summary>
        /// <value><c>true</c> if is select time; otherwise, <c>false</c>.</value>
        public virtual bool IsVisibleSetTime { get { return !SelectedDate.HasValue || DateTimeTool.ConvertDateTimeToTimestampInSecond(SelectedDate) <= 0 ? true : false; } }
        public string NoPouringTimeSetText { get { return StringService.GetLocalizedString("sensor_data_no_pouring_time"); } }
        public string PouringTimeText { get { return StringService.GetLocalizedString("sensor_data_set_pouring_time"); } }
        /// <summary>
        /// Shows the chosen date in invariant-culture "MMM dd, yyyy" form plus short time inside
        /// the localized template, using the same date test as IsVisibleSetTime; without a usable
        /// date it shows the set-pouring-time prompt.
        /// </summary>
        public string TextSelectedDate
        {
            get
            {
                return SelectedDate != null && DateTimeTool.ConvertDateTimeToTimestampInSecond(SelectedDate) > 0 ? string.Format(StringService.GetLocalizedString("sensor_data_template_pouring_time"), string.Format("{0} {1} {2}", SelectedDate.Value.ToString("MMM dd, yyyy", System.Globalization.CultureInfo.InvariantCulture), StringService.GetLocalizedString("all_at"), SelectedDate.Value.ToString("t", System.Globalization.CultureInfo.InvariantCulture))) : StringService.GetLocalizedString("sensor_data_set_pouring_time");
            }
        }
        public ICommand PickPouringTime { get { return _pickPouringTime; } set { _pickPouringTime = value; OnPropertyChanged("PickPouringTime"); } }
        /// <summary>
        /// The setter raises notifications for every computed property that reads SelectedDate,
        /// including IsVisibleSetMix, which depends on IsVisibleSetTime.
        /// </summary>
        public DateTime? SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                _selectedDate = value;

                //Change dependent visibile values
                OnPropertyChanged("IsVisibleSetMix");
                OnPropertyChanged("IsVisibleSetTime");
                OnPropertyChanged("TextSelectedDate");
                OnPropertyChanged("IsVisibleGraph");
            }
        }

        //Set mix
        /// <summary>
        /// Value to determine the visibility of mix choices instead of graph.
        /// </summary>
        /// <value><c>true</c> if selected mix is null; otherwise, <c>false</c>.</value>
        public virtual bool IsVisibleSetMix { get { return !IsVisibleSetTime && SelectedMix == null; } }
        /// <summary>
        /// Falls back to a localized prompt while no mix is chosen; otherwise shows the object's
        /// ToString.
        /// </summary>
        public string MixName { get { return SelectedMix != null ? SelectedMix.ToString() : StringService.GetLocalizedString("sensor_data_set_mix"); } }
        public ICommand PickMix { get { return _pickMix; } set { _pickMix = value; OnPropertyChanged("PickMix"); } }
        public ImageSource MixIcon { get { return _mixIcon; } set { _mixIcon = value; OnPropertyChanged("MixIcon"); } }
        /// <summary>
        /// Like SelectedDate, setting this raises notifications for the computed visibility
        /// properties and MixName; choosing a mix while a date is set makes the graph visible, but
        /// plotting still waits for the next RefreshView.
        /// </summary>
        public object SelectedMix
        {
            get
            {
                return _selectedMix;
            }
            set
            {
                _selectedMix = value;

                //Change dependent visibile values
                OnPropertyChanged("IsVisibleSetMix");
                OnPropertyChanged("IsVisibleSetTime");
                OnPropertyChanged("MixName");
                OnPropertyChanged("IsVisibleGraph");
            }
        }
        public Color MainSeriesColor { get { return _mainSeriesColor; } set { _mainSeriesColor = value; OnPropertyChanged("MainSeriesColor"); } }

        //Secondary value
        public Color SecondaryYAxisColor { get { return _secondaryYAxisColor; } set { _secondaryYAxisColor = value; OnPropertyChanged("SecondaryYAxisColor"); } }
        public string SecondaryYAxisTitle { get { return _secondaryYAxisTitle; } set { _secondaryYAxisTitle = value; OnPropertyChanged("SecondaryYAxisTitle"); } }
        public Color SecondarySeriesColor { get { return _secondarySeriesColor; } set { _secondarySeriesColor = value; OnPropertyChanged("SecondarySeriesColor"); } }

        /// <summary>
        /// Supplies the fill of both threshold bands in ChartGenerator and is evaluated on each
        /// access rather than stored.
        /// </summary>
        public Color ThresholdColor { get { return GlobleValues.App == AppType.EvraVel ? GTColor.getLannelorBaseColor() : Color.Red; } }
        public Color LineBackgroundColor { get { return ThemeManager.Current.BackgroundColor; } }
        public ChartZoomPanBehavior ZoomPanGraphBehaviour { get { return _zoomPanGraphBehaviour; } set { _zoomPanGraphBehaviour = value; OnPropertyChanged("ZoomPanGraphBehaviour"); } }
    }
}
