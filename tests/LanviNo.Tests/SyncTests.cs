/*
 * Exercises cloud sync end to end in one process, with each data folder acting as one device.
 * Start boots the DAL app on a folder, refreshes the HTTP clients and can log in. Tests then
 * change entities through the DAL, push and pull with CloudServiceManager, restart on another
 * folder and read back what arrived. HeadlessForms.Run blocks on each async call, so the asserts
 * see its finished result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using StandIns.Host;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>Project, threshold and producer sync, imports and the demo project against the cloud stand-in.</summary>
    public class SyncTests
    {
        const string DemoProject = "684c0b9a-7153-43a6-965a-b468355e1589";
        const string Producer = "b1000000-0000-4000-8000-000000000001";

        /// <summary>
        /// Casts the registered authentication manager to the concrete CloudServiceManager to reach
        /// its sync methods.
        /// </summary>
        static CloudServiceManager Cloud => (CloudServiceManager)ServiceLocator.GetService<ICloudAuthenticationServiceManager>();

        /// <summary>
        /// Each call starts the app again, so callers reassign dal after every Start and read only
        /// from the returned manager. With login false the device stays anonymous, and the producer
        /// and sharing tests depend on that.
        /// </summary>
        static DALServiceManager Start(string dataFolder = null, bool login = false)
        {
            Head.Start("Core.DAL.LanviNo.App", dataFolder);
            Cloud.UpdateHttpClientServices();
            if (login)
                HeadlessForms.Run(() => Cloud.LanviNoLoginAsync(new Account(AccountType.Cloudbased) { UserName = AuthTests.User, Password = AuthTests.Password }));
            return DALServiceManager.UISingleton();
        }

        static T Run<T>(Func<Task<T>> body) => HeadlessForms.Run(body);

        static void Sync() => Assert.True(Run(() => Cloud.SyncProjectsAsync(null, CancellationToken.None)));

        // An edit made on this device at edited_at + seconds.
        static void Edit<T>(DALServiceManager dal, T entity, Action<T> change, long seconds) where T : IEntity
        {
            dal.StartTransaction();
            change(entity);
            // Moving EditedAt forward by the given seconds decides which device's edit counts as
            // newer. An edit bumped by 20 beats one bumped by 10. The change and the bump share
            // one transaction so they commit together.
            entity.EditedAt += seconds;
            dal.CommitTransaction();
        }

        [Fact]
        public void ACompanysProjectsAndThresholdsReachItsOtherDevicesAndTheLaterEditWins()
        {
            var deviceA = Head.NewDataFolder();
            var deviceB = Head.NewDataFolder();
            var dal = Start(deviceA, login: true);
            var threshold = new ParameterThreshold { Name = "Cold", TempLimitLower = 5 };
            dal.Add(threshold);
            var project = new Project { Name = "Bridge" };
            dal.Add(project);
            var section = new Section { Name = "Deck" };
            dal.AddSectionToProject(section, project);
            var sensor = new Sensor { Name = "S1", MacAddress = "AA:BB" };
            sensor.SetTemperatures(new List<float> { 20, 21.5f });
            dal.AddSensorToSection(sensor, section);
            // The threshold is linked on the sensor, so device B can reach it through
            // pulled.Threshold after its pull.
            dal.LinkThresholdToSensor(threshold, sensor);
            Sync();

            dal = Start(deviceB, login: true);
            Sync();
            var pulled = dal.GetSensorByUUID(sensor.UUID);
            Assert.Equal(new[] { 20f, 21.5f }, pulled.TemperaturesData);
            Assert.Equal("Deck", pulled.Section.Name);
            Assert.Equal("Cold", pulled.Threshold.Name);
            Assert.Contains(dal.GetActiveProjects(), p => p.UUID == project.UUID);

            // B edits the project later than A does, A the threshold later than B does.
            Edit(dal, dal.GetProjectByUUID(project.UUID), p => p.Name = "Bridge B", 20);
            Edit(dal, dal.GetThresholdByUUID(threshold.UUID), t => t.Name = "Cold B", 10);
            Sync();
            dal = Start(deviceA);
            Edit(dal, dal.GetProjectByUUID(project.UUID), p => p.Name = "Bridge A", 10);
            Edit(dal, dal.GetThresholdByUUID(threshold.UUID), t => t.Name = "Cold A", 20);
            Sync();
            dal = Start(deviceB);
            Sync();

            // After B's final pull both devices must agree. The project keeps B's name because B
            // bumped it by 20 and A only by 10. The threshold keeps A's name because A bumped it
            // by 20 against B's 10.
            foreach (var device in new[] { dal, Start(deviceA) })
            {
                Assert.Equal("Bridge B", device.GetProjectByUUID(project.UUID).Name);
                Assert.Equal("Cold A", device.GetThresholdByUUID(threshold.UUID).Name);
            }
        }

        [Fact]
        public void ProducersArriveWithPlantsMixesAndLogoAndAMixOnlySyncRefreshesOnlyMixes()
        {
            var dal = Start();

            Assert.True(Run(() => Cloud.SyncProducerAsync(null, CloudServiceManager.SyncProducerScope.All)));

            var producer = dal.GetProducerByUUID(Producer);
            Assert.StartsWith("data:image/png;base64,", producer.Logo);
            Assert.Contains(".theme-color", producer.Style);
            var plants = producer.Plants.ToDictionary(p => p.Name);
            Assert.Equal(new[] { "NW 30 MPa (TTF)", "NW 35 MPa (EA)" }, plants["North Plant"].Mixes.Select(m => m.Name).OrderBy(n => n));
            Assert.Empty(plants["Harbor Plant"].Mixes); // a company's mixes are not for an anonymous device
            Assert.Equal(2, dal.GetActiveProducers().Count());

            var mix = plants["North Plant"].Mixes.First(m => m.Name == "NW 30 MPa (TTF)");
            dal.StartTransaction();
            producer.Name = "Renamed";
            mix.Name = "Renamed";
            dal.CommitTransaction();
            // A MixOnly sync with EditedAt 0 brings back the mix name from the cloud but leaves
            // the local producer rename in place, as the next two asserts check.
            Assert.True(Run(() => Cloud.SyncProducerAsync(new Producer { UUID = Producer, EditedAt = 0 }, CloudServiceManager.SyncProducerScope.MixOnly)));

            Assert.Equal("NW 30 MPa (TTF)", mix.Name);
            Assert.Equal("Renamed", producer.Name);
        }

        [Fact]
        public void AnAnonymousDevicesProjectIsSharedAndImportedAndTheDemoAndAMixComeByUuid()
        {
            var dal = Start();
            var project = new Project { Name = "Shed" };
            dal.Add(project);
            dal.AddSectionToProject(new Section { Name = "Wall" }, project);
            Sync();
            // Requests the share URL with "&is_valid" appended and returns the body: "1" for the
            // synced project and "0" for a random UUID.
            string Valid(string uuid) => Run(() => HttpServiceManager.GetStringAsync(PropertyGenerator.GetShareURL(uuid) + "&is_valid"));
            Assert.Equal("1", Valid(project.UUID));
            Assert.Equal("0", Valid(Guid.NewGuid().ToString()));

            // A fresh anonymous start then imports the shared project by its UUID; an unknown UUID
            // makes the call return false instead of throwing.
            dal = Start();
            Assert.True(Run(() => Cloud.SyncWithProjectUUIDAsync(project.UUID)));
            Assert.False(Run(() => Cloud.SyncWithProjectUUIDAsync(Guid.NewGuid().ToString())));
            Assert.True(Run(() => Cloud.LoadDemoDataFromCloudAsync()));
            Assert.True(Run(() => Cloud.SyncWithMixUUIDAsync("a1000000-0000-4000-8000-000000000003")));

            Assert.Equal(new[] { "Wall" }, dal.GetProjectByUUID(project.UUID).Sections.Select(s => s.Name));
            var demo = dal.GetProjectByUUID(DemoProject);
            Assert.True(demo.IsDemo);
            // The demo project arrives with exactly one section holding exactly one sensor, whose
            // series has 96 readings.
            Assert.Equal(96, demo.Sections.Single().Sensors.Single().TemperaturesData.Count);
            Assert.Equal("Harbor Plant", dal.GetMixByUUID("a1000000-0000-4000-8000-000000000003").Plant.Name);
        }
    }
}
