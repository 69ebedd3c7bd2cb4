// Stands in for Xam.Plugin.DeviceInfo (CrossDeviceInfo): the fixed description of a headless Android phone.
namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform { Android, iOS }

    /// <summary>
    /// Only Phone exists here; the plugin's Idiom also has Tablet, Desktop and others.
    /// </summary>
    public enum Idiom { Phone }

    public interface IDeviceInfo
    {
        string Model { get; }
        string Version { get; }
        Platform Platform { get; }
        Idiom Idiom { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new HeadlessPhone();
    }

    internal class HeadlessPhone : IDeviceInfo
    {
        public string Model => "Headless Phone";
        public string Version => "10";
        public Platform Platform => Platform.Android;
        public Idiom Idiom => Idiom.Phone;
    }
}
