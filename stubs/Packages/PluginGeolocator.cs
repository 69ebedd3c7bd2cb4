// Stands in for Xam.Plugin.Geolocator (CrossGeolocator): location is enabled and the current position is (0, 0);
// each position asked is recorded.
namespace Plugin.Geolocator.Abstractions
{
    using System.Threading.Tasks;

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(System.TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    using System.Threading.Tasks;
    using Plugin.Geolocator.Abstractions;
    using StandIns;

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new FixedGeolocator();
    }

    internal class FixedGeolocator : IGeolocator
    {
        public bool IsGeolocationEnabled => true;

        /// <summary>
        /// The timeout is ignored here and the call never fails, unlike the plugin, which can time
        /// out.
        /// </summary>
        public Task<Position> GetPositionAsync(System.TimeSpan? timeout = null)
        {
            Say.Record("Geolocator.GetPosition", "-> 0, 0");
            return Task.FromResult(new Position());
        }
    }
}
