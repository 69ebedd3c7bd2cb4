/*
 * Lists sensors found by a scan, optionally for one section. The section is stored before
 * InitializeValues, which loads the XAML and then creates the view model from the page, the
 * section and the scanning bar. A toolbar item runs the view model's sort, and two labels get the
 * platform's medium font size.
 */
using Core.DAL.DBModel;
using Core.UI.ViewModels;
using Core.Utility.Pages;
using Xamarin.Forms;

namespace Core.UI.Views
{
	public partial class SensorsScanningPage : ListViewPage
	{
		#region Private Properties

      /// <summary>
      /// Stays null unless a section is passed in; the view model receives it as given.
      /// </summary>
      private Section _section { get; set; }

		#endregion
		#region Public Properties
		public SensorsScanningViewModel ViewModel { get; private set; }

		#endregion
		#region Constructors
		public SensorsScanningPage()
		{
			// init page
			InitializeValues();
		}

		/// <summary>
		/// A call with no arguments binds to the parameterless constructor, so both paths can leave
		/// the section null.
		/// </summary>
		public SensorsScanningPage(Section section = null)
		{
         _section = section;
         // init page
			InitializeValues();
		}
		
		#endregion
		#region Private Methods
		private void InitializeValues()
		{
			InitializeComponent();

			// set page model
			ViewModel = new SensorsScanningViewModel(this, _section, sensorScanningBar);
			BindingContext = ViewModel;

         // set header
         Title = ViewModel.HeaderText;

			// remove Back Button text
			NavigationPage.SetBackButtonTitle(this, string.Empty);

			// add ToolBar sort item
         ToolbarItems.Add(new ToolbarItem
         {
				Text = Core.Utility.Services.StringService.GetLocalizedString("scan_sensor_sort"),            
				Command = new Command(ViewModel.SortList)
         });

         // set sensor label font sizes
         lblSensorName.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
         lblSensorStrength.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
		}

		#endregion
	}
}
