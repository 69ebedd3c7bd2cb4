/*
 * Form to create a project, or to edit the one given: name, and address under the optional settings.
 */
namespace Core.UI.Views
{
    using Core.DAL.DBModel;
    using Core.UI.ViewModels;
    using Core.Utility.Pages;

    public partial class NewProjectPage : ModalContentPage
    {
        public NewProjectPage() : this(null)
        {
        }

        public NewProjectPage(Project project)
        {
            InitializeComponent();
            ViewModel = new NewProjectViewModel(project, this);
            BindingContext = ViewModel;
        }

        public NewProjectViewModel ViewModel { get; private set; }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.BackButtonPressed(this);
            return true;
        }
    }
}
