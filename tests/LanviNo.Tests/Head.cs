using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LanviNo.Headless;
using Newtonsoft.Json.Linq;
using StandIns;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanviNo.Tests
{
    /// <summary>Starts the program through the head, each time in a new data folder unless one is given.</summary>
    public static class Head
    {
        public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "lanvino-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>Starts the app as a new process would, in the Local environment against the stand-in servers.</summary>
        public static Application Start(string appClass = null, string dataFolder = null, string link = null)
        {
            // A restart ends what the earlier start still has under way: its answers must not land in this one.
            if (dataFolder != null && Directory.Exists(dataFolder) && StandIns.Host.HeadlessForms.VisiblePage != null)
                Settle();
            StandIn.Reset();
            ResetProcessState();
            var app = Program.Start(new HeadOptions { DataFolder = dataFolder ?? NewDataFolder(), AppClass = appClass, Environment = "Local", ServerAddress = "127.0.0.1", Link = link });
            // Set by a static initializer in a new process: the download manager's BLE manager of this start.
            SetStatic(typeof(Core.UI.SyncTasks.BLEDataDowloadingTaskManager), "gtBLEManagerInstance", Core.BLE.GTBLEManager.Instance());
            // The test's thread is the program's main thread: what a tap starts there goes on in the main loop.
            SynchronizationContext.SetSynchronizationContext(StandIns.Host.HeadlessForms.Run(() => Task.FromResult(SynchronizationContext.Current)));
            return app;
        }

        /// <summary>The static state a real restart would lose.</summary>
        static void ResetProcessState()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            SetStatic(typeof(Core.Authentication.Model.Account), "_instance", null);
            SetStatic(typeof(Core.Utility.Services.DeviceInformation), "_deviceUUID", null);
            SetStatic(typeof(Core.DAL.DBServices.DALServiceManager), "_instance", null);
            SetStatic(typeof(Core.DAL.APICloudServices.CloudServiceManager), "_current", null);
            SetStatic(typeof(Core.BLE.GTBLEManager), "_instance", null);
            SetStatic(typeof(Core.UI.Utility.SelectedProducerManager), "_selectedProducer", null);
            SetStatic(typeof(Core.UI.Utility.SelectedProducerManager), "_selectedPlantUUIDList", null);
            foreach (var folder in new[] { "_deviceRoot", "_smartRockRootFolder", "_smartRockImageFolder" }) SetStatic(typeof(Core.Utility.FileManager), folder, null);
            foreach (var flag in typeof(Core.UI.SyncTasks.SyncCloudTaskManager).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)) flag.SetValue(null, Activator.CreateInstance(flag.FieldType));
            SetStatic(typeof(Core.UI.SyncTasks.SyncDeviceInfoTaskManager), "VersionChecked", false);
            SetStatic(typeof(Core.UI.App), "_backgroundServicesStarted", false);
            // The object database keeps open files in memory until every instance is closed.
            var realm = typeof(Realms.Realm);
            ((System.Collections.IDictionary)realm.Assembly.GetType("Realms.Store").GetField("Open", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            SetStatic(realm, "_cache", null);
        }

        static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        // Waits while the app talks to the cloud, as a user waits for its loading dialog: until every request has
        // its answer and none came for a second.
        public static void Settle()
        {
            string last = null;
            var quietSince = DateTime.UtcNow;
            Assert.True(StandIns.Host.HeadlessForms.RunUntil(() =>
            {
                System.Threading.Thread.Sleep(50);
                var requests = CloudStandIn.Requests();
                // The stand-in keeps the last 500 requests: the newest one tells whether another came.
                if (requests.LastOrDefault()?.ToString() != last || requests.Any(r => r["status"] == null))
                {
                    last = requests.LastOrDefault()?.ToString();
                    quietSince = DateTime.UtcNow;
                }
                return DateTime.UtcNow - quietSince > TimeSpan.FromSeconds(1);
            }, TimeSpan.FromSeconds(30)), "the app's requests settled");
        }

        /// <summary>Pumps the main loop until a page of type T is on screen, and returns it.</summary>
        public static T Shown<T>() where T : Page
        {
            Assert.True(StandIns.Host.HeadlessForms.RunUntil(() => StandIns.Host.HeadlessForms.VisiblePage is T, TimeSpan.FromSeconds(10)), typeof(T).Name + " not shown but " + StandIns.Host.HeadlessForms.VisiblePage);
            return (T)StandIns.Host.HeadlessForms.VisiblePage;
        }
    }

    /// <summary>What the cloud stand-in received and stores (its debug endpoints).</summary>
    public static class CloudStandIn
    {
        const string Address = "http://127.0.0.1:8000/_standin/";

        public static JArray Requests() => JArray.Parse(new HttpClient().GetStringAsync(Address + "requests").Result);

        public static JObject State() => JObject.Parse(new HttpClient().GetStringAsync(Address + "state").Result);
    }
}
