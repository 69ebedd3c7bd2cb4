/*
 * About the app: description, version (a tap opens the maintenance menu), legal information,
 * transfer of local projects, copyright.
 */
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            BindingContext = new AboutViewModel(this);
        }
    }
}
