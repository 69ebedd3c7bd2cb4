/*
 * Sensor detail view for the carousel; its bindings resolve against the SensorDetailViewModel
 * passed in, which is set after the markup loads.
 */
using Xamarin.Forms;
using Core.UI.ViewModels.SensorDataPageViewModels;

namespace Core.UI.Views.SensorPages
{
    public partial class SensorDetailView : ContentView
    {
        public SensorDetailView(SensorDetailViewModel viewModel)
        {
            InitializeComponent ();
            this.BindingContext = viewModel;
        }
    }
}
