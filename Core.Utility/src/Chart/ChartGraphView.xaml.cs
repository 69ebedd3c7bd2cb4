/*
 * Builds the chart view around its view model. The constructor loads the XAML layout and sets the
 * view model as binding context, so the series data, axis range, label format, strip lines and
 * plot bands all come from it. It then applies colors and tooltip and trackball templates that
 * depend on the view model, and hands the zoom/pan behaviour back to it. A separate right-hand
 * axis for the secondary series is added only when that series is visible at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfChart.XForms;

using Core.Utility.Services;


namespace Core.Utility.Chart
{
    public partial class ChartGraphView : ContentView
    {
        public ChartGraphViewModel ViewModel
        {
            get;
            private set;
        }

        public ChartGraphView(ChartGraphViewModel viewModel)
        {
            // If loading the XAML throws, the exception is logged through Logger.Debug and
            // rethrown, so construction stops.
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                Logger.Debug(ex);
                throw;
            }

            ViewModel = viewModel;
            BindingContext = ViewModel;

            // Each x-axis label is split on '/' and rejoined with line breaks to stack its parts,
            // so a label "Jan/05" becomes "Jan" over "05"; labels without '/' are unchanged.
            xAxis.LabelCreated += (object sender, ChartAxisLabelEventArgs e) =>
            {
                var DateTimeString = e.LabelContent.Split('/');
                string formatDateTime = string.Join("\n", DateTimeString);
                e.LabelContent = formatDateTime;
            };

            // Each call to GenerateToolTipTemplate builds a separate DataTemplate, so tooltip and
            // trackball each get their own.
            dataSeriesMain.Color = ViewModel.MainSeriesColor;
            dataSeriesMain.TooltipTemplate = GenerateToolTipTemplate(ViewModel.MainSeriesColor);
            dataSeriesMain.TrackballLabelTemplate = GenerateToolTipTemplate(ViewModel.MainSeriesColor);

            // This overrides the XAML binding of the label color: only the EvraVel app uses the
            // main series color, and every other app uses gray.
            if (GlobleValues.App == AppType.EvraVel)
            {
                yAxis.LabelStyle.TextColor = ViewModel.MainSeriesColor;
            }
            else
            {
                yAxis.LabelStyle.TextColor = Color.Gray;
            }

            viewModel.ZoomPanGraphBehaviour = zoomPan;

            // Only on iOS is the chart handed to the registered IChartService to update its strip
            // lines.
            if (Device.RuntimePlatform == "iOS")
            {
                ServiceLocator.GetService<IChartService>().UpdateStripLines(Chart);
            }

            // This flag is read once here, so the extra axis and secondary templates exist only if
            // the secondary series is visible when the view is built.
            if (ViewModel.IsVisibleDataPointsSecondary)
            {
                var secondaryAxes = new NumericalAxis();

                // OpposedPosition puts this axis on the far side of the chart, and the secondary
                // series is scaled against it instead of the shared y-axis.
                secondaryAxes.OpposedPosition = true;
                dataSeriesSecondary.YAxis = secondaryAxes;
                secondaryAxes.LabelStyle.TextColor = ViewModel.SecondaryYAxisColor;
                secondaryAxes.Title.TextColor = ViewModel.SecondaryYAxisColor;
                secondaryAxes.Title.Text = ViewModel.SecondaryYAxisTitle;
                dataSeriesSecondary.TooltipTemplate = GenerateToolTipTemplate(ViewModel.SecondarySeriesColor);
                dataSeriesSecondary.TrackballLabelTemplate = GenerateToolTipTemplate(ViewModel.SecondarySeriesColor);
                //Bug fix for ios axies title crop issue
                secondaryAxes.LabelStyle.Font = Font.SystemFontOfSize(13, FontAttributes.Bold);
            }
        }

        /// <summary>
        /// The template shows OriginalYValue in bold, then Unit, then XValue formatted with "{0:MMM
        /// dd hh:mm tt}", all in the given color and bound to the data point. A point at 14:15 on 7
        /// March shows "Mar 07 02:15 PM".
        /// </summary>
        DataTemplate GenerateToolTipTemplate(Color tootlTipLabelColor)
        {

            return new DataTemplate(() =>
            {
                var mainStackLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var label1 = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = tootlTipLabelColor,
                    FontSize = 12
                };
                label1.SetBinding(Label.TextProperty, new Xamarin.Forms.Binding("OriginalYValue"));

                var label2 = new Label
                {
                    TextColor = tootlTipLabelColor,
                    FontSize = 12
                };
                label2.SetBinding(Label.TextProperty, new Xamarin.Forms.Binding("Unit"));

                var label3 = new Label
                {
                    TextColor = tootlTipLabelColor,
                    FontSize = 12
                };
                label3.SetBinding(Label.TextProperty, new Xamarin.Forms.Binding("XValue", stringFormat: "{0:MMM dd hh:mm tt}"));

                mainStackLayout.Children.Add(label1);
                mainStackLayout.Children.Add(label2);
                mainStackLayout.Children.Add(label3);
                return mainStackLayout;
            });
        }
    }
}
