// Stands in for the company cloud's storage: the seed (users, companies, producers with plants and mixes, latest app
// version, demo project) and what the app syncs (projects, thresholds, devices, issued tokens), kept in memory and,
// when a data file is given, written to it after every change.
namespace Cloud
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class Owned
    {
        // "company:<uuid>", "device:<device uuid>" or "demo"
        public string Owner;
        public JObject Json;
    }

    public class Session
    {
        // null for an anonymous (device) token
        public string UserName;
        public string Device;
        public DateTime IssuedAt;
    }

    public class State
    {
        public Dictionary<string, Owned> Projects = new Dictionary<string, Owned>();
        public Dictionary<string, Owned> Thresholds = new Dictionary<string, Owned>();
        public Dictionary<string, JObject> Devices = new Dictionary<string, JObject>();
        public Dictionary<string, Session> Tokens = new Dictionary<string, Session>();
    }

    public class Store
    {
        public readonly object Lock = new object();
        public readonly JObject Seed;
        public readonly State State;
        public readonly int PageSize;
        public readonly List<JObject> Requests = new List<JObject>();
        // sensor uuid -> data_updated_at the app reported when asked to push data (a data-only push omits it)
        public readonly Dictionary<string, long> PendingDataUpdatedAt = new Dictionary<string, long>();
        readonly string dataFile;

        public Store(string seedFile, string dataFile, int pageSize)
        {
            Seed = JObject.Parse(File.ReadAllText(seedFile));
            this.dataFile = dataFile;
            PageSize = pageSize;
            State = dataFile != null && File.Exists(dataFile)
                ? JsonConvert.DeserializeObject<State>(File.ReadAllText(dataFile))
                : new State();

            var folder = Path.GetDirectoryName(Path.GetFullPath(seedFile));
            foreach (var producer in Producers.Where(p => p["logo_file"] != null))
            {
                var bytes = File.ReadAllBytes(Path.Combine(folder, (string)producer["logo_file"]));
                producer["logo"] = "data:image/png;base64," + Convert.ToBase64String(bytes);
                producer.Remove("logo_file");
            }

            AddSeed(State.Projects, "projects");
            AddSeed(State.Thresholds, "thresholds");
        }

        void AddSeed(Dictionary<string, Owned> target, string key)
        {
            foreach (var item in Items(Seed, key))
            {
                var owner = (bool?)item["is_demo"] == true ? "demo" : "company:" + (string)item["company_uuid"];
                target.TryAdd((string)item["uuid"], new Owned { Owner = owner, Json = item });
            }
        }

        public static IEnumerable<JObject> Items(JToken parent, string key)
        {
            return (parent?[key] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        public IEnumerable<JObject> Producers => Items(Seed, "producers");

        public bool HasMix(string uuid)
        {
            return Producers.SelectMany(p => Items(p, "plants")).SelectMany(p => Items(p, "mixes")).Any(m => (string)m["uuid"] == uuid);
        }

        public JObject User(string name)
        {
            return Items(Seed, "users").FirstOrDefault(u => string.Equals((string)u["username"], name, StringComparison.OrdinalIgnoreCase)
                || string.Equals((string)u["email"], name, StringComparison.OrdinalIgnoreCase));
        }

        public JObject Company(string uuid)
        {
            return Items(Seed, "companies").FirstOrDefault(c => (string)c["uuid"] == uuid);
        }

        public Session Session(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            State.Tokens.TryGetValue(authorization.Substring(7).Trim(), out var session);
            return session;
        }

        public string CompanyOf(Session session)
        {
            return session.UserName == null ? null : (string)User(session.UserName)?["company_uuid"];
        }

        public string Owner(Session session)
        {
            return session.UserName == null ? "device:" + session.Device : "company:" + CompanyOf(session);
        }

        public string Issue(string userName, string device)
        {
            var token = Guid.NewGuid().ToString("N");
            State.Tokens[token] = new Session { UserName = userName, Device = device, IssuedAt = DateTime.UtcNow };
            Save();
            return token;
        }

        public void Save()
        {
            if (dataFile != null)
            {
                File.WriteAllText(dataFile, JsonConvert.SerializeObject(State, Formatting.Indented));
            }
        }
    }
}
