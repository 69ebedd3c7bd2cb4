/*
 * Builds a Syncfusion SfChart from the current state of a ChartGraphViewModel: a date-time primary
 * axis, a numerical secondary axis, optional vertical and horizontal strip lines, a main line
 * series and, when enabled, a second line series on its own right-hand axis. Axis ranges, titles,
 * colors and strip lines are copied from the view model as plain values at build time. RefreshView
 * must therefore run before GenerateChart, and picking up a new range or new thresholds needs a
 * newly built chart. Only the series item sources stay linked to the view model's collections.
 */
using Syncfusion.SfChart.XForms;
using System;
using Xamarin.Forms;
using Core.Utility.Services;

namespace Core.Utility.Chart
{
    /// <summary>
    /// Static class which process the generating sensor data chart.
    /// </summary>
    public static class ChartGenerator
    {
        /// <summary>
        /// Generating sensor data chart for each provided view model.
        /// </summary>
        /// <returns>The data chart.</returns>
        /// <param name="chartHeight">Chart height.</param>
        /// <param name="chartWidth">Chart width.</param>
        /// <param name="chartGraphViewModel">Chart view model.</param>
        public static SfChart GenerateChart(double chartHeight, double chartWidth, ChartGraphViewModel chartGraphViewModel)
        {
            //Chart setting
            var chart = new SfChart
            {
                HeightRequest = chartHeight,
                WidthRequest = chartWidth,
            };
            var dateTimeAxis = new DateTimeAxis
            {
                Name = "xAxis"
            };

            //Graph platform specific setting
            switch (Device.RuntimePlatform)
            {
                // Android keeps the chart at its requested width from the start edge, while iOS
                // lets it fill its parent; on any other platform the default layout options
                // remain.
                case Device.Android:
                    chart.HorizontalOptions = LayoutOptions.StartAndExpand;
                    chart.VerticalOptions = LayoutOptions.Center;
                    break;
                case Device.iOS:
                    chart.HorizontalOptions = LayoutOptions.FillAndExpand;
                    chart.VerticalOptions = LayoutOptions.FillAndExpand;
                    break;
            }

            //Primary axis setting
            dateTimeAxis.IntervalType = DateTimeIntervalType.Minutes;
            // Minor ticks are disabled both by count and by stroke width, and neither set of grid
            // lines is drawn on the time axis.
            dateTimeAxis.MinorTicksPerInterval = 0;
            dateTimeAxis.MinorTickStyle.StrokeWidth = 0;
            dateTimeAxis.ShowMinorGridLines = false;
            dateTimeAxis.ShowMajorGridLines = false;
            dateTimeAxis.Title.Text = StringService.GetLocalizedString("all_time");
            dateTimeAxis.Title.TextColor = Color.Black;
            dateTimeAxis.LabelStyle.LabelFormat = "hh:mm aa / MMM dd";
            dateTimeAxis.LabelCreated += (sender, e) =>
            {
                // Splits the finished label text at each slash and rejoins the parts with line
                // breaks, so a label like "A / B" shows as "A " above " B"; a label with no slash
                // stays on one line.
                var semiText = e.LabelContent.Split(new char[] { '/' });
                var wrapedText = String.Join("\n", semiText);
                e.LabelContent = wrapedText;
            };

            dateTimeAxis.LabelStyle.TextColor = Color.Black;

            //Vertical strip line setting
            if (chartGraphViewModel.IsVisibleVerticalStripLine)
            {
                // Only one strip line is added: it begins at VerticalStripLineStart, or at
                // DateTime's default value if none is set, and spans VerticalStripLineWidth
                // minutes.
                var dateTimeStripLineCollection = new DateTimeStripLineCollection();
                var dateTimeStripLine = new DateTimeStripLine
                {
                    Start = chartGraphViewModel.VerticalStripLineStart ?? default(DateTime),
                    WidthType = DateTimeComponent.Minutes,
                    Width = chartGraphViewModel.VerticalStripLineWidth,
                    StrokeColor = Color.Gray
                };
                dateTimeStripLineCollection.Add(dateTimeStripLine);
                dateTimeAxis.StripLines = dateTimeStripLineCollection;
            }

            chart.PrimaryAxis = dateTimeAxis;

            //Secondary axis setting
            var numericalAxis = new NumericalAxis
            {
                Name = "yAxis",
                Minimum = chartGraphViewModel.YAxisMinimum,
                Maximum = chartGraphViewModel.YAxisMaximum,
                Title =
                {
                    Text = chartGraphViewModel.YAxisTitleMain,
                    TextColor = GTColor.getLannelorBaseColor()
                },
                MajorGridLineStyle =
                {
                    StrokeWidth = Device.RuntimePlatform == Device.Android ? 2 : 1
                },
                LabelStyle =
                {
                    TextColor = Color.Black
                }
            };

            //Horizontal strip line setting
            var numericalStripLineCollection = new NumericalStripLineCollection();
            // An upper band is added only when the view model has an upper threshold; it starts at
            // that threshold and uses the same width, label alignment and ThresholdColor fill as
            // the lower band below.
            if (chartGraphViewModel.IsVisibleHorizontalStripLineUpperMain)
            {
                var numericalStripLine = new NumericalStripLine
                {
                    Start = chartGraphViewModel.HorizontalStripLineUpperStartMain,
                    Width = chartGraphViewModel.HorizontalStripLineWidthMain,
                    StrokeWidth = 0.2f,
                    Text = chartGraphViewModel.HorizontalStripLineUpperTextMain,
                    FillColor = chartGraphViewModel.ThresholdColor,
                    LabelStyle =
                    {
                        VerticalAlignment = ChartLabelAlignment.Center
                    }
                };
                numericalStripLineCollection.Add(numericalStripLine);
            }
            // Same as the upper band but for the lower threshold; both bands share
            // HorizontalStripLineWidthMain, which SetData sets through
            // SetHorizontalStripLineWidthMain when a lower threshold exists.
            if (chartGraphViewModel.IsVisibleHorizontalStripLineLowerMain)
            {
                var numericalStripLine = new NumericalStripLine
                {
                    Start = chartGraphViewModel.HorizontalStripLineLowerStartMain,
                    Width = chartGraphViewModel.HorizontalStripLineWidthMain,
                    StrokeWidth = 0.2f,
                    Text = chartGraphViewModel.HorizontalStripLineLowerTextMain,
                    FillColor = chartGraphViewModel.ThresholdColor,
                    LabelStyle =
                    {
                        VerticalAlignment = ChartLabelAlignment.Center
                    }
                };
                numericalStripLineCollection.Add(numericalStripLine);
            }
            // The collection is attached only if at least one band was added, leaving the axis's
            // own strip lines untouched when there are no thresholds.
            if (chartGraphViewModel.IsVisibleHorizontalStripLineUpperMain || chartGraphViewModel.IsVisibleHorizontalStripLineLowerMain)
            {
                numericalAxis.StripLines = numericalStripLineCollection;
            }

            chart.SecondaryAxis = numericalAxis;

            //Main data point setting
            var lineSeries = new LineSeries {
                ItemsSource = chartGraphViewModel.DataPointsMain,
                XBindingPath = "XValue",
                YBindingPath = "YValue",
                Color = chartGraphViewModel.MainSeriesColor,
                StrokeWidth = 1
            };
            // The binding paths name ChartDataModel's XValue and YValue properties as strings, so
            // renaming those properties means changing these strings; ItemsSource holds the view
            // model's collection instance, which SetData clears and refills rather than replaces.
            chart.Series.Add(lineSeries);

            //Secondary data point setting
            if (chartGraphViewModel.IsVisibleDataPointsSecondary)
            {
                // The second series gets its own axis on the opposite side with the same minimum
                // and maximum as the main axis, so both lines share one vertical range.
                var lineSeriesY2 = new LineSeries
                {
                    ItemsSource = chartGraphViewModel.DataPointsSecondary,
                    XBindingPath = "XValue",
                    YBindingPath = "YValue",
                    YAxis = new NumericalAxis
                    {
                        OpposedPosition = true,
                        Minimum = chartGraphViewModel.YAxisMinimum,
                        Maximum = chartGraphViewModel.YAxisMaximum,
                        Title =
                        {
                            Text = chartGraphViewModel.SecondaryYAxisTitle,
                            TextColor = chartGraphViewModel.SecondaryYAxisColor
                        },
                        MajorGridLineStyle =
                        {
                            StrokeWidth = Device.RuntimePlatform == Device.Android ? 2 : 1
                        },
                        LabelStyle =
                        {
                            TextColor = chartGraphViewModel.SecondaryYAxisColor
                        }
                    },
                    Color = chartGraphViewModel.SecondarySeriesColor,
                    StrokeWidth = 1
                };
                chart.Series.Add(lineSeriesY2);
            }
            return chart;
        }
    }
}
