// Stands in for Plugin.SecureStorage (CrossSecureStorage): values kept as JSON in StandIn.DataFolder/securestorage.json,
// so they survive a restart.
namespace Plugin.SecureStorage
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;
    using StandIns;

    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);
        bool SetValue(string key, string value);
    }

    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new FileSecureStorage();
    }

    internal class FileSecureStorage : ISecureStorage
    {
        static readonly object locker = new object();

        static string FilePath => Path.Combine(StandIn.DataFolder, "securestorage.json");

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        public string GetValue(string key, string defaultValue = null)
        {
            lock (locker)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool SetValue(string key, string value)
        {
            lock (locker)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(StandIn.DataFolder);
                // The values are written as plain JSON text, not encrypted as in the plugin's
                // platform key stores.
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }
        }
    }
}
