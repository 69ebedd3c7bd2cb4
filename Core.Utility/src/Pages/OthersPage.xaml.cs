using Core.Utility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Utility.Pages
{
    public partial class OthersPage : ContentPage
    {
        public OthersPage()
        {
            InitializeComponent();

            this.BindingContext = new OthersViewModel(this);
        }
    }
}
