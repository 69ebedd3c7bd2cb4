using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Core.BLE;
using Core.BLE.Models;
using Core.BLE.Services;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.Models;
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.UI.ViewModels;
using Core.UI.ViewModels.SensorDataPageViewModels;
using Core.UI.Views;
using Core.UI.Views.SensorPages;
using Core.Utility;
using Core.Utility.Popup;
using Core.Utility.Properties;
using Core.Utility.Services;
using LanviNo.Headless;
using StandIns;
using StandIns.Host;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>Scanning, tagging, the sensors of a section, downloading and a sensor's data, driven through the pages.</summary>
    public class SensorJobTests
    {
        /// <summary>
        /// Upper bound for waits that need no radio traffic, such as page changes and database
        /// writes.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        // Long enough for a sensor to advertise again (every 2 s) or to lose its signal (6 s without one).
        static readonly TimeSpan RadioWait = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Producer and plant UUIDs from the cloud seed that the first sync stores; Start selects
        /// them before the restart.
        /// </summary>
        const string Producer = "b1000000-0000-4000-8000-000000000001";
        const string NorthPlant = "c1000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Mix names looked up by exact name across the producer's plants; one uses the TTF method
        /// and the other the EA method.
        /// </summary>
        const string TtfMix = "NW 30 MPa (TTF)";
        const string EaMix = "NW 35 MPa (EA)";

        /// <summary>
        /// Set by Start after the second launch, so it is the simulated radio of the app under test
        /// and not of the seeding run.
        /// </summary>
        SimulatedBle radio;
        /// <summary>
        /// Replaced after each Head.Start, because UISingleton returns the instance belonging to
        /// the running app.
        /// </summary>
        DALServiceManager dal;

        /// <summary>
        /// The app on its main page, restarted after the producer's North Plant was chosen and a project "Bridge" with a
        /// section "Deck" and the thresholds "Cold" and "Warm" were made; seed adds what else a test needs before the restart.
        /// </summary>
        Section Start(Action<DALServiceManager, Section> seed = null)
        {
            // One folder serves both launches, so the second launch reads what the first one
            // stored.
            var folder = Head.NewDataFolder();
            // First launch, used only to seed the database.
            Head.Start(null, folder);
            dal = DALServiceManager.UISingleton();
            Assert.True(HeadlessForms.Run(() => CloudServiceManager.Current.SyncProducerAsync(null, CloudServiceManager.SyncProducerScope.All)));
            // Marking the tutorial as viewed and choosing a producer lets the restarted app go
            // straight to the active projects page.
            AppProperties.Instance().IsTutorialViewed = true;
            SelectedProducerManager.SelectedProducer = dal.GetProducerByUUID(Producer);
            SelectedProducerManager.SelectedPlantUUIDList = new HashSet<string> { NorthPlant };
            dal.Add(new ParameterThreshold { Name = "Cold", TempLimitLower = 5, TempLimitUpper = 40 });
            dal.Add(new ParameterThreshold { Name = "Warm", TempLimitLower = 10, TempLimitUpper = 60 });
            var project = new Project { Name = "Bridge" };
            dal.Add(project);
            var section = new Section { Name = "Deck" };
            dal.AddSectionToProject(section, project);
            // The seed runs before the restart, so whatever it stores is loaded the same way a
            // persisted record would be.
            seed?.Invoke(dal, section);

            // Second launch on the same folder; from here on the pages, the radio and dal all
            // belong to this instance.
            Head.Start(null, folder);
            dal = DALServiceManager.UISingleton();
            radio = (SimulatedBle)ServiceLocator.GetService<IBLEServiceManager>();
            Head.Shown<ActiveProjectsPage>();
            // Looks the section up again in the new instance's store, so callers get an entity
            // that belongs to the restarted app.
            return dal.GetSectionByUUID(section.UUID);
        }

        /// <summary>
        /// With radio set, the wait grows to RadioWait and the flag is passed on to
        /// HeadlessForms.RunUntil; without it, the shorter Wait applies.
        /// </summary>
        static bool RunUntil(Func<bool> condition, bool radio = false) => HeadlessForms.RunUntil(condition, radio ? RadioWait : Wait, radio);

        /// <summary>From the projects list: the project, then the section, as a user taps them.</summary>
        static SensorsViewModel OpenSensors(Section section)
        {
            // Single throws if the project is missing or listed twice, so the selection always
            // hits exactly the seeded project.
            var projects = (ActiveProjectsViewModel)Head.Shown<ActiveProjectsPage>().BindingContext;
            projects.SelectedItem = projects.AllItems.Single(c => c.DBEntity.UUID == section.Project.UUID);
            var sections = (SectionsViewModel)Head.Shown<SectionsPage>().BindingContext;
            sections.SelectedItem = sections.AllItems.Single(c => c.DBEntity.UUID == section.UUID);
            return Head.Shown<SensorsPage>().ViewModel;
        }

        /// <summary>The "add sensor" button of the section's sensors, then the scanned sensor once it is listed.</summary>
        static NewSensorViewModel TagForm(SensorsViewModel sensors, SimulatedSensor sensor)
        {
            // Opens the scanning page from the section's sensors page.
            sensors.BottomButtonCommand.Execute(null);
            var scan = Head.Shown<SensorsScanningPage>().ViewModel;
            // Waits for at least one advertising cycle of the sensor before selecting it.
            Assert.True(RunUntil(() => scan.AllItems.Any(c => c.MacAddress == sensor.Mac), radio: true));
            scan.SelectedItem = scan.AllItems.Single(c => c.MacAddress == sensor.Mac);
            // Selecting a scanned sensor leads to the form for tagging it.
            return Head.Shown<NewSensorTestingPage>().ViewModel;
        }

        /// <summary>
        /// Opens the mix list with the given command and picks the named mix. It returns once the
        /// mix page has closed, so the caller is back on the page that issued the command.
        /// </summary>
        static void PickMix(ICommand command, string name)
        {
            command.Execute(null);
            var mixes = Head.Shown<SCMixesPage>().ViewModel;
            // The mixes are grouped, so the groups are flattened before the name must match
            // exactly one mix.
            mixes.SelectedItem = mixes.AllMixListItems.SelectMany(group => group).Single(c => c.DBEntity.Name == name);
            Assert.True(RunUntil(() => !(HeadlessForms.VisiblePage is SCMixesPage)));
        }

        /// <summary>
        /// Picks the named threshold from the thresholds list and waits until the tagging form is
        /// shown again.
        /// </summary>
        static void PickThreshold(NewSensorViewModel form, string name)
        {
            form.PickThresholdCommand.Execute(null);
            var thresholds = Head.Shown<ThresholdsPage>().ViewModel;
            thresholds.SelectedItem = thresholds.AllItems.Single(c => c.DBEntity.Name == name);
            Head.Shown<NewSensorTestingPage>();
        }

        /// <summary>Taps the sensor's row once its signal is as expected; returns the data page.</summary>
        static SensorDataPage OpenData(SensorsViewModel sensors, string mac, bool signal)
        {
            // With signal false, this waits until the sensor has gone silent for the loss timeout,
            // so the page opens in its offline state.
            Assert.True(RunUntil(() => sensors.AllItems.Any(c => c.DBEntity.MacAddress == mac && c.Device.HasSignal == signal), radio: true));
            sensors.SelectedItem = sensors.AllItems.Single(c => c.DBEntity.MacAddress == mac);
            var page = Head.Shown<SensorDataPage>();
            // Download finishes even without a signal, presumably by marking the download as done,
            // so the offline tests also wait on this flag.
            Assert.True(RunUntil(() => ((SensorDataViewModel)page.BindingContext).IsDownloadingFinished, radio: true));
            return page;
        }

        /// <summary>
        /// Compares each stored value i with the simulated temperature at the time of sample i,
        /// within 0.05 °C. Values beyond what the sensor logged would compare against times that
        /// were never sampled.
        /// </summary>
        static void AssertTemperatures(SimulatedSensor sensor, IEnumerable<float> data)
        {
            var i = 0;
            foreach (var value in data)
                Assert.InRange(value - sensor.TemperatureAt(sensor.SampleTime(i++)), -0.05, 0.05);
        }

        // The simulated sensors the head loads, read before it starts.
        static List<SimulatedSensor> SensorsFile => SimulatedSensor.Load(new HeadOptions().Sensors);

        /// <summary>
        /// Builds an unsaved Sensor for a simulated one, keeping its name and MAC and setting the
        /// LanviNo device type. It has no threshold, mix or log data.
        /// </summary>
        static Sensor Tagged(SimulatedSensor sensor) => new Sensor { Name = sensor.Name, MacAddress = sensor.Mac, DeviceType = (int)DeviceType.LanviNo };

        /// <summary>
        /// Searches the mixes of every plant of the producer. Single throws if no plant, or more
        /// than one, has a mix of that name.
        /// </summary>
        static ConcreteMix Mix(DALServiceManager dal, string name) => dal.GetProducerByUUID(Producer).Plants.SelectMany(p => p.Mixes).Single(m => m.Name == name);

        /// <summary>
        /// Only active thresholds are searched, so the name must match exactly one of them.
        /// </summary>
        static ParameterThreshold Threshold(DALServiceManager dal, string name) => dal.GetActiveThresholdsResult().Single(t => t.Name == name);

        [Fact]
        public void ScanningListsTheSensorsInRangeWithTheirSignalAndOneThatStopsLosesIt()
        {
            var section = Start();
            OpenSensors(section).BottomButtonCommand.Execute(null);
            var scan = Head.Shown<SensorsScanningPage>().ViewModel;

            // Two of the head's sensors are in range, so the scan list settles at two entries.
            Assert.True(RunUntil(() => scan.AllItems.Count == 2, radio: true));
            Assert.Equal(radio.Sensors.Where(s => s.InRange).Select(s => s.Mac).OrderBy(m => m), scan.AllItems.Select(c => c.MacAddress).OrderBy(m => m));
            // The two in-range sensors advertise at -58 and -74 dBm, which the list shows as the
            // strong and the moderate signal icon.
            var strong = scan.AllItems.Single(c => c.Rssi == -58);
            var moderate = scan.AllItems.Single(c => c.Rssi == -74);
            Assert.Equal("LanviNo 01 V5.2", strong.Title);
            Assert.Same(ResourceManager.GetIconOfStrongSensorSignal(), strong.RightImage);
            Assert.Same(ResourceManager.GetIconOfModerateSensorSignal(), moderate.RightImage);

            // Once the sensor stops advertising, its row's RSSI becomes null after the signal-loss
            // timeout, and the icon changes to "no signal".
            radio.Sensors.Single(s => s.Mac == moderate.MacAddress).InRange = false;
            Assert.True(RunUntil(() => moderate.Rssi == null, radio: true));
            Assert.Same(ResourceManager.GetIconOfNOSensorSignal(), moderate.RightImage);
            Assert.False(moderate.Device.HasSignal);
            Assert.True(strong.Device.HasSignal);
            // Stops the scan so it does not keep running in the shared BLE manager after the test.
            GTBLEManager.Instance().StopScanning();
        }

        [Fact]
        public void TaggingAScannedSensorStoresItWithItsMacNameThresholdAndMix()
        {
            var section = Start();
            var sensors = OpenSensors(section);
            var sensor = radio.Sensors[0];
            var form = TagForm(sensors, sensor);
            form.Name = "Slab 1";
            // TaggedBy is stored as the sensor's CreatedBy, as the assertion below shows.
            form.TaggedBy = "Ann";
            PickThreshold(form, "Cold");
            PickMix(form.PickMixCommand, TtfMix);
            // Picking the mix returns to the tagging form before it is saved.
            Head.Shown<NewSensorTestingPage>();
            form.BottomButtonCommand.Execute(null);

            Head.Shown<SensorsPage>();
            // The section holds exactly one sensor after the save, so nothing else was added to
            // it.
            var tagged = section.Sensors.Single();
            Assert.Equal(("Slab 1", sensor.Mac, "Ann", (int)DeviceType.LanviNo), (tagged.Name, tagged.MacAddress, tagged.CreatedBy, tagged.DeviceType));
            Assert.Equal("Cold", tagged.Threshold.Name);
            Assert.Equal(TtfMix, tagged.Mix.Name);
            Assert.False(tagged.IsDeleted);
            Assert.Contains("UserDialogs.ShowImage: Sensor added", StandIn.Records);
            // The sensors list reloads on its own, so this waits for it to show the new sensor
            // alone.
            Assert.True(RunUntil(() => sensors.AllItems.SingleOrDefault()?.DBEntity.UUID == tagged.UUID));
            GTBLEManager.Instance().StopScanning();
        }

        [Fact]
        public void TaggingAMacThatIsAlreadyInTheProjectKeepsOnlyTheNewSensor()
        {
            var section = Start();
            var sensor = radio.Sensors[0];
            // The form is opened first, and the duplicate is added while the form is still open.
            var form = TagForm(OpenSensors(section), sensor);
            // Meanwhile the sync brings the same sensor, tagged an hour ago on another phone.
            var earlier = Tagged(sensor);
            // Same MAC as the sensor being tagged, stored directly in the same section.
            dal.AddSensorToSection(earlier, section);
            // The stored entity is edited in place between StartTransaction and CommitTransaction;
            // this backdates its creation by an hour (3600 s).
            dal.StartTransaction();
            earlier.CreatedAt -= 3600;
            dal.CommitTransaction();
            form.Name = "Slab 1";
            form.BottomButtonCommand.Execute(null);

            Head.Shown<SensorsPage>();
            // After the save, the MAC maps to just one active sensor in the project, the form's
            // new one; the older record is marked deleted, not removed.
            Assert.Equal(new[] { form.Entity.UUID }, dal.GetAllActiveSensorsByMac(sensor.Mac, section.Project).Select(s => s.UUID));
            Assert.True(earlier.IsDeleted);
            GTBLEManager.Instance().StopScanning();
        }

        [Fact]
        public void ASectionsSensorsShowTheirLiveSignalAndAnEditStoresNameMixThresholdAndPhoto()
        {
            // The first sensor in the head's file is in range; the one picked as away is the
            // single sensor that is not.
            var near = SensorsFile[0];
            var away = SensorsFile.Single(s => !s.InRange);
            Sensor edited = null;
            // The seed tags the in-range sensor with a threshold and a mix, tags the out-of-range
            // one, and adds a third sensor that the radio never sees.
            var section = Start((dal, s) =>
            {
                edited = Tagged(near);
                dal.AddSensorToSection(edited, s);
                dal.LinkThresholdToSensor(Threshold(dal, "Cold"), edited);
                dal.LinkConcreteMixToSensor(Mix(dal, TtfMix), edited);
                dal.AddSensorToSection(Tagged(away), s);
                // Synced from the cloud with a device type this app does not know and a log interval its form does not list.
                dal.AddSensorToSection(new Sensor { Name = "Old", MacAddress = "00:07:80:1A:00:09", DeviceType = (int)DeviceType.Unknown, LogInterval = 7 }, s);
            });
            var sensors = OpenSensors(section);

            SensorCell Cell(string mac) => sensors.AllItems.Single(c => c.DBEntity.MacAddress == mac);
            // Only the in-range sensor gets the strong icon; the wait covers one advertising
            // cycle.
            Assert.True(RunUntil(() => Cell(near.Mac).LeftImage == ResourceManager.GetIconOfStrongSensorSignal(), radio: true));
            Assert.Same(ResourceManager.GetIconOfNOSensorSignal(), Cell(away.Mac).LeftImage);
            Assert.Same(ResourceManager.GetIconOfNOSensorSignal(), Cell("00:07:80:1A:00:09").LeftImage);

            // Queues the answer for the action sheet that the row's right image opens, choosing
            // edit.
            StandIn.Answer(StringService.GetLocalizedString("all_edit"));
            sensors.OnRightImageTapped(Cell(near.Mac));
            var form = Head.Shown<NewSensorTestingPage>().ViewModel;
            Assert.Equal((TtfMix, "Cold"), (form.MixName, form.ThresholdName));
            // Saving stays disabled until something on the form changes.
            Assert.False(form.BottomButtonCommand.CanExecute(null));
            form.Name = "Slab 1b";
            PickMix(form.PickMixCommand, EaMix);
            PickThreshold(form, "Warm");
            StandIn.Answer(StringService.GetLocalizedString("all_camera"));
            form.PhotoAction.Execute(null);
            Assert.True(RunUntil(() => form.PickedImageBytes != null));
            form.BottomButtonCommand.Execute(null);

            Head.Shown<SensorsPage>();
            var stored = dal.GetSensorByUUID(edited.UUID);
            Assert.Equal(("Slab 1b", EaMix, "Warm"), (stored.Name, stored.Mix.Name, stored.Threshold.Name));
            // The photo is uploaded, then only its link stays.
            Assert.True(RunUntil(() => !string.IsNullOrEmpty(dal.GetSensorByUUID(edited.UUID).ImageLink)));
            // The uploaded photo's link starts with the sensor's UUID, and the image bytes are
            // cleared once it is stored.
            Assert.StartsWith(edited.UUID, stored.ImageLink);
            Assert.Null(stored.Image);

            StandIn.Answer(StringService.GetLocalizedString("all_edit"));
            // Editing the sensor of unknown type must not replace its log interval of 7, which the
            // form has no option for.
            sensors.OnRightImageTapped(Cell("00:07:80:1A:00:09"));
            form = Head.Shown<NewSensorTestingPage>().ViewModel;
            form.Name = "Old 2";
            form.BottomButtonCommand.Execute(null);
            Head.Shown<SensorsPage>();
            Assert.Equal(("Old 2", 7), (Cell("00:07:80:1A:00:09").DBEntity.Name, Cell("00:07:80:1A:00:09").DBEntity.LogInterval));
            GTBLEManager.Instance().StopScanning();
        }

        [Fact]
        public void OpeningATaggedSensorDownloadsItsLogThenOnlyNewSamplesAndOutOfRangeShowsItOffline()
        {
            // Filled in by the seed, which runs inside Start; the tagged sensor is the in-range
            // one from the head's file.
            var uuid = "";
            var sensors = OpenSensors(Start((dal, s) =>
            {
                var tagged = Tagged(SensorsFile[0]);
                dal.AddSensorToSection(tagged, s);
                uuid = tagged.UUID;
            }));
            var sensor = radio.Sensors[0];
            var popupShown = false;
            // Catches the data page as it appears and notes whether its Content ever becomes a
            // Grid that holds the downloading popup.
            Action<Page> watch = p =>
            {
                if (p is SensorDataPage data)
                    data.PropertyChanged += (o, e) => popupShown |= e.PropertyName == "Content" && data.Content is Grid g && g.Children.Any(c => c is PopupDialogDownloadingView);
            };
            HeadlessForms.PageAppeared += watch;
            // The hook is only attached while the page opens, so later pages are not watched.
            var page = OpenData(sensors, sensor.Mac, signal: true);
            HeadlessForms.PageAppeared -= watch;

            var stored = dal.GetSensorByUUID(uuid);
            // The number of samples the simulated sensor has logged up to its current time; the
            // first download must fetch all of them.
            var count = sensor.SamplesAt(sensor.Now);
            Assert.Equal(count, stored.TemperaturesData.Count);
            AssertTemperatures(sensor, stored.TemperaturesData);
            // The log interval, firmware, hardware and model are read from the device during the
            // download; the firmware and hardware strings are what the simulated sensor reports.
            Assert.Equal((sensor.IntervalMinutes, "52", "10", sensor.Model), (stored.LogInterval, stored.FirmwareVersion, stored.HardwareVersion, stored.ModelNumber));
            // The stored start time may be up to 61 s after the simulated start, and never before
            // it.
            Assert.InRange(stored.StartTimeAt - DateTimeTool.ConvertDateTimeToTimestampInSecond(sensor.StartedAt), 0, 61);
            Assert.True(popupShown);
            // Once the download is finished, the popup is gone from the page's content.
            Assert.False(page.Content is Grid g && g.Children.Any(c => c is PopupDialogDownloadingView));
            var detail = page.detailViewModel;
            Assert.True(RunUntil(() => detail.MaximumTemperature != null && detail.SensorStatus != null));
            // The status shows the latest reading, parsed with the invariant culture, within 0.1
            // °C of the simulated current temperature.
            Assert.InRange(double.Parse(detail.SensorStatus, CultureInfo.InvariantCulture) - sensor.TemperatureAt(sensor.Now), -0.1, 0.1);
            Assert.Equal(stored.TemperaturesData.Max().ToString("0.0", CultureInfo.InvariantCulture), detail.MaximumTemperature);
            Assert.Equal(stored.TemperaturesData.Min().ToString("0.0", CultureInfo.InvariantCulture), detail.MinimumTemperature);
            // The temperature graph plots one point for each stored sample.
            Assert.Equal(count, page.SensorTemperatureGraphViewModel.DataPointsMain.Count);

            // Left, three more samples logged, opened again.
            ((SensorDataViewModel)page.BindingContext).BackButtonPressed(null);
            Head.Shown<SensorsPage>();
            // Moves the simulated clock on by three log intervals, so the sensor logs exactly
            // three new samples.
            sensor.Advance(TimeSpan.FromMinutes(3 * sensor.IntervalMinutes));
            OpenData(sensors, sensor.Mac, signal: true);
            Assert.Equal(count + 3, stored.TemperaturesData.Count);
            AssertTemperatures(sensor, stored.TemperaturesData);
            // The second download starts at the old count, so only the three new samples are
            // fetched and appended.
            Assert.Equal(count, GTBLEManager.Instance().CurrentSensor.StartingLogCount);
            ((SensorDataViewModel)HeadlessForms.VisiblePage.BindingContext).BackButtonPressed(null);

            Head.Shown<SensorsPage>();
            // Out of range, the data page opens offline and shows the stored data without
            // downloading anything.
            sensor.InRange = false;
            page = OpenData(sensors, sensor.Mac, signal: false);
            Assert.Equal(StringService.GetLocalizedString("sensor_data_offline"), page.detailViewModel.SensorStatus);
            Assert.Equal(count + 3, stored.TemperaturesData.Count);
            GTBLEManager.Instance().StopScanning();
        }

        // A sensor downloaded earlier, now out of range: 20 samples an hour apart, 10 °C rising by 1 °C an hour.
        static readonly long StartedAt = DateTimeTool.GetUTCDateTimeStampInSecond() / 3600 * 3600 - 48 * 3600;

        /// <summary>
        /// Builds an unsaved sensor from that start with 20 samples from 10 °C to 29 °C, a
        /// 60-minute interval and a MAC that no simulated sensor uses. change edits it before it is
        /// returned.
        /// </summary>
        static Sensor Downloaded(Action<Sensor> change = null)
        {
            var sensor = new Sensor { Name = "Slab 9", MacAddress = "00:07:80:1A:00:09", DeviceType = (int)DeviceType.LanviNo, LogInterval = 60, StartTimeAt = StartedAt };
            sensor.SetTemperatures(Enumerable.Range(0, 20).Select(i => 10f + i).ToList());
            change?.Invoke(sensor);
            return sensor;
        }

        [Fact]
        public void ASensorsDataFollowItsPouringTimeAndMixAndAPhotoIsStoredForUpload()
        {
            var uuid = "";
            var sensors = OpenSensors(Start((dal, s) =>
            {
                // Poured 2 h 20 min after the start, between two samples.
                var sensor = Downloaded(x => { x.Mix = Mix(dal, TtfMix); x.PouringTimeAt = StartedAt + 8400; });
                dal.AddSensorToSection(sensor, s);
                uuid = sensor.UUID;
            }));
            var page = OpenData(sensors, "00:07:80:1A:00:09", signal: false);
            var data = (SensorDataViewModel)page.BindingContext;
            var detail = page.detailViewModel;
            var stored = dal.GetSensorByUUID(uuid);
            // Runs the sensor's own calculation on a copy of the stored one and expects the page
            // to show the same maturity and strength. Each graph has 20 samples plus one point for
            // the pouring time, placed at index pouringPoint.
            void AssertComputed(int pouringPoint)
            {
                var expected = stored.Copy();
                expected.ExecuteCalculation();
                Assert.True(RunUntil(() => detail.Maturity == expected.LocalMaturityString && detail.Strength == expected.LocalStrengthString));
                // The maximum is the last sample (10 + 19 = 29); the minimum comes from the
                // computed copy.
                Assert.Equal((expected.LocalMinimumTemperatureString, "29.0"), (detail.MinimumTemperature, detail.MaximumTemperature));
                foreach (var graph in new[] { page.SensorMaturityGraphViewModel, page.SensorStrengthGraphViewModel })
                {
                    // The samples and the pouring point.
                    Assert.Equal(21, graph.DataPointsMain.Count);
                    Assert.Equal(stored.LocalPouringTime, graph.DataPointsMain[pouringPoint].XValue);
                }
            }
            // Pouring at 2 h 20 min puts the pouring point after the samples at 0, 1 and 2 h, at
            // index 3.
            AssertComputed(3);
            // The minimum is 12.0, the sample at 2 h, so samples before that one are left out.
            Assert.Equal("12.0", detail.MinimumTemperature);

            var poured = stored.LocalStartTime.AddHours(5).AddMinutes(20);
            // Queues the date and time answers for the date and time prompts that PickPouringTime
            // opens.
            StandIn.Answer(poured.Date, poured.TimeOfDay);
            detail.PickPouringTime.Execute(null);
            Assert.True(RunUntil(() => stored.LocalPouringTime == poured));
            // At 5 h 20 min the pouring point moves to index 6, and the minimum becomes the 15.0
            // of the sample at 5 h.
            AssertComputed(6);
            Assert.Equal("15.0", detail.MinimumTemperature);

            PickMix(detail.PickMix, EaMix);
            Head.Shown<SensorDataPage>();
            // Changing the mix updates the stored sensor, and the values are computed again for
            // the new mix.
            Assert.True(RunUntil(() => stored.Mix?.Name == EaMix));
            AssertComputed(6);

            // Queues the gallery choice for the photo prompt.
            StandIn.Answer(StringService.GetLocalizedString("all_photo"));
            data.AddImageCommand.Execute(null);
            Assert.True(RunUntil(() => stored.Image != null));
            // The image is stored with a link that starts with the sensor's UUID, and it is also
            // listed among the images, where it presumably waits for upload.
            Assert.StartsWith(uuid, stored.ImageLink);
            Assert.True(data.IsVisibleImage);
            Assert.Contains(dal.GetAllImages(), image => image.OwnerSensor?.UUID == uuid);
        }

        [Fact]
        public void APouringTimeBeforeTheStartIsRefusedAndOneCanBeSetWithoutAStartTime()
        {
            var uuids = new List<string>();
            var sensors = OpenSensors(Start((dal, s) =>
            {
                // The second sensor has another MAC and no start time (0), so pouring cannot be
                // checked against a start.
                foreach (var sensor in new[] { Downloaded(), Downloaded(x => { x.MacAddress = "00:07:80:1A:00:08"; x.StartTimeAt = 0; }) })
                {
                    dal.AddSensorToSection(sensor, s);
                    uuids.Add(sensor.UUID);
                }
            }));
            var page = OpenData(sensors, "00:07:80:1A:00:09", signal: false);
            // Two hours before the first sensor's start, which is refused.
            var before = dal.GetSensorByUUID(uuids[0]).LocalStartTime.AddHours(-2);
            StandIn.Answer(before.Date, before.TimeOfDay);
            page.detailViewModel.PickPouringTime.Execute(null);
            Assert.True(RunUntil(() => StandIn.Records.Any(r => r.StartsWith("UserDialogs.Alert") && r.Contains("pouring time is invalid"))));
            // Asked again, and cancelled.
            Assert.Equal(2, StandIn.Records.Count(r => r.StartsWith("UserDialogs.DatePrompt")));
            // The refusal leaves the pouring time unset (0).
            Assert.Equal(0, dal.GetSensorByUUID(uuids[0]).PouringTimeAt);
            ((SensorDataViewModel)page.BindingContext).BackButtonPressed(null);

            Head.Shown<SensorsPage>();
            page = OpenData(sensors, "00:07:80:1A:00:08", signal: false);
            // Midnight today minus 20 hours, in local time; with no start time, this is accepted
            // as it is.
            var poured = DateTime.Now.Date.AddHours(-20);
            StandIn.Answer(poured.Date, poured.TimeOfDay);
            page.detailViewModel.PickPouringTime.Execute(null);
            Assert.True(RunUntil(() => dal.GetSensorByUUID(uuids[1]).LocalPouringTime == poured));
        }

        // Two days of a constant 30 °C, logged hourly; poured half an hour after the start.
        static Sensor Poured(ConcreteMix mix)
        {
            // 49 hourly samples span 48 h; pouring 1800 s after the start leaves 47.5 h of curing
            // at 30 °C.
            var sensor = Downloaded(x => x.Mix = mix);
            sensor.SetTemperatures(Enumerable.Repeat(30f, 49).ToList());
            sensor.PouringTimeAt = StartedAt + 1800;
            return sensor;
        }

        /// <summary>
        /// Method "a" and method "b" are the TTF and the EA mix here; their A, B, datum, T and Q
        /// values feed the expected results below.
        /// </summary>
        static readonly ConcreteMix Ttf = new ConcreteMix { Method = "a", A = -20.5, B = 14.2, Datum = -10 };
        static readonly ConcreteMix Ea = new ConcreteMix { Method = "b", A = 2.5, B = 13, T = 20, Q = 5000 };

        [Fact]
        public void MaturityAndStrengthFollowTheMixsMethodAndTheUnitSetting()
        {
            // Started with the defaults only so that the unit setting and the calculations have an
            // app to run in; no pages are used.
            Head.Start();
            // TTF: (30 - datum) °C over 47.5 h after pouring; EA: 47.5 h at 30 °C as days at the mix's 20 °C.
            var ttfMaturity = 40 * 47.5;
            // Arrhenius factor at 303 K against the mix's 293 K with Q = 5000, about 1.756, times
            // 47.5/24 days gives about 3.48 equivalent days.
            var eaMaturity = Math.Exp(-5000 * (1 / 303.0 - 1 / 293.0)) * 47.5 / 24;
            var cases = new[]
            {
                (Ttf, UnitType.Metric, ttfMaturity, -20.5 + 14.2 * Math.Log10(ttfMaturity)),
                (Ttf, UnitType.Imperial, ttfMaturity * 1.8, 145.038 * (-20.5 + 14.2 * Math.Log10(ttfMaturity))),
                (Ea, UnitType.Metric, eaMaturity, 2.5 + 13 * Math.Log10(eaMaturity)),
                (Ea, UnitType.Imperial, eaMaturity, 145.038 * (2.5 + 13 * Math.Log10(eaMaturity))),
            };
            // For each case the unit is set first and a fresh sensor is built, so one case never
            // reuses another's results. In imperial the TTF maturity is scaled by 1.8 and the EA
            // maturity, counted in days, is unchanged, while every strength is converted to psi by
            // 145.038.
            foreach (var (mix, unit, maturity, strength) in cases)
            {
                AppSettingValues.SetUnit(unit);
                var sensor = Poured(mix);
                sensor.ExecuteCalculation();
                // One maturity value for each of the 49 samples.
                Assert.Equal(49, sensor.LocalMaturityData.Count);
                // Results are compared as ratios within 0.01 %, so one tolerance fits both MPa and
                // psi.
                Assert.InRange(sensor.Maturity.Value / maturity, 0.9999, 1.0001);
                Assert.InRange(sensor.Strength.Value / strength, 0.9999, 1.0001);
            }

            // An EA mix without its Q gives nothing, and neither does a sensor whose mix is taken away.
            var noQ = Poured(new ConcreteMix { Method = "b", A = 2.5, B = 13, T = 20 });
            noQ.ExecuteCalculation();
            Assert.Null(noQ.Maturity);
            var unassigned = Poured(Ttf);
            // Calculated once with the mix, then again after the mix is removed, so the second
            // result must clear the first one's values.
            unassigned.ExecuteCalculation();
            unassigned.Mix = null;
            unassigned.ExecuteCalculation();
            Assert.Equal(("-", "-"), (unassigned.LocalMaturityString, unassigned.LocalStrengthString));
        }

        [Fact]
        public void ThresholdLimitsAreCheckedAndDrawnInTheUnitSetting()
        {
            Head.Start();
            var threshold = new ParameterThreshold { TempLimitLower = 5, TempLimitUpper = 40, StrengthLimit = 30, HumidityLimitLower = 50 };
            var outside = Downloaded(x => x.Threshold = threshold);
            // 4 is below the lower limit of 5 and 41 is above the upper limit of 40, so both
            // temperature flags are set.
            outside.SetTemperatures(new List<float> { 4, 20, 41 });
            outside.ExecuteCalculation();
            Assert.True(outside.IsMinimumTemperatureLimitReached && outside.IsMaximumTemperatureLimitReached);
            var inside = Downloaded(x => x.Threshold = threshold);
            // 6 and 39 lie inside 5 to 40, so neither temperature flag is set.
            inside.SetTemperatures(new List<float> { 6, 20, 39 });
            inside.ExecuteCalculation();
            Assert.False(inside.IsMinimumTemperatureLimitReached || inside.IsMaximumTemperatureLimitReached);
            // A LanviNo sensor measures no humidity, so no humidity limit is reached.
            Assert.Null(inside.MinimumHumidity);
            Assert.False(inside.IsMinimumHumidityLimitReached);

            // About 26 MPa (3779 psi): below a 30 MPa limit, above a 20 MPa one, in either unit; the graph's line is the limit.
            foreach (var unit in new[] { UnitType.Metric, UnitType.Imperial })
            {
                AppSettingValues.SetUnit(unit);
                // A 30 °C pour with the TTF mix gives about 26 MPa, the same sensor in both units.
                var sensor = Poured(Ttf);
                sensor.Threshold = threshold;
                sensor.ExecuteCalculation();
                Assert.False(sensor.IsStrengthLimitReached);
                // In imperial the threshold line is drawn at 30 × 145.0377 ≈ 4351 psi.
                var limit = unit == UnitType.Metric ? 30 : 30 * 145.0377;
                Assert.InRange(new SensorGraphViewModel(sensor, ChartType.Strength).ThresholdLowerValueMain.Value - limit, -0.01, 0.01);
                // The flag follows the threshold's current limit without another calculation; the
                // limit is put back to 30 for the imperial pass.
                threshold.StrengthLimit = 20;
                Assert.True(sensor.IsStrengthLimitReached);
                threshold.StrengthLimit = 30;
            }
            // The humidity graph draws the lower humidity limit as it is, even though the sensor
            // has no humidity data.
            Assert.Equal(50.0, new SensorGraphViewModel(inside, ChartType.Humidity).ThresholdLowerValueMain.Value);
        }

        [Fact]
        public void ThermistorReadingsDecodeToTheirTemperatures()
        {
            // The 10 kΩ NTC against 10 kΩ on 11 bits: a resistance ratio r to 25 °C reads 2047 r / (1 + r).
            foreach (var (ratio, celsius) in new[] { (3.2657, 0.0), (1.0, 25.0), (0.35921, 50.0) })
                Assert.InRange(Equation.CalculateTemperature((int)Math.Round(2047 * ratio / (1 + ratio))) - celsius, -0.15, 0.15);
        }
    }
}
