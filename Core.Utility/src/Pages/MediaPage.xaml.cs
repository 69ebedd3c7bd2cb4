/*
 * Loads the page markup and binds it to a media view model that is given the page itself.
 * TextAddImage is a private caption string.
 */
using Core.Utility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Utility.Pages
{
    public partial class MediaPage : ContentPage
    {
        string TextAddImage { get; set; } = "Photo Of Section's Location";
        public MediaPage()
        {
            InitializeComponent();
            BindingContext = new MediaPageViewModel(this);
        }
    }
}
