/*
 * Transfer of local (anonymous) projects into the signed-in company: tick projects, then move them.
 */
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
    public partial class MigrationPage : ContentPage
    {
        public MigrationPage()
        {
            InitializeComponent();
            BindingContext = new MigrationViewModel(this);
        }
    }
}
