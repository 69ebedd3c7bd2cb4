/*
 * The photo tab of a sensor's data page: the sensor's photo, and a button that adds or replaces it.
 */
namespace Core.UI.Views.SensorPages
{
    using Core.UI.ViewModels;
    using Xamarin.Forms;

    public partial class SensorImageView : ContentView
    {
        public SensorImageView(SensorDataViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
