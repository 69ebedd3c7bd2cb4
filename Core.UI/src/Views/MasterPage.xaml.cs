/*
 * The side menu: header with the producer and the signed-in user, log in / log out, and the menu
 * entries; choosing an entry closes the drawer and runs the entry's command.
 */
using Core.UI.ViewModels;
using Core.Utility.Custom;
using Xamarin.Forms;

namespace Core.UI.Views
{
    public partial class MasterPage : ContentPage
    {
        public MasterPage()
        {
            InitializeComponent();
            BindingContext = new MasterPageViewModel(this);
        }

        private void MenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is TextMenuItem item)
            {
                ((ListView)sender).SelectedItem = null;
                if (Parent is MainPage main)
                {
                    main.IsPresented = false;
                }
                item.Command?.Execute(null);
            }
        }
    }
}
