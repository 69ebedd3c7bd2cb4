/*
 * The content of the download popup, bound to its own view model.
 */
namespace Core.Utility.Popup
{
    using Xamarin.Forms;

    public partial class PopupDialogDownloadingView : ContentView
    {
        public PopupDialogDownloadingView()
        {
            InitializeComponent();
            BindingContext = ViewModel = new DowloadingPopupDialogViewModel();
        }

        public DowloadingPopupDialogViewModel ViewModel { get; }
    }
}
