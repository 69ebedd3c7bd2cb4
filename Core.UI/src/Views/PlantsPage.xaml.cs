/*
 * Shows the plants of one producer: it loads its XAML, hands itself and the producer to a new view
 * model that becomes the binding context and supplies the title, and colors the hosting navigation
 * bar from the theme.
 */
using Core.DAL.DBModel;
using Core.UI.ViewModels;
using Core.Utility;
using Xamarin.Forms;

namespace Core.UI.Views
{
	public partial class PlantsPage : ContentPage
   {
      public PlantsPage(Producer producer)
		{
			InitializeComponent();

			// remove Back Button text
			NavigationPage.SetBackButtonTitle(this, string.Empty);

			PlantsViewModel viewModel = new PlantsViewModel(this, producer);
         BindingContext = viewModel;

			// set header
			Title = viewModel.HeaderText;
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

			// Only a NavigationPage parent has a bar to color; other parents are left as they are.
			if (Parent is NavigationPage)
			{
				NavigationPage parent = (Parent as NavigationPage);
				parent.BarBackgroundColor = ThemeManager.Current.BackgroundColor;
				parent.BarTextColor = ThemeManager.Current.TextColor;
			}
		}
   }
}
