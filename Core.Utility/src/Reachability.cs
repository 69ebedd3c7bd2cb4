/*
 * Reports network connectivity through the Connectivity plugin, answering true in mockup mode or
 * where the plugin is unsupported.
 */
using Plugin.Connectivity;
using System.Threading.Tasks;

namespace Core.Utility
{
    public static class Reachability
    {
        public static bool IsReachable
        {
            get
            {
                if (GlobleValues.IsMockup) return true;
                if (!CrossConnectivity.IsSupported) return true;
                var c = CrossConnectivity.Current;
                try
                {
                    return c.IsConnected;
                }
                finally
                {
                    CrossConnectivity.Dispose();
                }
            }
        }

        public static async Task<bool> IsServerReachableAndRunning()
        {
            if (GlobleValues.IsMockup) return true;
            if (!IsReachable) return false;
            // Probes the configured server host on port 80 with a 5000 ms timeout, only after the
            // basic connectivity check passes.
            return await CrossConnectivity.Current.IsRemoteReachable(Core.Utility.Properties.PropertyGenerator.GetServerPort(), 80, 5000);  
        }
    }
}
