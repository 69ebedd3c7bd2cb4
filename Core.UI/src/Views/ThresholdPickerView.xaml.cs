/*
 * A grid bound to a view model built from the given threshold; the binding context is set before
 * the XAML is loaded.
 */
using Core.DAL.DBModel;
using Core.UI.ViewModels;
using Xamarin.Forms;

namespace Core.UI.Views
{
	public partial class ThresholdPickerView : Grid
	{
        public ThresholdPickerViewModel ViewModel { get; private set; }

		public ThresholdPickerView (ParameterThreshold threshold)
		{
			// set page model
            ViewModel = new ThresholdPickerViewModel(threshold);
            BindingContext = ViewModel;

			InitializeComponent ();
		}

	}
}
