/*
 * Immutable pair of connection options; both flags default to false, and None is never assigned,
 * so it equals default(ConnectParameters).
 */
namespace Core.BLE
{
    public struct ConnectParameters
    {
        public bool AutoConnect { get; }

        public bool ForceBleTransport { get; }

        public static ConnectParameters None { get; }

        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false) : this()
        {
            AutoConnect = autoConnect;
            ForceBleTransport = forceBleTransport;
        }
    }
}
