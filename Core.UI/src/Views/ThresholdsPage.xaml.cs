/*
 * Lists thresholds in an edit or selection mode. The mode is stored before InitializeValues, which
 * loads the XAML, creates the view model for this page and mode, binds it and takes the title from
 * it.
 */
using Core.DAL.DBModel;
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
	public partial class ThresholdsPage : ContentPage
	{
		#region Public Properties

		public ThresholdsViewModel ViewModel { get; private set; }
		/// <summary>
		/// Must be set before InitializeValues, because the view model is created from it.
		/// </summary>
		ThresholdsPageOpenType OpenPageFor { get; set; }

		#endregion

		#region Constructors

		public ThresholdsPage(ThresholdsPageOpenType openPageFor = ThresholdsPageOpenType.Edit)
		{
			OpenPageFor = openPageFor;
			InitializeValues();
		}

      public ThresholdsPage(NewSensorViewModel sensorViewModel, ThresholdsPageOpenType openPageFor = ThresholdsPageOpenType.Selection)
		{
			OpenPageFor = openPageFor;
			InitializeValues();
			// Assigned after InitializeValues, because ViewModel only exists once that call has
			// created it.
			ViewModel.SensorViewModel = sensorViewModel;
		}

		#endregion

		#region Private Methods

      private void InitializeValues()
      {
         InitializeComponent();

         // set page model
			ViewModel = new ThresholdsViewModel(this, OpenPageFor);
         BindingContext = ViewModel;

			// set header
			Title = ViewModel.HeaderText;
			NavigationPage.SetBackButtonTitle(this, string.Empty);
      }
		#endregion
	}
}
