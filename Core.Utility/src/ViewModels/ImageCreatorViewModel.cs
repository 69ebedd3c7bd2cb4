/*
 * Backs the image-creator page. It builds a fixed sample line chart as Model for display on
 * screen, and a command renders a second, identical chart to an image. The host page is captured
 * at construction, and its Disappearing event clears the rendered image, so CreatedImage holds a
 * value only between a command run and the page being hidden. CreatedImage raises a change
 * notification on every set, including null.
 */
using System;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using System.Windows.Input;
using Core.Utility.Custom;
using Xamarin.Forms;

namespace Core.Utility.ViewModels
{
    public class ImageCreatorViewModel : ImpNotifyPropertyChangedBase
    {
        private ContentPage _hostPage;
        private ImageSource _createdImage;

        public ICommand CreateImageCommand { get; private set; }
        public PlotView TestPlotView { get; internal set; }

        public ImageCreatorViewModel(ContentPage page)
        {
            _hostPage = page;

            var plotModel = new PlotModel { Title = "Hello Windows 10" };
            plotModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom });
            plotModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Left });
            var lineSeries = new LineSeries
            {
                Title = "LineSeries",
                MarkerType = MarkerType.Circle
            };
            lineSeries.Points.Add(new DataPoint(0.0, 0.0));
            lineSeries.Points.Add(new DataPoint(10.0, 18.0));
            lineSeries.Points.Add(new DataPoint(20.0, 12.0));
            lineSeries.Points.Add(new DataPoint(30.0, 8.0));
            lineSeries.Points.Add(new DataPoint(40.0, 15.0));
            plotModel.Series.Add(lineSeries);

            this.Model = plotModel;

            page.Appearing += (sender, e) =>
            {

            };
            page.Disappearing += (sender, e) =>
            {
                // This runs every time the page is hidden, not only when it is popped, so the
                // image is also dropped when another page is pushed on top.
                this.CreatedImage = null;
            };

           
            // A new PlotModel is built here instead of reusing Model because an OxyPlot model can
            // be attached to only one PlotView at a time. The off-screen view is sized 500 by 300
            // to match the size passed to the renderer.
            this.CreateImageCommand = new Command(async (obj) =>
            {
                var plotModelCreated = new PlotModel { Title = "Hello Windows 10" };
                plotModelCreated.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom });
                plotModelCreated.Axes.Add(new LinearAxis() { Position = AxisPosition.Left });
                var lineSeriesCreated = new LineSeries
                {
                    Title = "LineSeries",
                    MarkerType = MarkerType.Circle
                };
                lineSeriesCreated.Points.Add(new DataPoint(0.0, 0.0));
                lineSeriesCreated.Points.Add(new DataPoint(10.0, 18.0));
                lineSeriesCreated.Points.Add(new DataPoint(20.0, 12.0));
                lineSeriesCreated.Points.Add(new DataPoint(30.0, 8.0));
                lineSeriesCreated.Points.Add(new DataPoint(40.0, 15.0));
                plotModelCreated.Series.Add(lineSeriesCreated);
                var testPlot = new PlotView();
                testPlot.WidthRequest = 500;
                testPlot.HeightRequest = 300;
                testPlot.Model = plotModelCreated;

                // The command's delegate returns to its caller before this render completes, and
                // CreatedImage is set only once the awaited result arrives.
                var imageData = await ImageCreator.CreateImageAsync(testPlot,500,300);
                this.CreatedImage = imageData;
            });
        }

        public ImageSource CreatedImage
        {
            get => _createdImage;
            set
            {
                _createdImage = value;
                OnPropertyChanged(nameof(CreatedImage));
            }
        }

        public PlotModel Model { get; private set; }
        public StackLayout TestLayout { get; internal set; }
    }
}
