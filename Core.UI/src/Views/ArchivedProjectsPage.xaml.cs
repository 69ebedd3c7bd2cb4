/*
 * The list of archived projects: search, pull-to-refresh, a row opens the project's sections (read-only),
 * its right icon the restore/delete menu.
 */
namespace Core.UI.Views
{
    using Core.UI.ViewModels;
    using Xamarin.Forms;

    public partial class ArchivedProjectsPage : ContentPage
    {
        public ArchivedProjectsPage()
        {
            InitializeComponent();
            BindingContext = new ArchivedProjectsViewModel(this);
        }
    }
}
