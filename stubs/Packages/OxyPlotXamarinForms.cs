// Stands in for OxyPlot.Xamarin.Forms: PlotView as a plain view holding its bindable OxyPlot PlotModel; nothing is drawn.
namespace OxyPlot.Xamarin.Forms
{
    using global::Xamarin.Forms;

    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}
