/*
 * Registers every navigable page with the shared INavigationService, mapping each string key to a
 * page type. The keys are the names other code passes when navigating, as
 * AppMessageSubscriptionCenter does with "Login" when it makes the login page the root after an
 * invalid token. Adding a page means adding one Configure line here with a key that is not already
 * used.
 */
using Core.UI.Views;
using Core.UI.Views.SensorPages;
using Core.UI.Views.Tutorials;
using Core.Utility;
using Core.Utility.Custom.ImagePicker;
using Core.Utility.Services;

namespace Core.UI.Utility
{
    public class ConfigureNavigationPages
    {
        /// <summary>
        /// Each call fetches the service from ServiceLocator again, so every registration goes to
        /// whatever instance the locator returns at that moment. Twenty-seven pages are registered
        /// in all.
        /// </summary>
        public static void ConfigureNavigation()
        {
            ServiceLocator.GetService<INavigationService>().Configure("SensorData", typeof(SensorDataPage));

            ServiceLocator.GetService<INavigationService>().Configure("About", typeof(AboutPage));

            ServiceLocator.GetService<INavigationService>().Configure("ActiveProjects", typeof(ActiveProjectsPage));

            ServiceLocator.GetService<INavigationService>().Configure("ArchivedProjects", typeof(ArchivedProjectsPage));

            ServiceLocator.GetService<INavigationService>().Configure("LegalInfo", typeof(LegalInfo));

            ServiceLocator.GetService<INavigationService>().Configure("Login", typeof(LoginPage));

            ServiceLocator.GetService<INavigationService>().Configure("LoginWebLinks", typeof(LoginWebLinks));

            ServiceLocator.GetService<INavigationService>().Configure("Main", typeof(MainPage));

            ServiceLocator.GetService<INavigationService>().Configure("Master", typeof(MasterPage));

            ServiceLocator.GetService<INavigationService>().Configure("Migration", typeof(MigrationPage));

            ServiceLocator.GetService<INavigationService>().Configure("Plants", typeof(PlantsPage));

            // Several keys differ from their type names: Producers opens ProducerPage, Settings
            // opens SettingPage, NewMaturityCalibration opens NewMixPage and NewSensor opens
            // NewSensorTestingPage. Search by key rather than by class name.
            ServiceLocator.GetService<INavigationService>().Configure("Producers", typeof(ProducerPage));

            ServiceLocator.GetService<INavigationService>().Configure("SCMixes", typeof(SCMixesPage));

            ServiceLocator.GetService<INavigationService>().Configure("Sections", typeof(SectionsPage));

            ServiceLocator.GetService<INavigationService>().Configure("Sensors", typeof(SensorsPage));

            ServiceLocator.GetService<INavigationService>().Configure("SensorsScanning", typeof(SensorsScanningPage));

            ServiceLocator.GetService<INavigationService>().Configure("Settings", typeof(SettingPage));

            ServiceLocator.GetService<INavigationService>().Configure("Splash", typeof(SplashPage));

            ServiceLocator.GetService<INavigationService>().Configure("Thresholds", typeof(ThresholdsPage));

            ServiceLocator.GetService<INavigationService>().Configure("NewMaturityCalibration", typeof(NewMixPage));

            ServiceLocator.GetService<INavigationService>().Configure("NewProject", typeof(NewProjectPage));

            ServiceLocator.GetService<INavigationService>().Configure("NewSection", typeof(NewSectionPage));

            ServiceLocator.GetService<INavigationService>().Configure("NewSensor", typeof(NewSensorTestingPage));

            ServiceLocator.GetService<INavigationService>().Configure("NewThreshold", typeof(NewThresholdPage));

            // The key's casing differs from the type name WalkThroughSwipeView.
            ServiceLocator.GetService<INavigationService>().Configure("WalkthroughSwipeView", typeof(WalkThroughSwipeView));

            // ImagePage comes from the image-picker namespace rather than from the page
            // namespaces.
            ServiceLocator.GetService<INavigationService>().Configure("Image", typeof(ImagePage));

            ServiceLocator.GetService<INavigationService>().Configure("TutorialsListView", typeof(TutorialsListView));
        }
    }
}
