// Stands in for Microsoft.AppCenter with its Analytics and Crashes services: starts, events and errors are recorded;
// the install id is one Guid per process.
namespace Microsoft.AppCenter
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using StandIns;

    public enum LogLevel { Verbose }

    public static class AppCenter
    {
        /// <summary>
        /// A new id is made for each run here, whereas App Center keeps an install's id across
        /// launches.
        /// </summary>
        static readonly Guid installId = Guid.NewGuid();

        public static LogLevel LogLevel { get; set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Say.Record("AppCenter.Start", string.Join(", ", services.Select(s => s.Name)));
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            return Task.FromResult<Guid?>(installId);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    using System.Collections.Generic;
    using System.Linq;
    using StandIns;

    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Say.Record("Analytics.TrackEvent", name, string.Join(", ", (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using StandIns;

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Say.Record("Crashes.TrackError", exception?.GetType().Name + ": " + exception?.Message, string.Join(", ", (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)));
        }
    }
}
