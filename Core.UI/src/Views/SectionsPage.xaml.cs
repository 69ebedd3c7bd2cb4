/*
 * Loads a project by UUID through the UI data-access singleton and, if one is found, binds the
 * page to a sections view model that also supplies its title. If the lookup returns null, the page
 * stays unbound and navigates back when it appears.
 */
using System.Runtime.CompilerServices;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.ViewModels;
using Core.Utility.Pages;
using Xamarin.Forms;

using Core.Utility;
using Core.Utility.Services;

namespace Core.UI.Views
{
    public partial class SectionsPage : ListViewPage
    {
        private Project _project;

        /// <summary>
        /// Reloads the project by its UUID rather than keeping the passed instance.
        /// </summary>
        public SectionsPage(Project selectedProject)
            : this(selectedProject.UUID) 
        {
        }

        public SectionsPage(string uuid)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, string.Empty);


            DALServiceManager dalServiceManager = DALServiceManager.UISingleton();
            _project = dalServiceManager.GetProjectByUUID(uuid);

            if (_project != null)
            {
                SectionsViewModel vm = new SectionsViewModel(_project, this);
                Title = vm.HeaderText;
                BindingContext = vm;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null project here means the constructor's lookup failed.
            if (_project == null)
            {
                var navService = ServiceLocator.GetService<INavigationService>();
                navService.GoBack();
            }
        }
    }
}
