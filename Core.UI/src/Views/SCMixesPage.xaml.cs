/*
 * Hosts the SC mixes list in one of several open modes. Each constructor stores the mode first,
 * since InitializeValues builds the view model from it. The two selection constructors then attach
 * the caller's data or sensor view model to the page's view model.
 */
using Core.DAL.DBModel;
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
	public partial class SCMixesPage : ContentPage
	{
		#region Public Properties

		public SCMixesViewModel ViewModel { get; private set; }
		public SCMixesPageOpenType OpenPageFor { get; private set; }

		#endregion
		#region Constructors

		public SCMixesPage(SCMixesPageOpenType openPageFor = SCMixesPageOpenType.View)
		{
			OpenPageFor = openPageFor;
         // init page
			InitializeValues();
		}

		/// <summary>
		/// The data view model can only be attached after InitializeValues, because ViewModel is
		/// null until that call creates it.
		/// </summary>
		public SCMixesPage(SensorDataViewModel dataViewModel, SCMixesPageOpenType openPageFor = SCMixesPageOpenType.Selection)
		{
			OpenPageFor = openPageFor;
			InitializeValues();
			ViewModel.DataViewModel = dataViewModel;
		}


      public SCMixesPage(NewSensorViewModel sensorViewModel, SCMixesPageOpenType openPageFor = SCMixesPageOpenType.Selection)
		{
			OpenPageFor = openPageFor;
			InitializeValues();
			ViewModel.SensorViewModel = sensorViewModel;
		}
		
		#endregion

		#region Private Methods
		/// <summary>
		/// Called by every constructor after OpenPageFor is set; each call makes a new view model
		/// and rebinds the page to it.
		/// </summary>
		private void InitializeValues()
		{
			// remove Back Button text
         NavigationPage.SetBackButtonTitle(this, string.Empty);
         InitializeComponent();

			// set page model
			ViewModel = new SCMixesViewModel(this, OpenPageFor);
			BindingContext = ViewModel;

         // set header
         Title = ViewModel.HeaderText;
		}

		#endregion
	}
}
