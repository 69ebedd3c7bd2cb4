/*
 * Creates the image-creator view model with this page and passes it the named plot view and
 * layout, which exist only after InitializeComponent. It then binds the view model and shows a
 * back button.
 */
using Core.Utility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Utility.Pages
{
    public partial class ImageCreatorPage : ContentPage
    {
        public ImageCreatorPage()
        {
            InitializeComponent();

            var vm = new ImageCreatorViewModel(this);
            vm.TestPlotView = this.pv;
            vm.TestLayout = this.lt;
            this.BindingContext = vm;

            NavigationPage.SetHasBackButton(this, true);
        }
    }
}
