/*
 * Loads the dialog page markup and binds it to a dialog view model built with this page.
 */
using Core.Utility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Utility.Pages
{
    public partial class DialogPage : ContentPage
    {
        public DialogPage()
        {
            InitializeComponent();
            BindingContext = new DialogPageViewModel(this);
        }
    }
}
