/*
 * Tutorial page bound to a MoreInfoViewModel created with the page itself; the title is copied
 * once from HeaderText, so later changes to it do not update the title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Core.Utility;
using Core.UI.ViewModels.Tutorials;

namespace Core.UI.Views.Tutorials.Templates
{
    public partial class MoreInfo : ContentPage
    {
        MoreInfoViewModel vm;

        public MoreInfo()
        {
            InitializeComponent();

            vm = new MoreInfoViewModel(this);
            this.BindingContext = vm;

            this.Title = vm.HeaderText;
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
    }
}
