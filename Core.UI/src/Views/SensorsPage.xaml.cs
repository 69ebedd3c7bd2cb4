/*
 * A section's sensors with their live signal strength (the bar runs while scanning): a row opens the
 * sensor's data, its right icon the sensor menu, and the bottom button tags a new sensor.
 */
namespace Core.UI.Views
{
    using Core.DAL.DBModel;
    using Core.UI.ViewModels;
    using Core.Utility.Pages;
    using Xamarin.Forms;

    public partial class SensorsPage : ListViewPage
    {
        public SensorsPage(Section section)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            ViewModel = new SensorsViewModel(section, this, scanningBar);
            BindingContext = ViewModel;
        }

        public SensorsViewModel ViewModel { get; private set; }
    }
}
