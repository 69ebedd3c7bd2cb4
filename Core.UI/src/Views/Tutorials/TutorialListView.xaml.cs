/*
 * Page listing tutorials from TutorialListViewModel, where selecting a text menu row runs that
 * row's command.
 */
namespace Core.UI.Views.Tutorials
{
    using Core.UI.ViewModels.Tutorials;
    using Core.Utility.Custom;
    using Xamarin.Forms;

    public partial class TutorialsListView : ContentPage
    {
        public TutorialsListView()
        {
            this.InitializeComponent();

            this.ViewModel = new TutorialListViewModel(this);
            this.BindingContext = this.ViewModel;

            this.Title = this.ViewModel.HeaderText;

            // An empty back-button title for pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        public TutorialListViewModel ViewModel { get; private set; }

        void MenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be picked again; the event that fires for
            // the null selection fails the type check and does nothing.
            if (e.SelectedItem is TextMenuItem)
            {
                (e.SelectedItem as TextMenuItem).Command.Execute(null);
                (sender as ListView).SelectedItem = null;
            }
        }
    }
}
