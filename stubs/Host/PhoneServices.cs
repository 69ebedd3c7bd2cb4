// Stand-ins for the Android-bound services of 007 (LanviNo/Droid, SharedCode/Utility/Services): the key-value
// storage over SharedPreferences (here a JSON file in the data folder), the platform ILocalize, the installed app's
// version, the location settings screen and the Bluetooth state receiver (no adapter here: it never fires).
namespace StandIns.Host
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.Json;
    using Core.Utility;
    using Core.Utility.EventArgs;
    using Core.Utility.Services;
    using Xamarin.Forms;

    /// <summary>ILocalStorage keeping int, string and bool values in one file; null removes a key, Commit writes.</summary>
    public class FileLocalStorage : ILocalStorage
    {
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public FileLocalStorage(string folder)
        {
            path = Path.Combine(folder, "local_storage.json");
            if (!File.Exists(path))
                return;
            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
            {
                values[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32()
                    : pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString()
                    : (object)pair.Value.GetBoolean();
            }
        }

        public void Commit()
        {
            lock (values) File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        public void Remove(string key)
        {
            lock (values) values.Remove(key);
        }

        public void Save(string key, object myValue)
        {
            if (myValue == null)
                Remove(key);
            else
                lock (values) values[key] = myValue;
        }

        public string GetString(string key) => Get(key) as string;

        public bool GetBool(string key) => Get(key) is bool b && b;

        public int GetInt(string key) => Get(key) is int i ? i : 0;

        object Get(string key)
        {
            lock (values) return values.TryGetValue(key, out var value) ? value : null;
        }
    }

    /// <summary>The platform ILocalize: the current UI culture.</summary>
    public class Localize : ILocalize
    {
        public static void Init()
        {
            DependencyService.RegisterSingleton<ILocalize>(new Localize());
        }

        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentUICulture = ci;
        }
    }

    public class AppInfo : IAppInfo
    {
        public string AppVersion => "1.0.0";
    }

    public class SettingsService : ISettingsService
    {
        public void OpenLocationSettings()
        {
            StandIn.Record("Settings: open location settings");
        }
    }

    public class ReceiverManager : IReceiverManager
    {
        public event EventHandler<DoneEventArgs> BluetoothStateChanged = delegate { };

        public void registerBluetoothStateChangedReceiver()
        {
        }

        public void unregisterBluetoothStateChangedReceiver()
        {
        }
    }
}
