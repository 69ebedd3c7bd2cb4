/*
 * Sign-in with a company cloud account (e-mail and password), with links to sign up and to reset
 * the password, and a way to go on without an account.
 */
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel(this);
        }
    }
}
