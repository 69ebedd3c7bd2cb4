// Stands in for Xam.Plugin.Connectivity (CrossConnectivity): always connected; IsRemoteReachable really tries a TCP
// connection, so a stopped server reads as unreachable.
namespace Plugin.Connectivity
{
    using System;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using StandIns;

    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }

    public static class CrossConnectivity
    {
        public static bool IsSupported => true;

        public static IConnectivity Current { get; } = new TcpConnectivity();

        public static void Dispose()
        {
        }
    }

    internal class TcpConnectivity : IConnectivity
    {
        public bool IsConnected => true;

        /// <summary>The callers pass the server's URL as host: its host, and its port when it names one, are tried.</summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                host = uri.Host;
                port = uri.IsDefaultPort ? port : uri.Port;
            }
            var reachable = false;
            try
            {
                using (var client = new TcpClient())
                using (var timeout = new CancellationTokenSource(msTimeout))
                {
                    await client.ConnectAsync(host, port, timeout.Token);
                    reachable = true;
                }
            }
            catch (Exception)
            {
            }
            Say.Record("Connectivity.IsRemoteReachable", host + ":" + port, "-> " + reachable);
            return reachable;
        }
    }
}
