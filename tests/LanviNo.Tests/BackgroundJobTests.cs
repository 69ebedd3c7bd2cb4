using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.UI.ViewModels;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using StandIns;
using StandIns.Host;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>The jobs that run without a page of their own: sync, photo upload, database upgrade and backup, device registration, version check.</summary>
    public class BackgroundJobTests
    {
        /// <summary>
        /// Upper bound for each RunUntil poll in these tests.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Base address of the cloud service; the version test sets the offered version through its
        /// "_standin/latest_app_version" endpoint.
        /// </summary>
        const string Cloud = "http://127.0.0.1:8000/";

        static Application Start(string folder = null) => Head.Start(null, folder);

        // The user has seen the walkthrough, has no projects to transfer and has chosen a producer: the next start shows Main.
        static MainPage StartAtMain(string folder)
        {
            AppProperties.Instance().IsTutorialViewed = true;
            AppProperties.Instance().IsLoginTransferred = true;
            var producer = new Producer { Name = "Ready-Mix" };
            // The producer is stored in the database and also set as the selected one before
            // Start, so the app finds it at startup.
            DALServiceManager.UISingleton().Add(producer);
            SelectedProducerManager.SelectedProducer = producer;
            var app = Start(folder);
            // RunUntil gives false if MainPage does not appear within Wait, so the cast below runs
            // only after MainPage is shown.
            Assert.True(HeadlessForms.RunUntil(() => app.MainPage is MainPage, Wait));
            return (MainPage)app.MainPage;
        }

        /// <summary>
        /// Logs in with the credentials AuthTests defines; the Run result is dropped, so a failed
        /// login shows up only in later assertions.
        /// </summary>
        static void Login() => HeadlessForms.Run(() => ServiceLocator.GetService<ICloudAuthenticationServiceManager>()
            .LanviNoLoginAsync(new Account(AccountType.Cloudbased) { UserName = AuthTests.User, Password = AuthTests.Password }));


        /// <summary>
        /// Looks the project up by UUID in the server's Projects map; the ?. operators turn a
        /// missing entry or a missing Json into null, which never equals a non-null name, so this
        /// stays false until the project is synced.
        /// </summary>
        static bool OnServer(Project project) => (string)CloudStandIn.State()["Projects"][project.UUID]?["Json"]?["name"] == project.Name;

        [Fact]
        public void ProjectsSyncPeriodicallyOnPullToRefreshAndAfterLogin()
        {
            // Another device of the company puts a project on the server.
            Start();
            Login();
            var bridge = new Project { Name = "Bridge" };
            DALServiceManager.UISingleton().Add(bridge);
            // The first data folder acts as the other device and pushes Bridge with an explicit
            // sync.
            Assert.True(HeadlessForms.Run(() => SyncCloudTaskManager.SyncProjects(true)));

            // A new data folder starts with an empty database, so Bridge exists only on the server
            // from here on.
            var folder = Head.NewDataFolder();
            Start(folder);
            // Detail is a NavigationPage; the BindingContext of its root page is the list view
            // model that owns pull-to-refresh.
            var list = (ActiveProjectsViewModel)((NavigationPage)StartAtMain(folder).Detail).RootPage.BindingContext;
            var dal = DALServiceManager.UISingleton();
            var shed = new Project { Name = "Shed" };
            dal.Add(shed);
            // Shed is added with no explicit sync, so its arrival on the server shows that the 60
            // s timer ran a sync.
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(60));
            Assert.True(HeadlessForms.RunUntil(() => OnServer(shed), Wait));

            var barn = new Project { Name = "Barn" };
            dal.Add(barn);
            list.RefreshCommand.Execute(null);
            // IsRefreshing turning false marks the end of the refresh sync, so Barn is checked
            // once without polling.
            Assert.True(HeadlessForms.RunUntil(() => !list.IsRefreshing, Wait));
            Assert.True(OnServer(barn));

            Login();
            // A fresh login followed by a sync has to pull Bridge, which this database never
            // created.
            Assert.True(HeadlessForms.Run(() => SyncCloudTaskManager.SyncProjects(false, AccountType.Cloudbased)));
            Assert.Equal("Bridge", dal.GetProjectByUUID(bridge.UUID)?.Name);
        }

        [Fact]
        public void PhotosGoUpOnTheTimersPassAndStayQueuedWhileStorageIsDown()
        {
            Start();
            var dal = DALServiceManager.UISingleton();
            var photo = File.ReadAllBytes(CrossMedia.Current.PickPhotoAsync().Result.Path);
            var project = new Project { Name = "Bridge" };
            dal.Add(project);
            // The section and the sensor each get an image, so two uploads are expected; this is
            // the count of 2 checked below.
            var section = new Section { Name = "Deck", Image = new LocalImage { ImageBytes = photo } };
            dal.AddSectionToProject(section, project);
            var sensor = new Sensor { Name = "S1", Image = new LocalImage { ImageBytes = photo } };
            dal.AddSensorToSection(sensor, section);

            var failed = false;
            Action pass = () =>
            {
                // A 300 s advance fires the upload pass while the emulator is stopped.
                HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(300));
                // Both uploads failed and their transactions (which set the links) were rolled back.
                failed = HeadlessForms.RunUntil(() => StandIn.Records.Count(r => r.StartsWith("Crashes.TrackError: StorageException")) == 2
                    && section.ImageLink == null && sensor.ImageLink == null, TimeSpan.FromSeconds(30));
            };
            // Reflection reaches the private static helper; if it is renamed, GetMethod returns
            // null and Invoke throws. The pass only sets a flag, so the asserts run after the
            // emulator has been restarted.
            typeof(AzureTests).GetMethod("WithAzuriteStopped", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { pass });
            Assert.True(failed);
            // Both images stay queued locally after the failed pass.
            Assert.Equal(2, dal.GetAllImages().Count());
            Assert.Null(section.ImageLink);

            // The second pass runs with storage back; a null or empty GetAllImages both count as a
            // drained queue through ?.Any() != true.
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(300));
            Assert.True(HeadlessForms.RunUntil(() => dal.GetAllImages()?.Any() != true, Wait));
            // Each uploaded link begins with the UUID of the entity that owns the image.
            Assert.StartsWith(section.UUID, section.ImageLink);
            Assert.StartsWith(sensor.UUID, sensor.ImageLink);
            foreach (var link in new[] { section.ImageLink, sensor.ImageLink })
                Assert.Equal(photo, new HttpClient().GetByteArrayAsync(PropertyGenerator.GetAzureImageURI(link)).Result);
        }

        [Fact]
        public void AnOlderDatabaseOpensWithItsProjectsAndImageFilesAndItsBackupGoesUpOnce()
        {
            var folder = Head.NewDataFolder();
            // The image files sit under "smartrock2App/images"; the test expects the links
            // "deck.section" and "s1.sensor" to resolve to the files "deck" and "s1".
            var images = Directory.CreateDirectory(Path.Combine(folder, "smartrock2App", "images")).FullName;
            File.WriteAllBytes(Path.Combine(images, "deck"), new byte[] { 1, 2 });
            File.WriteAllBytes(Path.Combine(images, "s1"), new byte[] { 3, 4 });
            // Schema version 1 as Android wrote it: a section links its project, a sensor its section.
            var v1 = @"{""schemaVersion"":1,""classes"":{""Project"":[{""$id"":1,""uuid"":""b0000000-0000-4000-8000-000000000001"",""name"":""Bridge""}],"
                + @"""Section"":[{""$id"":2,""uuid"":""b0000000-0000-4000-8000-000000000002"",""name"":""Deck"",""imageLink"":""deck.section"",""project"":{""$ref"":1}}],"
                + @"""Sensor"":[{""$id"":3,""uuid"":""b0000000-0000-4000-8000-000000000003"",""name"":""S1"",""imageLink"":""s1.sensor"",""section"":{""$ref"":2},"
                + @"""firmware_version"":""1.0"",""hardware_version"":""1"",""model_number"":""M""}]}}";
            // The version-one content is written as JSON text, the file the app opens at startup
            // as its database.
            File.WriteAllText(Path.Combine(folder, "local.realm"), v1);

            Start(folder);
            StartAtMain(folder);

            var project = new Project { UUID = "b0000000-0000-4000-8000-000000000001", Name = "Bridge" };
            // Waits for three results together: the migration flag cleared, the backup path set to
            // "Never", and the migrated project synced.
            Assert.True(HeadlessForms.RunUntil(() => !AppProperties.Instance().NeedDBMigrationV1ToV2 && AppProperties.Instance().BackupRealmPathV1ToV2 == "Never" && OnServer(project), Wait));
            var section = DALServiceManager.UISingleton().GetProjectByUUID(project.UUID).Sections.Single();
            Assert.Equal(new byte[] { 1, 2 }, section.Image.ImageBytes);
            Assert.Equal(new byte[] { 3, 4 }, section.Sensors.Single().Image.ImageBytes);
            // The local backup copy is gone once it has been uploaded.
            Assert.False(File.Exists(Path.Combine(folder, "local.realm.copy")));
            var backups = CloudStorageAccount.Parse(PropertyGenerator.GetAzureAcountURI()).CreateCloudBlobClient().GetContainerReference("backup-xamarin")
                .ListBlobsSegmentedAsync("SR" + ServiceLocator.GetService<IDeviceInformation>().DeviceUUID, null).Result.Results;
            // Single requires exactly one blob under the device prefix, so the backup went up
            // once, and its text equals the original file.
            Assert.Equal(v1, ((Microsoft.WindowsAzure.Storage.Blob.CloudBlockBlob)backups.Single()).DownloadTextAsync().Result);
        }

        [Fact]
        public void DeviceRegistrationAfterLoginAndLogoutReachesTheServer()
        {
            var folder = Head.NewDataFolder();
            Start(folder);
            var device = ServiceLocator.GetService<IDeviceInformation>().DeviceUUID;
            Login();
            // The Run result is not asserted; the server's device record is checked instead.
            HeadlessForms.Run(() => SyncDeviceInfoTaskManager.SyncDeviceInformation());
            // The device record on the server, keyed by device UUID, carries the logged-in user's
            // name.
            Assert.Equal(AuthTests.User, (string)CloudStandIn.State()["Devices"][device]["username"]);

            // The flyout's BindingContext is the master view model, which has the logout command.
            var master = (MasterPageViewModel)StartAtMain(folder).Flyout.BindingContext;
            master.LogoutCommand.Execute(null);
            // After logout the username has to be a JSON null token, not a missing key.
            Assert.True(HeadlessForms.RunUntil(() => CloudStandIn.State()["Devices"][device]["username"].Type == JTokenType.Null, Wait));
        }

        [Fact]
        public void ANewerVersionOnTheServerIsOfferedAndAForcedOneOpensTheStore()
        {
            // {0} is filled with the dialog method: Confirm for an optional update, Alert for a
            // forced one.
            var message = "UserDialogs.{0}: " + StringService.GetLocalizedString("all_appversion_greatermessage");
            // Sets the version the server offers; EnsureSuccessStatusCode throws on a status
            // outside 2xx.
            void Latest(string version, bool force) => new HttpClient().PutAsync(Cloud + "_standin/latest_app_version",
                new StringContent(new JObject { ["app_version"] = version, ["force_update"] = force }.ToString())).Result.EnsureSuccessStatusCode();
            try
            {
                Latest("2.0.0", false);
                Start();
                Assert.True(HeadlessForms.RunUntil(() => StandIn.Records.Any(r => r.StartsWith(string.Format(message, "Confirm"))), Wait));

                Latest("2.0.0", true);
                Start();
                // A forced version makes the app open the store page and show an Alert.
                Assert.True(HeadlessForms.RunUntil(() => StandIn.Records.Contains("open uri: https://play.google.com/store/apps/details?id=com.example.lanvino"), Wait));
                Assert.Contains(StandIn.Records, r => r.StartsWith(string.Format(message, "Alert")));
            }
            finally
            {
                // Restores 1.0.0 with no force even when an assert fails, so the server state does
                // not carry into other tests.
                Latest("1.0.0", false);
            }
        }
    }
}
