/*
 * Holds sample data and axis settings for a date-time line chart: six points spaced 30 minutes
 * apart, starting half an hour after the current local time minus one day, with Y values rising by
 * 30. It also carries the starts of two horizontal strip lines, one vertical strip line, the axis
 * interval and the Y title. Every setter raises a change notification, so bindings refresh when a
 * value is replaced. DataPoints itself does not notify on replacement, but as an
 * ObservableCollection it reports added and removed items.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Core.Utility.Custom;
using Core.Utility.Chart;

namespace Core.Utility.ViewModels
{
    public class SyncFusionChartViewModel:ImpNotifyPropertyChangedBase
    {
        double _horizontalStripLineUpperStart;
        double _horizontalStripLineLowerStart;
        DateTime _verticalStripLineStart;
        double _verticalStripLineWidth;
        double _xAxisInterval;
        string _yAxisTitle;

        public ObservableCollection<ChartDataModel> DataPoints { get;  set; }

        public double HorizontalStripLineUpperStart
        {
            get => _horizontalStripLineUpperStart;
            set
            {
                _horizontalStripLineUpperStart = value;
                OnPropertyChanged(nameof(HorizontalStripLineUpperStart));
            }
        }


        public double HorizontalStripLineLowerStart
        {
            get => _horizontalStripLineLowerStart;
            set
            {
                _horizontalStripLineLowerStart = value;
                OnPropertyChanged(nameof(HorizontalStripLineLowerStart));
            }
        }


        public DateTime VerticalStripLineStart
        {
            get => _verticalStripLineStart;
            set
            {
                _verticalStripLineStart = value;
                OnPropertyChanged(nameof(VerticalStripLineStart));
            }
        }

        public double VerticalStripLineWidth
        {
            get => _verticalStripLineWidth;
            set
            {
                _verticalStripLineWidth = value;
                OnPropertyChanged(nameof(VerticalStripLineWidth));
            }
        }

        public double XAxisInterval
        {
            get => _xAxisInterval;
            set
            {
                _xAxisInterval = value;
                OnPropertyChanged(nameof(XAxisInterval));
            }
        }

        public string YAxisTitle
        {
            get => _yAxisTitle;
            set
            {
                _yAxisTitle = value;
                OnPropertyChanged(nameof(YAxisTitle));
            }
        }

        public SyncFusionChartViewModel()
        {
            // This is a running total: each initializer below adds 30 before the value is read, so
            // the Y values are 30, 60, 90, 120, 150 and 180 in list order.
            float tempYaxisvalue = 0;
            // The start point is one day back from local time. With current at 10:00, the X values
            // run 10:30, 11:00 and on to 13:00.
            DateTime current = DateTimeTool.GetLocalDateTime().AddDays(-1);

            DataPoints = new ObservableCollection<ChartDataModel>()
            {
                new ChartDataModel()
                {
                    XValue = current.AddMinutes(30),
                    YValue = tempYaxisvalue+=30
                },
                new ChartDataModel()
                {
                    XValue = current.AddMinutes(60),
                    YValue = tempYaxisvalue+=30
                },
                new ChartDataModel()
                {
                    XValue = current.AddMinutes(90),
                    YValue = tempYaxisvalue+=30
                },
                new ChartDataModel()
                {
                    XValue = current.AddMinutes(120),
                    YValue = tempYaxisvalue+=30
                },
                new ChartDataModel()
                {
                    XValue = current.AddMinutes(150),
                    YValue = tempYaxisvalue+=30
                },
                new ChartDataModel()
                {
                    XValue = current.AddMinutes(180),
                    YValue = tempYaxisvalue+=30
                },
            };

            // The horizontal strip starts, 60 and 40, sit inside the data's Y range of 30 to 180.
            HorizontalStripLineUpperStart = 60;
            HorizontalStripLineLowerStart = 40;

            // This aligns the vertical strip's start with the first data point's X value.
            VerticalStripLineStart = current.AddMinutes(30);
            VerticalStripLineWidth = 100;

            YAxisTitle = "y values for";

            // XAxisInterval is 30, the same number as the minutes between points.
            XAxisInterval = 30;


        }


    }
}
