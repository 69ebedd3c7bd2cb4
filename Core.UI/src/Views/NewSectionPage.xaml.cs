/*
 * Form to add a section to a project, or to edit a section: name, and comment and photo under the optional settings.
 * The photo sits in the page's ImagePickerView, which the view model resizes when a photo is picked or removed.
 */
namespace Core.UI.Views
{
    using Core.DAL.DBModel;
    using Core.UI.ViewModels;
    using Core.Utility.Pages;

    public partial class NewSectionPage : ModalContentPage
    {
        public NewSectionPage(Project project)
        {
            InitializeComponent();
            ViewModel = new NewSectionViewModel(this, imagePicker, project);
            BindingContext = ViewModel;
        }

        public NewSectionPage(Section section)
        {
            InitializeComponent();
            ViewModel = new NewSectionViewModel(this, imagePicker, section);
            BindingContext = ViewModel;
        }

        public NewSectionViewModel ViewModel { get; private set; }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.BackButtonPressed(this);
            return true;
        }
    }
}
