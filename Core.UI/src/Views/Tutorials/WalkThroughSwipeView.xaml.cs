/*
 * Walkthrough page bound to WalkThroughSwipeViewModel and shown without a navigation bar.
 */
namespace Core.UI.Views.Tutorials
{
    using Core.UI.ViewModels.Tutorials;
    using Xamarin.Forms;

    public partial class WalkThroughSwipeView : ContentPage
    {
        public WalkThroughSwipeView()
        {
            this.InitializeComponent();

            this.BindingContext = new WalkThroughSwipeViewModel(this);

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
