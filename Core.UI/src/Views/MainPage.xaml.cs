/*
 * The drawer page: the side menu (MasterPage) over a navigation of the active projects; menu pages
 * are pushed onto that navigation.
 */
using Xamarin.Forms;

namespace Core.UI.Views
{
    public partial class MainPage : FlyoutPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        public void OnToggleRequest()
        {
            IsPresented = !IsPresented;
        }
    }
}
