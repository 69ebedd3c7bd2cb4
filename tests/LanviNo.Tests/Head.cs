using System;
using System.IO;
using LanviNo.Headless;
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

        public static Application Start(string appClass = null, string dataFolder = null)
        {
            StandIn.Reset();
            return Program.Start(new HeadOptions { DataFolder = dataFolder ?? NewDataFolder(), AppClass = appClass });
        }
    }
}
