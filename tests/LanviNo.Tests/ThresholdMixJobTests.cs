/*
 * Tests that drive the whole app headlessly through Head and HeadlessForms, the way a user reaches
 * thresholds and SC mixes from the side menu and from a sensor's edit form. StartAtMain must run
 * first in each test: it builds a fresh data folder, syncs the producer, fixes the producer and
 * plant choice and restarts into the main page. The other helpers then act on the shown page's
 * view model, on the shared DALServiceManager singleton and on StandIn.Records, the log of
 * dialogs, toasts and traces that the tests read to see what a user was told.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Core.Authentication.CloudAuthenticationServices;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.Models;
using Core.UI.Utility;
using Core.UI.ViewModels;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using StandIns;
using StandIns.Host;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>Thresholds and SC mixes as a user reaches them from the side menu and the sensor form.</summary>
    public class ThresholdMixJobTests
    {
        /// <summary>
        /// UUIDs of the synced producer, its North Plant and the TTF mix, looked up in the local
        /// database once the producer sync has filled it.
        /// </summary>
        const string Producer = "b1000000-0000-4000-8000-000000000001";
        const string NorthPlant = "c1000000-0000-4000-8000-000000000001";
        const string TtfMix = "a1000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Upper bound for every RunUntil poll; a condition still false after ten seconds fails the
        /// test.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        static DALServiceManager Dal => DALServiceManager.UISingleton();

        // The app at its main page, the producer's North Plant chosen, after Splash's producer sync has landed.
        static MainPage StartAtMain()
        {
            // The first start on an empty folder only seeds data; the second start on the same
            // folder is the one whose main page is returned.
            var folder = Head.NewDataFolder();
            Head.Start(null, folder);
            AppProperties.Instance().IsTutorialViewed = true;
            var cloud = (CloudServiceManager)ServiceLocator.GetService<ICloudAuthenticationServiceManager>();
            // Run executes the async sync to completion; a false result fails the setup before
            // anything is selected.
            Assert.True(HeadlessForms.Run(() => cloud.SyncProducerAsync(null, CloudServiceManager.SyncProducerScope.All)));
            SelectedProducerManager.SelectedProducer = Dal.GetProducerByUUID(Producer);
            SelectedProducerManager.SelectedPlantUUIDList = new HashSet<string> { NorthPlant };
            // Marks the TTF mix as an old local copy so the restart's own refresh can be seen to
            // have happened by its name changing.
            RenameMix("stale");

            var app = Head.Start(null, folder);
            // Waits for both the main page and the mix being renamed back, so no test begins while
            // that refresh is still writing.
            Assert.True(HeadlessForms.RunUntil(() => app.MainPage is MainPage && Dal.GetMixByUUID(TtfMix).Name != "stale", Wait));
            return (MainPage)app.MainPage;
        }

        // An older local copy of a mix than the cloud's.
        static void RenameMix(string name)
        {
            Dal.StartTransaction();
            var mix = Dal.GetMixByUUID(TtfMix);
            mix.Name = name;
            // An edit time of 1 is older than any cloud copy, so the next refresh replaces this
            // name.
            mix.EditedAt = 1;
            Dal.CommitTransaction();
        }

        // The chosen plant's mixes once the page's refresh from the cloud has replaced the stale copy.
        static ConcreteMixList Refreshed(SCMixesPage page)
        {
            var mixes = page.ViewModel;
            // Single() means exactly one plant group is expected, matching the one plant chosen in
            // StartAtMain; the poll ends only when that group holds the cloud's name for the TTF
            // mix.
            Assert.True(HeadlessForms.RunUntil(() => mixes.AllMixListItems?.Single().Any(m => m.Title == "NW 30 MPa (TTF)") == true, Wait));
            return mixes.AllMixListItems.Single();
        }

        static void SideMenu(MainPage main, string key)
        {
            // The flyout's content must hold exactly one ListView; Single() throws if the layout
            // has none or several.
            var menu = ((StackLayout)((ContentPage)main.Flyout).Content).Children.OfType<ListView>().Single();
            // Matches on the localized title, so the key must resolve through StringService;
            // setting SelectedItem is what opens the page.
            menu.SelectedItem = ((IEnumerable<object>)menu.ItemsSource).Cast<Core.Utility.Custom.TextMenuItem>().Single(i => i.Title == StringService.GetLocalizedString(key));
        }

        // A tagged sensor with two days of hourly readings at 20 °C, its edit form opened as the sensors list does.
        static NewSensorViewModel EditSensor(long pouringTimeAt, out Sensor sensor)
        {
            var project = new Project { Name = "Bridge" };
            Dal.Add(project);
            var section = new Section { Name = "Deck" };
            Dal.AddSectionToProject(section, project);
            // LogInterval 60 with 48 readings gives two days of hourly samples; StartTimeAt and
            // pouringTimeAt are Unix seconds, and 0 leaves the sensor unpoured.
            sensor = new Sensor { Name = "S1", MacAddress = "AA:BB", LogInterval = 60, StartTimeAt = 1700000000, PouringTimeAt = pouringTimeAt };
            sensor.SetTemperatures(Enumerable.Repeat(20f, 48).ToList());
            Dal.AddSensorToSection(sensor, section);
            // The modal navigation is not awaited; Head.Shown returns the sensor page once it is
            // visible.
            ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewSensor", sensor);
            return Head.Shown<NewSensorTestingPage>().ViewModel;
        }

        static ThresholdsViewModel OpenThresholds(MainPage main, bool imperial = false)
        {
            SideMenu(main, "all_settings");
            var settings = (SettingViewModel)Head.Shown<SettingPage>().BindingContext;
            // Units[1] switches to imperial before the thresholds page opens, so that page formats
            // its limits in Fahrenheit.
            if (imperial)
                settings.SelectedUnit = settings.Units[1];
            settings.ThresholdTapCommand.Execute(null);
            return Head.Shown<ThresholdsPage>().ViewModel;
        }

        // Save is refused with this warning and the form stays open.
        static void Rejects(NewThresholdViewModel form, string warning)
        {
            // Only records logged after this count are checked, so toasts from earlier steps are
            // ignored.
            var count = StandIn.Records.Count;
            form.BottomButtonCommand.Execute(null);
            HeadlessForms.RunPending();
            // Exactly one UserDialogs record may appear, and it must be this toast; any other
            // dialog fails the check.
            Assert.Equal(new[] { "UserDialogs.Toast: " + warning }, StandIn.Records.Skip(count).Where(r => r.StartsWith("UserDialogs.")));
            Assert.IsType<NewThresholdPage>(HeadlessForms.VisiblePage);
        }

        static string Text(FormattedString text) => string.Concat(text.Spans.Select(s => s.Text));

        /// <summary>
        /// Substring match over the whole record log, including records from before the current
        /// step.
        /// </summary>
        static bool Said(string line) => StandIn.Records.Any(r => r.Contains(line));

        [Fact]
        public void AThresholdIsCreatedSyncedEditedAndDeletedFromSettings()
        {
            var list = OpenThresholds(StartAtMain());
            // The bottom button on the list opens an empty form for a new threshold.
            list.BottomButtonCommand.Execute(null);

            var form = Head.Shown<NewThresholdPage>().ViewModel;
            form.Name = "Winter";
            // Each option command turns on its limit fields; without it the typed values are not
            // part of the save.
            form.OptionTemperatureCheckCommand.Execute(null);
            form.MinimumTemperature = "5";
            form.MaximumTemperature = "30";
            form.OptionStrengthCheckCommand.Execute(null);
            form.StrengthOrHumidity = "40";
            form.BottomButtonCommand.Execute(null);

            Head.Shown<ThresholdsPage>();
            var cell = Assert.Single(list.AllItems);
            // The second option is shown as a humidity percentage and stored as
            // HumidityLimitLower.
            Assert.Equal("5 - 30 °C    40 %", Text(cell.Subtitle));
            var stored = Dal.GetThresholdByUUID(cell.DBEntity.UUID);
            Assert.Equal(("Winter", 5.0, 30.0, 40.0), (stored.Name, stored.TempLimitLower, stored.TempLimitUpper, stored.HumidityLimitLower));
            Assert.True(Said("Threshold added"));

            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(61));
            using (var http = new HttpClient())
                Assert.True(HeadlessForms.RunUntil(() => http.GetStringAsync("http://127.0.0.1:8000/_standin/state").Result.Contains(stored.UUID), Wait));
            HeadlessForms.AdvanceTime(TimeSpan.FromSeconds(6));

            // Selecting a list cell reopens the form filled with that threshold, so only the
            // maximum has to change.
            list.SelectedItem = cell;
            form = Head.Shown<NewThresholdPage>().ViewModel;
            form.MaximumTemperature = "25";
            form.BottomButtonCommand.Execute(null);
            Head.Shown<ThresholdsPage>();
            Assert.Equal(25.0, Dal.GetThresholdByUUID(stored.UUID).TempLimitUpper);

            // The delete confirmation is answered in advance; deletion only flags IsDeleted, so
            // the row can still be read by UUID afterwards.
            StandIn.Answer(StringService.GetLocalizedString("all_delete"), true);
            list.OnRightImageTapped(list.AllItems.Single());
            Assert.True(HeadlessForms.RunUntil(() => !list.AllItems.Any(), Wait));
            Assert.True(Dal.GetThresholdByUUID(stored.UUID).IsDeleted);
        }

        [Fact]
        public void AThresholdPickedOnTheSensorFormIsShownAndSavedWithTheSensor()
        {
            StartAtMain();
            // Added directly to the database, this threshold is the only one the picker can list.
            var threshold = new ParameterThreshold { Name = "Cold", TempLimitLower = 5, TempLimitUpper = 30 };
            Dal.Add(threshold);
            var form = EditSensor(0, out var sensor);

            form.PickThresholdCommand.Execute(null);
            var list = Head.Shown<ThresholdsPage>().ViewModel;
            list.SelectedItem = list.AllItems.Single();
            // Picking an item closes the thresholds page and returns to the sensor form, which
            // shows the choice.
            Head.Shown<NewSensorTestingPage>();
            Assert.Equal("Cold", form.ThresholdName);
            Assert.Equal("5 - 30 °C", Text(form.ThresholdTemperatureLimits));
            form.BottomButtonCommand.Execute(null);

            Assert.True(HeadlessForms.RunUntil(() => HeadlessForms.VisiblePage is ActiveProjectsPage, Wait));
            var stored = Dal.GetSensorByUUID(sensor.UUID);
            Assert.Equal("Cold", stored.Threshold?.Name);
            // A sensor created with PouringTimeAt 0 keeps it, so picking a threshold does not set
            // a pour time.
            Assert.Equal(0, stored.PouringTimeAt);
        }

        [Fact]
        public void TheChosenPlantsMixesAreRefreshedAndOneIsPickedForASensor()
        {
            var main = StartAtMain();
            // Marks the mix stale again after startup, so the mixes page has to refresh from the
            // cloud before its list is right.
            RenameMix("stale");
            SideMenu(main, "side_bar_sc_mix");
            var plant = Refreshed(Head.Shown<SCMixesPage>());
            Assert.Equal("North Plant", plant.Header);
            Assert.Equal(new[] { "NW 30 MPa (TTF)", "NW 35 MPa (EA)" }, plant.Select(m => m.Title).OrderBy(n => n));
            // Returns from the mixes page so the sensor form can be opened from a clean stack.
            ServiceLocator.GetService<INavigationService>().GoBack();

            var form = EditSensor(1700000000, out var sensor);
            // Stale once more, so the picker's own refresh is also exercised.
            RenameMix("stale");
            form.PickMixCommand.Execute(null);
            var page = Head.Shown<SCMixesPage>();
            page.ViewModel.SelectedItem = Refreshed(page).Single(m => m.Title == "NW 30 MPa (TTF)");
            Head.Shown<NewSensorTestingPage>();
            // The mix name on the form updates asynchronously after picking, hence the poll.
            Assert.True(HeadlessForms.RunUntil(() => form.MixName == "NW 30 MPa (TTF)", Wait));
            form.BottomButtonCommand.Execute(null);

            Assert.True(HeadlessForms.RunUntil(() => HeadlessForms.VisiblePage is ActiveProjectsPage, Wait));
            Assert.Equal(TtfMix, Dal.GetSensorByUUID(sensor.UUID).Mix?.UUID);
            // Runs the strength calculation for the saved sensor using its newly stored mix.
            var values = HeadlessForms.Run(() => Core.UI.SyncTasks.SensorCalculationTaskManager.ExecuteCalculation(sensor.UUID));
            // Expected strength is -20.5 + 14.2·log10(M) with M = 30 × 46, compared to one decimal
            // place.
            Assert.Equal(-20.5 + 14.2 * Math.Log10(30 * 46), values.Strength.Value, 1);
        }

        [Fact]
        public void AnInvalidThresholdShowsItsMessageAndNothingIsStored()
        {
            var list = OpenThresholds(StartAtMain());
            list.BottomButtonCommand.Execute(null);
            var form = Head.Shown<NewThresholdPage>().ViewModel;

            // Save stays disabled until a name is entered.
            Assert.False(form.BottomButtonCommand.CanExecute(null));
            form.Name = "Bad";
            // Each step below clears the previous error so the next rule is reached; the number in
            // parentheses is the message code.
            Rejects(form, "Please set at least one limit.(15)");
            form.OptionTemperatureCheckCommand.Execute(null);
            form.MinimumTemperature = "ten";
            Rejects(form, "Please enter the minimum temperature.(16)");
            form.MinimumTemperature = "10";
            Rejects(form, "Please enter the maximum temperature.(17)");
            form.MaximumTemperature = "10";
            // Equal limits are rejected: the maximum must be strictly higher.
            Rejects(form, "The maximum temperature must be higher than the minimum temperature.(20)");
            form.MinimumTemperature = "-40";
            // -40 itself is rejected and 80 is accepted, so the allowed Celsius range is above -40
            // up to 80 inclusive.
            Rejects(form, "The minimum temperature must be above -40 °C.(18)");
            form.MinimumTemperature = "0";
            form.MaximumTemperature = "81";
            Rejects(form, "The maximum temperature cannot be above 80 °C.(19)");
            form.MaximumTemperature = "80";
            form.OptionStrengthCheckCommand.Execute(null);
            form.StrengthOrHumidity = "wet";
            Rejects(form, "Please enter the humidity limit.(21)");
            form.StrengthOrHumidity = "101";
            // After the humidity limit every rule has been shown once, and nothing reached the
            // list or the database.
            Rejects(form, "Please enter a humidity between 0 and 100%.(24)");

            Assert.Empty(list.AllItems);
            Assert.Empty(Dal.GetActiveThresholdsResult());
        }

        [Fact]
        public void InImperialUnitsLimitsAreShownAndEnteredInFahrenheitAndStoredInCelsius()
        {
            var main = StartAtMain();
            var site = new ParameterThreshold { Name = "Site", TempLimitLower = 5, TempLimitUpper = 30, StrengthLimit = 20 };
            Dal.Add(site);
            var list = OpenThresholds(main, imperial: true);
            // 5 °C and 30 °C show as 41 and 86 °F; the strength limit shows as n/a because the
            // form's second option is humidity.
            Assert.Equal("41 - 86 °F    n/a", Text(list.AllItems.Single().Subtitle));

            list.SelectedItem = list.AllItems.Single();
            var form = Head.Shown<NewThresholdPage>().ViewModel;
            Assert.Equal(("41", "86"), (form.MinimumTemperature, form.MaximumTemperature));
            // 104 °F is stored as 40 °C; the check reads the same object that was added, so the
            // edit is made on it.
            form.MaximumTemperature = "104";
            form.BottomButtonCommand.Execute(null);
            Head.Shown<ThresholdsPage>();
            // The second option of LanviNo is humidity: a strength limit from elsewhere is kept.
            Assert.Equal((5.0, 40.0, 20.0), (site.TempLimitLower, site.TempLimitUpper, site.StrengthLimit));

            list.BottomButtonCommand.Execute(null);
            form = Head.Shown<NewThresholdPage>().ViewModel;
            form.Name = "Cold";
            form.OptionTemperatureCheckCommand.Execute(null);
            // -40 °F equals -40 °C and 176 °F equals 80 °C, so the Celsius bounds appear here
            // converted.
            form.MinimumTemperature = "-40";
            form.MaximumTemperature = "177";
            Rejects(form, "The minimum temperature must be above -40 °F.(18)");
            form.MinimumTemperature = "-39";
            Rejects(form, "The maximum temperature cannot be above 176 °F.(19)");
            // Both rejected saves leave the list with only the edited threshold.
            Assert.Single(list.AllItems);
        }
    }
}
