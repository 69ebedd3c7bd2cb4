using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Core.Authentication.Model;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.Utility;
using Core.UI.ViewModels;
using Core.UI.ViewModels.Tutorials;
using Core.UI.Views;
using Core.UI.Views.Tutorials;
using Core.UI.Views.Tutorials.Templates;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using Newtonsoft.Json.Linq;
using StandIns;
using StandIns.Host;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>The shell's jobs from the head's start: walkthrough, producer, menu, login, logout, transfer, settings, about, help, contact.</summary>
    public class ShellJobTests
    {
        /// <summary>
        /// Upper bound for each Until wait.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        const string Northwind = "Northwind Ready-Mix";

        static string Text(string key) => StringService.GetLocalizedString(key);

        /// <summary>
        /// The binding context of the page shown now, cast to the expected view model; the cast
        /// throws if another page is visible.
        /// </summary>
        static TVm Vm<TVm>() where TVm : class => (TVm)HeadlessForms.VisiblePage.BindingContext;

        /// <summary>
        /// Fails with the given description if the condition does not hold within Wait.
        /// </summary>
        static void Until(Func<bool> condition, string what) => Assert.True(HeadlessForms.RunUntil(condition, Wait), what);

        /// <summary>
        /// Depth-first walk of an element and all its logical descendants, the element itself
        /// first; used to find labels, buttons and lists by text.
        /// </summary>
        static IEnumerable<Element> Tree(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Tree))
                yield return child;
        }

        /// <summary>
        /// Raises the button's Clicked handlers just as a tap would.
        /// </summary>
        static void Tap(Button button) => ((IButtonController)button).SendClicked();

        /// <summary>
        /// Only the first gesture recognizer is used, so the view's tap recognizer must be the
        /// first one in its list.
        /// </summary>
        static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

        /// <summary>
        /// Navigates back on the host's UI loop through the app's navigation service.
        /// </summary>
        static void Back() => HeadlessForms.Run(() => ServiceLocator.GetService<INavigationService>().GoBack());

        // Starts as a user who has seen the walkthrough (and, with a producer, chosen one): restarts once after setting it.
        static string StartPastWalkthrough(bool withProducer, string folder = null)
        {
            // A new folder unless the caller passes one, so a test can restart later on the same
            // data.
            folder = folder ?? Head.NewDataFolder();
            Head.Start(null, folder);
            // The first launch always opens the walkthrough, before the flags below are set.
            Head.Shown<WalkThroughSwipeView>();
            AppProperties.Instance().IsTutorialViewed = true;
            AppProperties.Instance().IsTermAndConditionAccepted = true;
            if (withProducer)
            {
                // The producer's phone and e-mail are the ones the contact-us test expects to be
                // dialed and written to.
                var producer = new Producer { Name = "Local Ready-Mix", PhoneNumber = "+1 555 0199", Email = "orders@local.test" };
                DALServiceManager.UISingleton().Add(producer);
                SelectedProducerManager.SelectedProducer = producer;
            }
            // Relaunch on the same folder so the app starts with the stored flags and producer.
            Head.Start(null, folder);
            return folder;
        }

        /// <summary>
        /// The side menu's view model, taken from the flyout of the main page.
        /// </summary>
        static MasterPageViewModel Menu() => (MasterPageViewModel)((MainPage)Application.Current.MainPage).Flyout.BindingContext;

        // The drawer's own toggle in the navigation bar: the side menu opens.
        static MasterPage OpenMenu()
        {
            ((MainPage)Application.Current.MainPage).IsPresented = true;
            // Setting IsPresented opens the drawer, and the menu page must then be shown.
            return Head.Shown<MasterPage>();
        }

        static void MenuItem(string key)
        {
            var menu = OpenMenu();
            // Opens the menu and selects the item whose title is the localized text of key; Single
            // throws if the title is missing or repeated.
            Tree(menu).OfType<ListView>().Single().SelectedItem = Menu().AllItems.Single(i => i.Title == Text(key));
        }

        static LoginViewModel OpenLogin()
        {
            // Login is reached from the main page's menu, so the app must be on the active
            // projects page first.
            Head.Shown<ActiveProjectsPage>();
            Tap(Tree(OpenMenu()).OfType<Button>().Single(b => b.Text == Text("side_bar_login")));
            Head.Shown<LoginPage>();
            // Lets pending work on the UI loop finish before the form is used.
            Head.Settle();
            return Vm<LoginViewModel>();
        }

        /// <summary>
        /// Fills the form and runs the login command; the caller waits for the outcome.
        /// </summary>
        static void Login(LoginViewModel login, string user, string password)
        {
            login.Username = user;
            login.Password = password;
            login.LoginCommand.Execute(null);
        }

        [Fact]
        public void WalkthroughTermsAcceptedLegalInfoShownAndTheEndLeadsToProducers()
        {
            Head.Start();
            var walkthrough = Head.Shown<WalkThroughSwipeView>();
            // The terms link in the walkthrough opens the legal page.
            var link = Tree(walkthrough).OfType<Label>().Single(l => l.Text == Text("tnc_hyperlinktext"));
            Tap(link);
            var legal = Head.Shown<LegalInfo>();
            Assert.Contains("Terms of use", ((LegalInfoViewModel)legal.BindingContext).legalText.Html);
            Back();
            Head.Shown<WalkThroughSwipeView>();

            Tap(Tree(walkthrough).OfType<Button>().Single(b => b.Text == Text("tnc_accept")));
            Assert.True(AppProperties.Instance().IsTermAndConditionAccepted);
            // Once accepted, the accept button is no longer in the walkthrough's tree.
            Assert.Empty(Tree(walkthrough).OfType<Button>().Where(b => b.Text == Text("tnc_accept")));

            var vm = (WalkThroughSwipeViewModel)walkthrough.BindingContext;
            var carousel = (CarouselView.FormsPlugin.Abstractions.CarouselViewControl)walkthrough.Content;
            // Moving the carousel to the last slide must move the view model's position with it.
            carousel.Position = vm.ItemsSource.Count - 1;
            Assert.Equal(vm.ItemsSource.Count - 1, vm.Position);
            // The last slide has exactly one visible button, and tapping it leads to the producer
            // page.
            Tap(Tree(vm.ItemsSource.Last()).OfType<Button>().Single(b => b.IsVisible));
            Head.Shown<ProducerPage>();
            Assert.True(AppProperties.Instance().IsTutorialViewed);
        }

        [Fact]
        public void ProducerFromTheCloudAndItsPlantsAreChosenAndThemeTheApp()
        {
            StartPastWalkthrough(false);
            Head.Shown<ProducerPage>();
            var producers = Vm<ProducersViewModel>();
            Until(() => producers.AllItems.Count == 2, "the seed's producers listed");
            // Continuing stays disabled until a producer is selected; the same holds on the plants
            // page below.
            Assert.False(producers.BottomButtonCommand.CanExecute(null));
            producers.SelectedItem = producers.AllItems.Single(c => c.DBEntity.Name == Northwind);
            producers.BottomButtonCommand.Execute(null);

            Head.Shown<PlantsPage>();
            var plants = Vm<PlantsViewModel>();
            // Northwind's plants in their listed order; the second one is chosen.
            Assert.Equal(new[] { "Hamilton - Harbor Plant", "Toronto - North Plant" }, plants.AllItems.Select(c => c.Title));
            Assert.False(plants.BottomButtonCommand.CanExecute(null));
            plants.SelectedItem = plants.AllItems[1];
            plants.BottomButtonCommand.Execute(null);

            Head.Shown<ActiveProjectsPage>();
            Assert.Equal(Northwind, SelectedProducerManager.SelectedProducer.Name);
            Assert.Equal(new[] { plants.AllItems[1].DBEntity.UUID }, SelectedProducerManager.SelectedPlantUUIDList);
            // The chosen producer sets the theme's background color and the menu's title.
            Assert.Equal(Color.FromHex("#F2F7F3"), ThemeManager.Current.BackgroundColor);
            Assert.Equal(Northwind, Menu().SidebarTitle);

            // Changing the producer: the same one chosen again shows its saved plant ticked.
            MenuItem("side_bar_changeproducer");
            Head.Shown<ProducerPage>();
            producers = Vm<ProducersViewModel>();
            Until(() => producers.AllItems.Any(c => c.IsChecked), "the chosen producer ticked");
            producers.SelectedItem = producers.AllItems.Single(c => c.IsChecked);
            producers.BottomButtonCommand.Execute(null);
            Head.Shown<PlantsPage>();
            plants = Vm<PlantsViewModel>();
            // The plant saved earlier is ticked again; picking the other one too makes two
            // selected plants.
            Assert.Equal(new[] { false, true }, plants.AllItems.Select(c => c.IsChecked));
            plants.SelectedItem = plants.AllItems[0];
            plants.BottomButtonCommand.Execute(null);
            Head.Shown<ActiveProjectsPage>();
            Assert.Equal(2, SelectedProducerManager.SelectedPlantUUIDList.Count);
            Head.Settle();

            // Each choice started at the splash again; the photo uploads' timer runs once: one pass (one reachability check) per 300 s.
            int Checks() => StandIn.Records.Count(r => r.StartsWith("Connectivity.IsRemoteReachable:"));
            var before = Checks();
            // After two choices the app has passed through the splash several times; advancing the
            // clock 300 s must cause exactly one reachability check, which shows that only one
            // upload timer is running.
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(300));
            Until(() => Checks() > before, "the upload pass");
            // No second check may appear within 2 s.
            Assert.False(HeadlessForms.RunUntil(() => Checks() > before + 1, TimeSpan.FromSeconds(2)), "a second upload pass");
        }

        [Fact]
        public void EachMenuItemOpensItsPage()
        {
            StartPastWalkthrough(true);
            Head.Shown<ActiveProjectsPage>();
            var pages = new (string key, Type page)[]
            {
                ("all_archived_project", typeof(ArchivedProjectsPage)), ("side_bar_sc_mix", typeof(SCMixesPage)),
                ("side_bar_changeproducer", typeof(ProducerPage)), ("all_settings", typeof(SettingPage)),
                ("side_bar_find_sensors", typeof(SensorsScanningPage)), ("all_help", typeof(TutorialsListView)), ("all_about", typeof(AboutPage)),
            };
            // Each menu item must open its page, and going back must return to the main page
            // before the next item is tried.
            foreach (var (key, page) in pages)
            {
                MenuItem(key);
                Until(() => page.IsInstanceOfType(HeadlessForms.VisiblePage), key + " opens " + page.Name);
                Back();
                Head.Shown<ActiveProjectsPage>();
            }
        }

        [Fact]
        public void LoginWithTheRightPasswordShowsTheUserAndSyncs()
        {
            StartPastWalkthrough(true);
            // Marked as already transferred, so a successful login goes to the main page and not
            // to the migration page.
            AppProperties.Instance().IsLoginTransferred = true;
            var login = OpenLogin();
            // The login button stays disabled with no fields filled and with only the username
            // filled.
            Assert.False(login.LoginCommand.CanExecute(null));
            login.Username = AuthTests.User;
            Assert.False(login.LoginCommand.CanExecute(null));

            Login(login, AuthTests.User, "wrong");
            // A wrong password shows the incorrect-password message and keeps the user on the
            // login form.
            Until(() => !string.IsNullOrEmpty(login.FailureMessage) && login.FailureMessageVisible, "the failure message shown");
            Assert.Equal(Text("login_password_incorrect"), login.FailureMessage);

            Login(login, AuthTests.User, AuthTests.Password);
            // A successful login passes through the splash before the main page.
            Head.Shown<SplashPage>();
            Head.Shown<ActiveProjectsPage>();
            Assert.True(Menu().IsLogoutVisible);
            Assert.Equal(AuthTests.User, Menu().UserName);
            Assert.Equal("Demo Concrete Co.", Menu().CompanyName);
            Assert.Contains(StandIn.Records, r => r.Contains(Text("login_success")));
            var token = "Bearer " + Account.Current.Token.AccessToken;
            // The first sync after login carries the new access token as a bearer token.
            Until(() => CloudStandIn.Requests().Any(r => (string)r["path"] == "/backend/api/lanvino/v2/sync/request/" && (string)r["authorization"] == token), "the first sync");
            Head.Settle();
        }

        [Fact]
        public void LoginFailuresMapToTheirMessages()
        {
            StartPastWalkthrough(true);
            var login = OpenLogin();
            var cases = new[]
            {
                ("nobody@lanvino.test", "login_fail"),
                ("nolanvino@lanvino.test", "login_company_lanvino_not_granted"),
                ("norole@lanvino.test", "login_user_lanvino_not_granted"),
            };
            foreach (var (user, message) in cases)
            {
                // Cleared before each attempt, so the wait below sees the new message and not the
                // previous one.
                login.FailureMessage = null;
                Login(login, user, AuthTests.Password);
                Until(() => login.FailureMessage != null, user + " refused");
                Assert.Equal(Text(message), login.FailureMessage);
            }
            // None of the refused users changes the account or leaves the login page.
            Assert.True(Account.Current.IsAnonymous);
            Assert.IsType<LoginPage>(HeadlessForms.VisiblePage);
        }

        [Fact]
        public void LoginCanBeSkippedAndItsWebLinksOpen()
        {
            StartPastWalkthrough(true);
            var login = OpenLogin();
            login.OpenSignUpPageCommand.Execute(null);
            // Sign-up opens a fixed link, and forgot-password opens the link stored in the app's
            // properties.
            Assert.Equal("https://www.signup.example/cloud-signup/", ((LoginWebLinksViewModel)Head.Shown<LoginWebLinks>().BindingContext).LoginWebLinks);
            Back();
            Head.Shown<LoginPage>();
            login.ForgotPasswordPageCommand.Execute(null);
            Assert.Equal(AppProperties.Instance().ForgotPasswordLink, ((LoginWebLinksViewModel)Head.Shown<LoginWebLinks>().BindingContext).LoginWebLinks);
            Back();
            Head.Shown<LoginPage>();

            // Skipping leaves the account anonymous and the menu offering login.
            login.SkipTapCommand.Execute(null);
            Head.Shown<ActiveProjectsPage>();
            Assert.True(Account.Current.IsAnonymous);
            Assert.True(Menu().IsLoginVisible);
        }

        /// <summary>
        /// Logs in straight to the main page; the transfer flag is set first so the migration page
        /// is skipped.
        /// </summary>
        static void LoginToMain(string user = AuthTests.User)
        {
            AppProperties.Instance().IsLoginTransferred = true;
            Login(OpenLogin(), user, AuthTests.Password);
            Head.Shown<SplashPage>();
            Head.Shown<ActiveProjectsPage>();
            Head.Settle();
        }

        static List<JObject> ServerProjects() => CloudStandIn.State()["Projects"].Values<JProperty>().Select(p => (JObject)p.Value["Json"]).ToList();

        [Fact]
        public void LogoutRemovesTheCompanysDataAndRestartsTheAnonymousSync()
        {
            StartPastWalkthrough(true);
            // Stored before login, so it belongs to no company and must survive the logout.
            DALServiceManager.UISingleton().Add(new Project { Name = "Own site" });
            LoginToMain();
            var dal = DALServiceManager.UISingleton();
            // Stored after login, so these carry the company's UUID and are removed on logout.
            dal.Add(new Project { Name = "Company site" });
            dal.Add(new ParameterThreshold { Name = "Company limits", TempLimitLower = 5 });
            var authed = "Bearer " + Account.Current.Token.AccessToken;

            Tap(Tree(OpenMenu()).OfType<Button>().Single(b => b.Text == Text("side_bar_logout")));
            var realm = Core.DAL.DBResourceManager.GetRealmInstance();
            // Waits until no project or threshold still has a company UUID.
            Until(() => !realm.All<Project>().ToList().Any(p => !string.IsNullOrEmpty(p.CompanyUUID)) && !realm.All<ParameterThreshold>().ToList().Any(t => !string.IsNullOrEmpty(t.CompanyUUID)), "the company's data removed");
            Assert.Contains(realm.All<Project>().ToList(), p => p.Name == "Own site");
            Assert.True(Account.Current.IsAnonymous);
            Assert.True(Menu().IsLoginVisible);
            Assert.Contains(StandIn.Records, r => r.Contains(Text("logout_success")));

            new HttpClient().DeleteAsync("http://127.0.0.1:8000/_standin/requests").Wait();
            // 61 s on the app's clock is enough for the periodic sync to run once.
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(61));
            // The anonymous sync must not reuse the logged-out bearer token, and it must have
            // received a response status.
            Until(() => CloudStandIn.Requests().Any(r => (string)r["path"] == "/backend/api/lanvino/v2/sync/request/" && (string)r["authorization"] != authed && r["status"] != null), "the anonymous periodic sync");
            Head.Settle();
        }

        [Fact]
        public void AnAccountWhoseSessionIsInvalidIsSentToLogin()
        {
            var folder = StartPastWalkthrough(true);
            LoginToMain();
            // Clearing the account's UUID and saving it leaves a stored session that is not valid.
            Account.Current.UUID = null;
            Account.Current.Save();

            // On restart the invalid session is dropped, the account becomes anonymous, and the
            // login page opens.
            Head.Start(null, folder);
            Head.Shown<LoginPage>();
            Assert.True(Account.Current.IsAnonymous);
        }

        [Fact]
        public void TransferCopiesTheTickedAnonymousProjectsIntoTheCompanyAndSyncPushesThem()
        {
            StartPastWalkthrough(true);
            var dal = DALServiceManager.UISingleton();
            // Two anonymous projects exist before login; without the transfer flag, the login
            // leads to the migration page.
            var bridge = new Project { Name = "Bridge" };
            dal.Add(bridge);
            dal.Add(new Project { Name = "Tunnel" });
            Login(OpenLogin(), AuthTests.User, AuthTests.Password);

            Head.Shown<MigrationPage>();
            var migration = Vm<MigrationViewModel>();
            Assert.Equal(new[] { "Bridge", "Tunnel" }, migration.AllItems.Select(c => c.DBEntity.Name).OrderBy(n => n));
            migration.SelectedItem = migration.AllItems.Single(c => c.DBEntity.Name == "Bridge");
            // Queues the answer false for the prompt that the transfer button shows.
            StandIn.Answer(false);
            migration.BottomButtonCommand.Execute(null);

            Head.Shown<ActiveProjectsPage>();
            // Running the command again must not copy Bridge a second time: one active Bridge
            // remains, keeping the original CreatedAt.
            migration.BottomButtonCommand.Execute(null);
            Assert.Single(dal.GetActiveProjects(), p => p.Name == "Bridge" && p.CreatedAt == bridge.CreatedAt);
            Assert.True(AppProperties.Instance().IsLoginTransferred);
            const string company = "5b0c3f3e-8d7a-4c8e-9a51-1f2d3c4b5a60";
            Until(() => ServerProjects().Any(p => (string)p["name"] == "Bridge" && (string)p["company_uuid"] == company), "the copy pushed into the company");
            Assert.DoesNotContain(ServerProjects(), p => (string)p["name"] == "Tunnel" && (string)p["company_uuid"] == company);
            Head.Settle();
        }

        [Fact]
        public void TransferFromAboutMovesTheTickedProjectIntoTheCompanyAndEndsOnMain()
        {
            StartPastWalkthrough(true);
            DALServiceManager.UISingleton().Add(new Project { Name = "Depot" });
            LoginToMain();
            MenuItem("all_about");
            ((AboutViewModel)Head.Shown<AboutPage>().BindingContext).TransferCommand.Execute(null);
            Head.Shown<MigrationPage>();
            var migration = Vm<MigrationViewModel>();
            migration.SelectedItem = migration.AllItems.Single(c => c.DBEntity.Name == "Depot");
            migration.BottomButtonCommand.Execute(null);

            Head.Shown<ActiveProjectsPage>();
            // The list reloads on its own after the transfer, so this waits for Depot to appear.
            Until(() => Vm<ActiveProjectsViewModel>().AllItems.Any(c => c.DBEntity.Name == "Depot"), "the transferred project listed");
            Head.Settle();
        }

        [Fact]
        public void SettingsSwitchUnitsAndScanningAndOpenThresholds()
        {
            StartPastWalkthrough(true);
            // A 10 to 30 °C threshold, shown in °F after the switch to imperial.
            DALServiceManager.UISingleton().Add(new ParameterThreshold { Name = "Winter", TempLimitLower = 10, TempLimitUpper = 30 });
            MenuItem("all_settings");
            var settings = Head.Shown<SettingPage>();
            var vm = (SettingViewModel)settings.BindingContext;
            var scanning = AppSettingValues.GetScanningType();
            // The second unit is imperial.
            vm.SelectedUnit = vm.Units[1];
            var table = (TableView)settings.Content;
            var cells = table.Root.SelectMany(section => section).ToList();
            ((ITableViewController)table).Model.RowSelected(cells.OfType<Core.Utility.Custom.SwitchCell>().Single());
            Assert.Equal(UnitType.Imperial, AppSettingValues.GetUnit());
            Assert.NotEqual(scanning, AppSettingValues.GetScanningType());

            ((ITableViewController)table).Model.RowSelected(cells.OfType<TextCell>().Single());
            Head.Shown<ThresholdsPage>();
            var cell = Vm<ThresholdsViewModel>().AllItems.Single();
            // 10 °C × 1.8 + 32 = 50 °F and 30 °C gives 86 °F; the subtitle shows them as the first
            // spans with the °F unit.
            Assert.Equal(new[] { "50", " - ", "86", " " + Text("all_f_uppercase") }, cell.Subtitle.Spans.Take(4).Select(span => span.Text));
        }

        [Fact]
        public void AboutShowsTheVersionAndLegalInfoAndItsMaintenanceMenuSwitchesTheEnvironment()
        {
            StartPastWalkthrough(true);
            MenuItem("all_about");
            var vm = (AboutViewModel)Head.Shown<AboutPage>().BindingContext;
            Assert.Equal(ServiceLocator.GetService<IAppInfo>().AppVersion, vm.Version);
            vm.LegalInfoTapCommand.Execute(null);
            Head.Shown<LegalInfo>();
            Back();
            Head.Shown<AboutPage>();
            vm.TransferCommand.Execute(null);
            Head.Shown<MigrationPage>();
            Back();
            Head.Shown<AboutPage>();

            // Queues the two answers for the prompts that the version tap opens, the second
            // choosing the Development environment.
            StandIn.Answer("6767", "Development");
            vm.AppVersionTapCommand.Execute(null);
            // Switching the environment restarts the app at the splash and then the walkthrough.
            Assert.Equal(Text("all_app_name_lanvino"), ((SplashPageViewModel)Head.Shown<SplashPage>().BindingContext).SplashScreenText);
            Assert.Equal("Development", AppProperties.Instance().Environment);
            Head.Shown<WalkThroughSwipeView>();
        }

        [Fact]
        public void TheEnvironmentCannotBeSwitchedWhileLoggedIn()
        {
            StartPastWalkthrough(true);
            LoginToMain();
            MenuItem("all_about");
            var vm = (AboutViewModel)Head.Shown<AboutPage>().BindingContext;
            // While logged in, the same answers lead to a refusal, and the environment stays
            // Local.
            StandIn.Answer("6767", "Testing");
            vm.AppVersionTapCommand.Execute(null);
            Until(() => StandIn.Records.Any(r => r.Contains("Please Logout before changing environment!")), "the refusal");
            Assert.Equal("Local", AppProperties.Instance().Environment);
            Assert.IsType<AboutPage>(HeadlessForms.VisiblePage);
        }

        [Fact]
        public void HelpTutorialsSwipeToTheirEndAndTheWalkthroughAndMoreInfoOpen()
        {
            StartPastWalkthrough(true);
            MenuItem("all_help");
            var help = Head.Shown<TutorialsListView>();
            var list = Tree(help).OfType<ListView>().Single();
            var items = help.ViewModel.AllItems.ToList();
            // Seven help entries: five tutorials, then the walkthrough, then the more-info page.
            Assert.Equal(7, items.Count);
            foreach (var item in items.Take(5))
            {
                list.SelectedItem = item;
                var tutorial = Head.Shown<TutorialSwipeView>();
                ((CarouselView.FormsPlugin.Abstractions.CarouselViewControl)tutorial.Content).Position = tutorial.ViewModel.ItemsSource.Count - 1;
                Tap(Tree(tutorial.ViewModel.ItemsSource.Last()).OfType<Button>().Single(b => b.IsVisible));
                Head.Shown<TutorialsListView>();
            }

            list.SelectedItem = items[5];
            var walkthrough = (WalkThroughSwipeViewModel)Head.Shown<WalkThroughSwipeView>().BindingContext;
            Tap(Tree(walkthrough.ItemsSource.Last()).OfType<Button>().Single(b => b.IsVisible));
            Head.Shown<TutorialsListView>();

            list.SelectedItem = items[6];
            // The last entry opens the more-info page with an http(s) FAQ link.
            Assert.StartsWith("http", ((MoreInfoViewModel)Head.Shown<MoreInfo>().BindingContext).FAQLink);
        }

        [Fact]
        public void ContactUsCallsOrEmailsTheProducer()
        {
            StartPastWalkthrough(true);
            Head.Shown<ActiveProjectsPage>();
            StandIn.Answer(true, Text("all_call"));
            MenuItem("all_contact_us");
            Until(() => StandIn.Records.Contains("Messaging.MakePhoneCall: +1 555 0199"), "the producer's number dialed");

            // The same with the e-mail choice; the record names the producer's address.
            StandIn.Answer(true, Text("all_email"));
            MenuItem("all_contact_us");
            Until(() => StandIn.Records.Any(r => r.StartsWith("Messaging.SendEmail: to orders@local.test")), "an e-mail to the producer");
        }

        [Fact]
        public void MenuItemsFollowTheAccountsPermissions()
        {
            var folder = StartPastWalkthrough(true);
            Head.Shown<ActiveProjectsPage>();
            // Read again on each call, because the menu is rebuilt after login and after the
            // restart.
            Func<bool> archived = () => Menu().AllItems.Any(i => i.Title == Text("all_archived_project"));
            Assert.True(archived());
            Assert.True(Menu().IsLoginVisible);

            LoginToMain();
            Assert.True(archived());
            Assert.True(Menu().IsLogoutVisible);
            // With the archive permission removed and saved, the restarted app hides the
            // archived-projects item but stays logged in.
            Account.Current.Permissions.Remove(PermissionType.ArchiveProject);
            Account.Current.Save();

            Head.Start(null, folder);
            Head.Shown<ActiveProjectsPage>();
            Assert.False(archived());
            Assert.True(Menu().IsLogoutVisible);
        }

        [Fact]
        public void AChosenProducerMissingFromTheDatabaseIsChosenAgain()
        {
            var folder = StartPastWalkthrough(true);
            Head.Shown<ActiveProjectsPage>();
            Head.Settle();
            var realm = Core.DAL.DBResourceManager.GetRealmInstance();
            // Deletes every producer from the store inside a Realm write transaction.
            using (var transaction = realm.BeginWrite())
            {
                realm.RemoveAll<Producer>();
                transaction.Commit();
            }

            // With the chosen producer no longer stored, the restart opens the producer page to
            // choose one again.
            Head.Start(null, folder);
            Head.Shown<ProducerPage>();
        }
    }
}
