/*
 * Form to define a threshold, or to edit the one given: name, temperature range, and the humidity
 * (or strength) limit, each limit switched on by its check row. Opened from the thresholds list,
 * that list's view model gets the saved threshold (applied to a sensor when picking one).
 */
namespace Core.UI.Views
{
    using Core.DAL.DBModel;
    using Core.UI.ViewModels;
    using Core.Utility.Pages;

    public partial class NewThresholdPage : ModalContentPage
    {
        public NewThresholdPage(ParameterThreshold threshold)
        {
            InitializeComponent();
            ViewModel = new NewThresholdViewModel(threshold, this);
            BindingContext = ViewModel;
        }

        public NewThresholdPage(ThresholdsViewModel thresholdsViewModel, ParameterThreshold threshold) : this(threshold)
        {
            ViewModel.ThresholdsVM = thresholdsViewModel;
        }

        public NewThresholdViewModel ViewModel { get; private set; }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.BackButtonPressed(this);
            return true;
        }
    }
}
