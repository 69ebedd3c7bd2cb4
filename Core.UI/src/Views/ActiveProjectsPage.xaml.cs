/*
 * The home list of active projects: search, pull-to-refresh, a row opens the project's sections,
 * its right icon the project menu, and the bottom button creates a project.
 */
namespace Core.UI.Views
{
    using Core.UI.ViewModels;
    using Xamarin.Forms;

    public partial class ActiveProjectsPage : ContentPage
    {
        public ActiveProjectsPage()
        {
            InitializeComponent();
            BindingContext = new ActiveProjectsViewModel(this);
        }
    }
}
