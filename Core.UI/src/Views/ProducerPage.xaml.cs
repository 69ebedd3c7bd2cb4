/*
 * Shows the producers list: the page passes itself to a new view model, binds to it, takes its
 * title from it, and colors the hosting navigation bar from the current theme.
 */
using Core.UI.ViewModels;
using Core.Utility;
using Xamarin.Forms;

namespace Core.UI.Views
{
	public partial class ProducerPage : ContentPage
	{
		public ProducerPage()
		{
			InitializeComponent();


			// remove Back Button text
			NavigationPage.SetBackButtonTitle(this, string.Empty);

            ProducersViewModel viewModel = new ProducersViewModel(this);
			BindingContext = viewModel;

			// set header
			Title = viewModel.HeaderText;
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

			// Checked on every parent change, so the theme colors also apply when the page is
			// moved into a navigation stack later.
			if (Parent is NavigationPage)
			{
				NavigationPage parent = (Parent as NavigationPage);
				parent.BarBackgroundColor = ThemeManager.Current.BackgroundColor;
				parent.BarTextColor = ThemeManager.Current.TextColor;
			}
		}
	}
}
