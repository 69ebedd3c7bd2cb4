/*
 * Builds a Xamarin.Forms application whose root is a navigation page. The page holds one
 * vertically centred welcome label. The start, sleep and resume lifecycle hooks do nothing.
 */
using Xamarin.Forms;

namespace Core.DAL.LanviNo
{
	public class App : Application
	{
		public App()
		{
			// The root page of your application
			MainPage = new NavigationPage(new ContentPage
			{
				Title = "Core.DAL.LanviNo",
				Content = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					Children = {
									new Label
									{
										HorizontalTextAlignment = TextAlignment.Center,
										Text = "Welcome to Xamarin Forms!"
									}
								}
				}
			});
		}

		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}
	}
}
