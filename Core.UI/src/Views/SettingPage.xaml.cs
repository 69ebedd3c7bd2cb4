/*
 * Shows the settings list bound to a SettingViewModel. Failures while loading the XAML are logged
 * and construction goes on. For the Beta, Beta2 and Free app types the switch cell is removed from
 * the settings section. Taps and list selections are forwarded to commands or the toggle state on
 * the view model.
 */
using System;

using Xamarin.Forms;

using Core.Utility;
using Core.UI.ViewModels;
using Core.Utility.Custom;
using Core.Utility.Pages;

namespace Core.UI.Views
{
	public partial class SettingPage : ContentPage
	{

		private SettingViewModel ViewModel { get; set; }

		#region ctor
		public SettingPage()
		{
			// An exception from InitializeComponent is only logged, so the view model and title
			// are still set up afterwards.
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				Logger.Debug(ex);
			}
			ViewModel = new SettingViewModel(this);
			BindingContext = ViewModel;

			// set header
			Title = ViewModel.HeaderText;
			NavigationPage.SetBackButtonTitle(this, string.Empty);

			// These three app types never show the switch cell; other app types keep it.
			if(GlobleValues.App == AppType.Beta || GlobleValues.App == AppType.Beta2 || GlobleValues.App == AppType.Free)
			{
				SettingsSection.Remove(switchCell); // Remove switch cell
			}
		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// Non-TextMenuItem selections are ignored; a TextMenuItem's command runs with a null
		/// parameter.
		/// </summary>
		private void MenuItemSelected(object sender, SelectedItemChangedEventArgs e)
		{

			if (e.SelectedItem is TextMenuItem)
			{
				(e.SelectedItem as TextMenuItem).Command.Execute(null);
				(sender as ListView).SelectedItem = null;
			}
		}

		private void Handle_Tapped_ParameterThreshold(object sender, EventArgs e)
		{
			ViewModel.ThresholdTapCommand.Execute(null);
		}

		/// <summary>
		/// Flips the bound flag, so a tap on the row toggles the switch state through the view
		/// model.
		/// </summary>
		private void Handle_Tapped(object sender, EventArgs e)
		{
			ViewModel.IsToggled = !ViewModel.IsToggled;
		}
		#endregion
	}
}
