using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.Utility;
using Core.UI.ViewModels;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Properties;
using Core.Utility.Services;
using LanviNo.Headless;
using Newtonsoft.Json.Linq;
using StandIns;
using StandIns.Host;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>The project and section jobs from the head's start: lists, create and edit, archive, delete, share, import.</summary>
    public class ProjectJobTests
    {
        /// <summary>
        /// Upper bound for each RunUntil poll; a condition still false after it makes the wrapping
        /// assertion fail.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// UUID of the producer Setup selects; it is looked up in the database filled by the
        /// producer sync just before.
        /// </summary>
        const string Producer = "b1000000-0000-4000-8000-000000000001";

        /// <summary>
        /// Read anew on each use, so after a restart it yields the manager of the current start,
        /// since ResetProcessState clears the earlier instance.
        /// </summary>
        static DALServiceManager Dal => DALServiceManager.UISingleton();

        // Takes a new data folder past the tutorial with a producer chosen and, if asked, the company user signed in.
        static string Setup(bool login = false)
        {
            var folder = Head.NewDataFolder();
            Head.Start(null, folder);
            AppProperties.Instance().IsTutorialViewed = true;
            AppProperties.Instance().IsLoginTransferred = true;
            // Runs the producer sync on the main loop and waits for it, so the producer table is
            // filled before the lookup on the next line.
            HeadlessForms.Run(() => CloudServiceManager.Current.SyncProducerAsync(null, CloudServiceManager.SyncProducerScope.All));
            SelectedProducerManager.SelectedProducer = Dal.GetProducerByUUID(Producer);
            if (login)
            {
                var service = ServiceLocator.GetService<ICloudAuthenticationServiceManager>();
                HeadlessForms.Run(() => service.LanviNoLoginAsync(new Account(AccountType.Cloudbased) { UserName = AuthTests.User, Password = AuthTests.Password }));
            }
            // Returns the folder, not the app: callers restart in it through StartMain, which
            // stands for a relaunch over the same data.
            return folder;
        }

        // Head.Start (with the head's link option), on the projects list.
        static ActiveProjectsViewModel StartMain(string folder = null, bool login = false, string link = null)
        {
            // Without a folder, Setup makes the first start and this is the second in the same
            // folder; Head.Start settles the first start's requests before it.
            Head.Start(null, folder ?? Setup(login), link);
            // Fails with the name of the page that is shown instead if the projects page does not
            // appear within 10 s.
            return (ActiveProjectsViewModel)Head.Shown<ActiveProjectsPage>().BindingContext;
        }

        static void Back() => ServiceLocator.GetService<INavigationService>().GoBack();

        /// <summary>
        /// Polls because rows reach the list asynchronously; returns false instead of throwing, so
        /// callers wrap it in Assert.True.
        /// </summary>
        static bool Shows(ActiveProjectsViewModel list, string title) => HeadlessForms.RunUntil(() => list.AllItems.Any(c => c.Title == title), Wait);

        /// <summary>
        /// Matched by UUID rather than title; null once the project has left the list, which the
        /// delete test waits for.
        /// </summary>
        static Core.UI.Models.ProjectCell Cell(ActiveProjectsViewModel list, Project project) => list.AllItems.SingleOrDefault(c => c.DBEntity.UUID == project.UUID);

        static bool Recorded(string line) => HeadlessForms.RunUntil(() => StandIn.Records.Contains(line), Wait);

        // Taps a row's right icon and picks the menu entry, then answers the confirmation with yes.
        static void Confirmed(IGridCellWithLeftRightImagesAndTwoTitlesItemHost list, object cell, string entry)
        {
            // Queued before the tap because the menu and its confirmation are asked during
            // OnRightImageTapped.
            StandIn.Answer(entry, true);
            list.OnRightImageTapped(cell);
        }

        // Edits are stamped in whole seconds, and the sync takes an equal stamp for "already synced".
        static void NextSecond(long stamp)
        {
            // With a stamp of 1000 this returns once the clock reads 1001, so the next save gets a
            // later stamp and the sync sends it.
            while (DateTimeTool.GetUTCDateTimeStampInSecond() <= stamp)
                Thread.Sleep(20);
        }

        static JObject ServerProject(string uuid)
        {
            // The null-conditional yields null for a project the server has not received, which
            // OnServer treats as not yet there.
            return (JObject)CloudStandIn.State()["Projects"][uuid]?["Json"];
        }

        static bool OnServer(string uuid, Func<JObject, bool> condition)
        {
            return HeadlessForms.RunUntil(() =>
            {
                Thread.Sleep(50);
                var json = ServerProject(uuid);
                return json != null && condition(json);
            }, Wait);
        }

        [Fact]
        public void ActiveProjectsListSearchesGetsTheDemoOnceAndRefreshSyncs()
        {
            var folder = Setup();
            var list = StartMain(folder);
            // The first start imports the demo project, so with the two added below an empty
            // search shows three rows.
            Assert.True(HeadlessForms.RunUntil(() => list.AllItems.Any(c => c.DBEntity.IsDemo), Wait));
            var bridge = new Project { Name = "Bridge" };
            Dal.Add(bridge);
            Dal.Add(new Project { Name = "Tunnel" });
            Assert.True(Shows(list, "Tunnel"));

            // "bri" matches only "Bridge", so the search ignores case.
            list.SearchText = "bri";
            Assert.Equal(new[] { "Bridge" }, list.AllItems.Select(c => c.Title));
            list.SearchText = "zzz";
            // No match empties the list and sets the empty-search flag.
            Assert.True(list.AllItems.Count == 0 && list.IsSearchEmptyList);
            list.SearchText = "";
            Assert.True(list.AllItems.Count == 3 && !list.IsSearchEmptyList);

            // Refresh starts a sync; once IsRefreshing drops, the server must already hold Bridge
            // under its UUID.
            list.RefreshCommand.Execute(null);
            Assert.True(HeadlessForms.RunUntil(() => !list.IsRefreshing, Wait));
            Assert.Equal("Bridge", (string)ServerProject(bridge.UUID)["name"]);

            // The demo project, deleted here, is not imported again by the next start.
            Dal.MarkDeleted(list.AllItems.Single(c => c.DBEntity.IsDemo).DBEntity);
            list = StartMain(folder);
            // Two seconds instead of Wait: the condition is expected never to hold, and the full
            // wait would only slow the test.
            Assert.False(HeadlessForms.RunUntil(() => list.AllItems.Any(c => c.DBEntity.IsDemo), TimeSpan.FromSeconds(2)));
            // Sorted because the list's order is not what is checked here.
            Assert.Equal(new[] { "Bridge", "Tunnel" }, list.AllItems.Select(c => c.Title).OrderBy(t => t));
        }

        [Fact]
        public void ACreatedProjectBelongsToTheUserOpensItsSectionsAndItsEditIsSynced()
        {
            var list = StartMain(login: true);
            list.BottomButtonCommand.Execute(null);
            var form = Head.Shown<NewProjectPage>().ViewModel;
            // The save button stays disabled until the form has a name.
            Assert.False(form.BottomButtonCommand.CanExecute(null));
            form.Name = "Bridge";
            form.BottomButtonCommand.Execute(null);

            // Saving a new project goes straight to its sections page, titled with the name.
            Assert.StartsWith("Bridge", Head.Shown<SectionsPage>().Title);
            var project = Dal.GetProjectByUUID(form.Entity.UUID);
            // A signed-in creation stamps the user's company and user UUID and leaves the address
            // empty.
            Assert.Equal((Account.Current.CompanyUUID, Account.Current.UUID, null), (project.CompanyUUID, project.PlatformUserUUIDs, project.LocationAddress));

            Back();
            Head.Shown<ActiveProjectsPage>();
            // Only the menu entry is queued: an edit asks for no confirmation.
            StandIn.Answer("Edit");
            list.OnRightImageTapped(Cell(list, project));
            form = Head.Shown<NewProjectPage>().ViewModel;
            form.Address = "1 Main St";
            // Without it, a save in the creation's second would carry an equal stamp and the sync
            // would skip it as already synced.
            NextSecond(project.EditedAt);
            form.BottomButtonCommand.Execute(null);

            Head.Shown<ActiveProjectsPage>();
            // The project read before the edit shows the saved address.
            Assert.Equal("1 Main St", project.LocationAddress);
            // The sync an edit asks for waits for the one the creation started (5 s).
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(5));
            Assert.True(OnServer(project.UUID, json => (string)json["location_address"] == "1 Main St"));
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void ACompanyUsersListHoldsOnlyTheCompanysProjectsThatNameThem()
        {
            var list = StartMain(login: true);
            var colleague = new Account(AccountType.Authed) { CompanyUUID = Account.Current.CompanyUUID, UUID = Guid.NewGuid().ToString() };
            // The third argument is the account the project is added for: a colleague in the same
            // company with another user UUID.
            Dal.Add(new Project { Name = "Colleague's" }, true, colleague);
            Dal.Add(new Project { Name = "Device's" }, true, new Account(AccountType.Anonymous));
            Dal.Add(new Project { Name = "Ours" });

            // Waits for "Ours" first, so the other two have had the same time to appear before
            // their absence is checked.
            Assert.True(Shows(list, "Ours"));
            Assert.DoesNotContain(list.AllItems, c => c.Title == "Colleague's" || c.Title == "Device's");
        }

        static void Menu(string title)
        {
            // The main page may be wrapped in a NavigationPage; the menu hangs off the MainPage at
            // its root.
            var root = Application.Current.MainPage is NavigationPage navigation ? navigation.RootPage : Application.Current.MainPage;
            var menu = (MasterPageViewModel)((MainPage)root).Flyout.BindingContext;
            // Single throws if no entry, or more than one, has the title.
            menu.AllItems.Single(i => i.Title == title).Command.Execute(null);
        }

        [Fact]
        public void AnArchivedProjectLeavesTheListOpensReadOnlyAndIsRestored()
        {
            var list = StartMain();
            var shed = new Project { Name = "Shed" };
            Dal.Add(shed);
            // Gives the read-only sections page a row to check.
            Dal.AddSectionToProject(new Section { Name = "Wall" }, shed);
            Assert.True(Shows(list, "Shed"));

            Confirmed(list, list.AllItems.Single(c => c.Title == "Shed"), "Archive");
            Assert.True(HeadlessForms.RunUntil(() => list.AllItems.All(c => c.Title != "Shed"), Wait));
            // The record holds the confirmation's text and the OK answer it got.
            Assert.Contains("UserDialogs.Confirm:  | Archive project \"Shed\"? | -> OK", StandIn.Records);
            Assert.True(shed.IsArchived);

            Menu("Archived projects");
            var archived = (ArchivedProjectsViewModel)Head.Shown<ArchivedProjectsPage>().BindingContext;
            Assert.Equal(new[] { "Shed" }, archived.AllItems.Select(c => c.Title));
            // Selecting an archived row opens its sections page.
            archived.SelectedItem = archived.AllItems.Single();
            var sections = (SectionsViewModel)Head.Shown<SectionsPage>().BindingContext;
            // An archived project cannot take a new section, and its row's IsVisible is false.
            Assert.False(sections.BottomButtonCommand.CanExecute(null));
            Assert.False(sections.AllItems.Single().IsVisible);

            Back();
            Head.Shown<ArchivedProjectsPage>();
            // Only the menu entry is queued: restoring asks for no confirmation.
            StandIn.Answer("Restore");
            archived.OnRightImageTapped(archived.AllItems.Single());
            Assert.True(HeadlessForms.RunUntil(() => archived.AllItems.Count == 0, Wait));
            Back();
            Assert.True(Shows(list, "Shed"));
        }

        [Fact]
        public void DeletedSensorSectionAndProjectLeaveTheirListsAndAreSynced()
        {
            var list = StartMain(login: true);
            var project = new Project { Name = "Bridge" };
            Dal.Add(project);
            var section = new Section { Name = "Deck" };
            Dal.AddSectionToProject(section, project);
            var sensor = new Sensor { Name = "S1", MacAddress = "AA:BB:CC:00:00:01" };
            Dal.AddSensorToSection(sensor, section);
            // The sync sends the whole tree, so the server's project holds the sensor nested in
            // its section.
            list.RefreshCommand.Execute(null);
            Assert.True(OnServer(project.UUID, json => json["sections"].Any(s => s["sensors"].Any())));
            // Puts the deletions in a later second than the synced sensor, so the next sync sends
            // them.
            NextSecond(sensor.EditedAt);

            list.SelectedItem = Cell(list, project);
            var sections = (SectionsViewModel)Head.Shown<SectionsPage>().BindingContext;
            sections.SelectedItem = sections.AllItems.Single();
            var sensors = Head.Shown<SensorsPage>().ViewModel;
            // Deleted from the bottom up: sensor, then section, then project, each on its own
            // page.
            Confirmed(sensors, sensors.AllItems.Single(), "Delete");
            Assert.True(HeadlessForms.RunUntil(() => sensors.AllItems.Count == 0, Wait));
            Back();
            Head.Shown<SectionsPage>();
            Confirmed(sections, sections.AllItems.Single(), "Delete");
            Assert.True(HeadlessForms.RunUntil(() => sections.AllItems.Count == 0, Wait));
            Back();
            Head.Shown<ActiveProjectsPage>();
            Confirmed(list, Cell(list, project), "Delete");
            Assert.True(HeadlessForms.RunUntil(() => Cell(list, project) == null, Wait));

            // Deletion marks the local objects instead of removing them, so the sync can send the
            // flags.
            Assert.True(sensor.IsDeleted && section.IsDeleted && project.IsDeleted);
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(5));
            // The flags reach the server nested in the project's JSON, down to the first section's
            // first sensor.
            Assert.True(OnServer(project.UUID, json => (bool)json["is_deleted"] && (bool)json["sections"][0]["is_deleted"]
                && (bool)json["sections"][0]["sensors"][0]["is_deleted"]));
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Fetches the storage URI built from the link; a success status shows the upload landed.
        /// </summary>
        static bool Uploaded(string imageLink) => new HttpClient().GetAsync(PropertyGenerator.GetAzureImageURI(imageLink)).Result.IsSuccessStatusCode;

        static SectionsViewModel OpenProject(ActiveProjectsViewModel list, string name)
        {
            Dal.Add(new Project { Name = name });
            Assert.True(Shows(list, name));
            list.SelectedItem = list.AllItems.Single(c => c.Title == name);
            return (SectionsViewModel)Head.Shown<SectionsPage>().BindingContext;
        }

        [Fact]
        public void ASectionIsCreatedWithNameCommentAndPhotoAndEdited()
        {
            var list = StartMain();
            var sections = OpenProject(list, "Bridge");

            sections.BottomButtonCommand.Execute(null);
            var form = Head.Shown<NewSectionPage>().ViewModel;
            form.Name = "Deck";
            // The comment field is set after the optional settings are opened.
            form.OpenOptionalSettings.Execute(null);
            form.Comment = "north";
            StandIn.Answer("Camera");
            form.AddImageCommand.Execute(null);
            Assert.True(HeadlessForms.RunUntil(() => form.PickedImageBytes != null, Wait));
            form.BottomButtonCommand.Execute(null);

            Head.Shown<SensorsPage>();
            var section = sections.AllItems.Single().DBEntity;
            Assert.Equal(("Deck", "north"), (section.Name, section.Comment));
            // After the upload the section has a link and no local image bytes.
            Assert.True(HeadlessForms.RunUntil(() => !string.IsNullOrEmpty(section.ImageLink) && section.Image == null, Wait));
            Assert.True(Uploaded(section.ImageLink));

            Back();
            Head.Shown<SectionsPage>();
            StandIn.Answer("Edit");
            sections.OnRightImageTapped(sections.AllItems.Single());
            form = Head.Shown<NewSectionPage>().ViewModel;
            form.Comment = "south";
            var firstPhoto = section.ImageLink;
            // The photo edit is stamped in a later second than the first save.
            NextSecond(DateTimeTool.GetUTCDateTimeStampInSecond());
            StandIn.Answer("Camera");
            form.EditImageCommand.Execute(null);
            Assert.True(HeadlessForms.RunUntil(() => form.PickedImageBytes != null, Wait));
            form.BottomButtonCommand.Execute(null);

            Head.Shown<SectionsPage>();
            Assert.Equal("south", section.Comment);
            // A new link, different from the first photo's, with the local bytes cleared again,
            // shows the second upload.
            Assert.True(HeadlessForms.RunUntil(() => section.ImageLink != firstPhoto && section.Image == null, Wait));
            Assert.True(Uploaded(section.ImageLink));
        }

        [Fact]
        public void ASectionThatCannotBeStoredIsReportedNotAdded()
        {
            // Runs with no page work, in a new data folder.
            Head.Start(null);
            var project = new Project { Name = "Bridge" };
            Dal.Add(project);
            var section = new Section { Name = "Deck" };
            Assert.True(Dal.AddSectionToProject(section, project));

            // A section reusing a stored UUID is refused with false, and the project keeps only
            // the first section.
            Assert.False(Dal.AddSectionToProject(new Section { UUID = section.UUID, Name = "Copy" }, project));
            Assert.Equal(new[] { "Deck" }, project.Sections.Select(s => s.Name));
        }

        [Fact]
        public void ASharedProjectAsksWhileUnsyncedAndItsLinkImportsItOnAnotherDevice()
        {
            var list = StartMain();
            var project = new Project { Name = "Shed" };
            Dal.Add(project);
            Dal.AddSectionToProject(new Section { Name = "Wall" }, project);
            Assert.True(Shows(list, "Shed"));

            StandIn.Answer("Share project");
            list.OnRightImageTapped(list.AllItems.Single(c => c.Title == "Shed"));
            // The queued answer covers only the menu entry, so the warning about unsynced changes
            // is cancelled and nothing is shared.
            Assert.True(Recorded("UserDialogs.Confirm:  | This project has changes that are not synced yet. Share it anyway? | -> CANCEL"));

            // After the sync the project has no unsynced changes, so the second share asks
            // nothing.
            list.RefreshCommand.Execute(null);
            Assert.True(HeadlessForms.RunUntil(() => !list.IsRefreshing, Wait));
            StandIn.Answer("Share project");
            list.OnRightImageTapped(list.AllItems.Single(c => c.Title == "Shed"));
            Assert.True(HeadlessForms.RunUntil(() => StandIn.Records.Any(r => r.StartsWith("Share: ")), Wait));
            // Only the first attempt's confirmation is recorded.
            Assert.Single(StandIn.Records, r => r.StartsWith("UserDialogs.Confirm"));
            var share = StandIn.Records.Single(r => r.StartsWith("Share: "));
            Assert.StartsWith("Share: lanvino: Shed shared with you | Project \"Shed\" has been shared with you.", share);
            var url = PropertyGenerator.GetShareURL(project.UUID);
            Assert.Contains("Open it in lanvino: " + url + "\\n", share);

            // The link opens the app with the project's app link, which imports it.
            var response = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(url).Result;
            // The share URL answers with a redirect to the app link; redirects are off so its
            // Location can be read.
            Assert.Equal("lanvino://share/" + project.UUID, response.Headers.Location.ToString());
            // A new Setup folder stands for another device that opens the link.
            StartMain(link: response.Headers.Location.ToString());
            Assert.True(Recorded("UserDialogs.ShowImage: Import complete"));
            Assert.Equal(new[] { "Wall" }, Dal.GetProjectByUUID(project.UUID).Sections.Select(s => s.Name));
        }
    
        // MainActivity.OnResume, opened by a link or not.
        static void Resume(string link = null)
        {
            // Stands for the link the platform hands the app on resume.
            if (link != null)
                GlobleValues.ImportUri = new Uri(link);
            // Runs the import on the main loop and waits for it to end.
            HeadlessForms.Run(() => ShareHelper.ImportAsync());
        }

        [Fact]
        public void ImportsOfAPresentProjectWithoutServerOrWithoutSharePermissionEndAsTheySay()
        {
            // A project on the device, here deleted and never synced, is restored without the server.
            var folder = Setup(login: true);
            var shed = new Project { Name = "Shed" };
            Dal.Add(shed);
            Dal.MarkDeleted(shed);
            // The link is given at start; the project is still on the device, so it is restored
            // without asking the server.
            var list = StartMain(folder, link: "lanvino://share/" + shed.UUID);
            Assert.True(Recorded("UserDialogs.ShowImage: Import complete"));
            Assert.True(Shows(list, "Shed"));

            // A UUID known neither to the device nor to the server.
            var absent = "lanvino://share/" + Guid.NewGuid();
            AppProperties.Instance().LocalApiBaseUrl = "127.0.0.2";
            CloudServiceManager.Current.UpdateHttpClientServices();
            Resume(absent);
            Assert.Contains("UserDialogs.ShowImage: Import failed", StandIn.Records);

            Account.Current.ShareGranted = false;
            Resume(absent);
            Resume();
            // Exactly one such record: the resume without a link, after that import, shows no
            // message.
            Assert.Single(StandIn.Records, r => r == "UserDialogs.ShowImage: Could not import the project.");
        }
    }
}
