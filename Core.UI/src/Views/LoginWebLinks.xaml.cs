/*
 * Shows a web page of the sign-in flow (sign up, forgot password).
 */
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
    public partial class LoginWebLinks : ContentPage
    {
        public LoginWebLinks(string link)
        {
            InitializeComponent();
            BindingContext = new LoginWebLinksViewModel(link);
        }
    }
}
