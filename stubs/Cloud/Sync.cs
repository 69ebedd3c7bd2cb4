// Stands in for the company cloud's LanviNo sync API: the two-phase project/threshold sync (request: the server tells,
// per entity, PULL / PUSH / PUSH_ALL / ALREADY_SYNC from edited_at and the hashes the app sends; response: the app
// sends what it was asked to push) and the producer sync (producers, plants, mixes, style, logo).
namespace Cloud
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.AspNetCore.Http;
    using Newtonsoft.Json.Linq;
    using static Cloud.Store;

    public static class Sync
    {
        // SyncStatusType (005 JsonModel/SyncStatusType.cs)
        const int Pull = 0, Push = 1, AlreadySync = 2, PushAll = 3;
        const string AnonymousCompany = "d06fd794-3cca-4385-947e-9dd30e3638b1";

        static long Long(JToken o, string key) => (long?)o?[key] ?? 0;

        static bool Flag(JToken o, string key) => (bool?)o?[key] ?? false;

        static string Uuid(JToken o) => (string)o["uuid"];

        static JObject Marker(string uuid, int status) => new JObject { ["uuid"] = uuid, ["sync_status"] = status };

        static JObject Copy(JObject o, int status, string children = null)
        {
            var copy = (JObject)o.DeepClone();
            if (children != null)
            {
                copy[children] = new JArray();
            }

            copy["sync_status"] = status;
            return copy;
        }

        static JObject SensorCopy(JObject sensor, int edit, int data)
        {
            var copy = edit == Pull || data == Pull ? (JObject)sensor.DeepClone() : new JObject { ["uuid"] = sensor["uuid"] };
            copy["sync_status"] = new JObject { ["data"] = data, ["edit"] = edit };
            return copy;
        }

        static JObject FullSection(JObject section)
        {
            var copy = Copy(section, Pull, "sensors");
            copy["sensors"] = new JArray(Items(section, "sensors").Select(s => SensorCopy(s, Pull, Pull)));
            return copy;
        }

        static JObject FullProject(JObject project)
        {
            var copy = Copy(project, Pull, "sections");
            copy["sections"] = new JArray(Items(project, "sections").Select(FullSection));
            return copy;
        }

        // Same rule as the app's SyncRequest* classes: first 7 hex digits of the MD5 of the "."-joined parts.
        static string Hash(IEnumerable<string> parts)
        {
            var md5 = MD5.HashData(Encoding.UTF8.GetBytes(string.Join(".", parts)));
            return Convert.ToHexString(md5).ToLowerInvariant().Substring(0, 7);
        }

        static string SensorsHash(JObject section) => Hash(Items(section, "sensors").OrderBy(Uuid)
            .Select(s => $"{Long(s, "edited_at_timestamp")}-{Long(s, "data_updated_at_timestamp")}"));

        static string SectionsHash(JObject project) => Hash(Items(project, "sections").OrderBy(Uuid)
            .Select(s => $"{SensorsHash(s)}-{Long(s, "edited_at_timestamp")}"));

        static string PlantsHash(JObject producer, Func<JObject, bool> visible) => Hash(Items(producer, "plants").OrderBy(Uuid)
            .Select(p => $"{Hash(Items(p, "mixes").Where(visible).OrderBy(Uuid).Select(m => Long(m, "edited_at_timestamp").ToString()))}-{Long(p, "edited_at_timestamp")}"));

        // The server's copy newer: PULL; the app's newer (and the requester owns it): PUSH; else ALREADY_SYNC.
        static int Compare(JObject stored, JObject client, string key, bool owned)
        {
            long server = Long(stored, key), app = Long(client, key);
            return server > app ? Pull : app > server && owned ? Push : AlreadySync;
        }

        // A project or a section: its own status, then (when the children hash differs) each child's diff; null when
        // all is in sync.
        static JObject Nested(JObject stored, JObject client, bool owned, string children, string hashKey, Func<JObject, string> hash,
            Func<JObject, JObject, JObject> childDiff, Func<string, JObject> newChild, Func<JObject, JObject> fullChild)
        {
            var status = Compare(stored, client, "edited_at_timestamp", owned);
            var diffs = new JArray();
            if ((string)client[hashKey] != hash(stored))
            {
                var known = new HashSet<string>();
                foreach (var child in Items(client, children))
                {
                    known.Add(Uuid(child));
                    var storedChild = Items(stored, children).FirstOrDefault(c => Uuid(c) == Uuid(child));
                    var diff = storedChild != null ? childDiff(storedChild, child) : owned ? newChild(Uuid(child)) : null;
                    if (diff != null)
                    {
                        diffs.Add(diff);
                    }
                }

                foreach (var storedChild in Items(stored, children).Where(c => !known.Contains(Uuid(c))))
                {
                    diffs.Add(fullChild(storedChild));
                }
            }

            if (status == AlreadySync && diffs.Count == 0)
            {
                return null;
            }

            var result = status == Pull ? Copy(stored, Pull, children) : Marker(Uuid(stored), status);
            result[children] = diffs;
            return result;
        }

        static JObject SensorDiff(Store store, JObject stored, JObject client, bool owned)
        {
            int edit = Compare(stored, client, "edited_at_timestamp", owned);
            int data = Compare(stored, client, "data_updated_at_timestamp", owned);
            if (data == Push)
            {
                store.PendingDataUpdatedAt[Uuid(stored)] = Long(client, "data_updated_at_timestamp");
            }

            return edit == AlreadySync && data == AlreadySync ? null : SensorCopy(stored, edit, data);
        }

        static JObject ProjectDiff(Store store, JObject stored, JObject client, bool owned)
        {
            return Nested(stored, client, owned, "sections", "sections_hash", SectionsHash,
                (s, c) => Nested(s, c, owned, "sensors", "sensors_hash", SensorsHash, (x, y) => SensorDiff(store, x, y, owned),
                    uuid => new JObject { ["uuid"] = uuid, ["sync_status"] = new JObject { ["data"] = Push, ["edit"] = Push } },
                    x => SensorCopy(x, Pull, Pull)),
                uuid => Marker(uuid, PushAll), FullSection);
        }

        static bool Pulls(JObject diff) => (int)diff["sync_status"] == Pull || ((JArray)diff["sections"])?.Count > 0;

        // POST backend/api/lanvino/v2/sync/request/ : SyncRequest -> SyncRequestResult
        public static JObject Request(Store store, Session session, JObject body)
        {
            var owner = store.Owner(session);
            var projects = new JArray();
            var asked = new HashSet<string>();
            int pulled = 0;
            bool more = false;
            foreach (var client in Items(body, "projects"))
            {
                asked.Add(Uuid(client));
                var diff = store.State.Projects.TryGetValue(Uuid(client), out var stored)
                    ? ProjectDiff(store, stored.Json, client, stored.Owner == owner)
                    : Marker(Uuid(client), PushAll);
                if (diff == null)
                {
                    continue;
                }

                if (Pulls(diff) && ++pulled > store.PageSize)
                {
                    more = true;
                    continue;
                }

                projects.Add(diff);
            }

            foreach (var stored in store.State.Projects.Values.Where(p => p.Owner == owner && !asked.Contains(Uuid(p.Json))))
            {
                if (Flag(stored.Json, "is_deleted") || (session.UserName == null && Flag(stored.Json, "is_archived")))
                {
                    continue;
                }

                if (++pulled > store.PageSize)
                {
                    more = true;
                    break;
                }

                projects.Add(FullProject(stored.Json));
            }

            var thresholds = new JArray();
            asked.Clear();
            foreach (var client in Items(body, "thresholds"))
            {
                asked.Add(Uuid(client));
                if (!store.State.Thresholds.TryGetValue(Uuid(client), out var stored))
                {
                    thresholds.Add(Marker(Uuid(client), Push));
                    continue;
                }

                var status = Compare(stored.Json, client, "edited_at_timestamp", stored.Owner == owner);
                if (status != AlreadySync)
                {
                    thresholds.Add(status == Pull ? Copy(stored.Json, Pull) : Marker(Uuid(client), Push));
                }
            }

            foreach (var stored in store.State.Thresholds.Values.Where(t => t.Owner == owner && !asked.Contains(Uuid(t.Json)) && !Flag(t.Json, "is_deleted")))
            {
                thresholds.Add(Copy(stored.Json, Pull));
            }

            return new JObject { ["projects_diff"] = projects, ["thresholds_diff"] = thresholds, ["more"] = more };
        }

        static bool IsPush(JObject o) => (int?)o["sync_status"] is Push or PushAll;

        // Copies the pushed fields; flags the app leaves out when they hold their default (SyncResponse* DefaultValue)
        // get that default.
        static void Apply(JObject target, JObject source, string children, params (string Key, bool Value)[] absent)
        {
            foreach (var property in source.Properties().Where(p => p.Name != "sync_status" && p.Name != children))
            {
                target[property.Name] = property.Value.DeepClone();
            }

            foreach (var flag in absent.Append((Key: "is_deleted", Value: false)).Where(a => source[a.Key] == null))
            {
                target[flag.Key] = flag.Value;
            }
        }

        static JObject Child(JObject parent, string key, JObject source, string grandChildren, out bool created)
        {
            var child = Items(parent, key).FirstOrDefault(c => Uuid(c) == Uuid(source));
            created = child == null;
            if (created)
            {
                child = new JObject { ["uuid"] = source["uuid"] };
                if (grandChildren != null)
                {
                    child[grandChildren] = new JArray();
                }

                if (!(parent[key] is JArray list))
                {
                    parent[key] = list = new JArray();
                }

                list.Add(child);
            }

            return child;
        }

        // The app sends neither company_uuid nor platform_users (SyncResponse*), but reads them: its company's entities
        // carry the company and its projects the users they are for.
        static void Own(Store store, Session session, JObject stored, bool project)
        {
            var company = store.CompanyOf(session);
            if (company == null)
            {
                return;
            }

            stored["company_uuid"] = company;
            var users = stored["platform_users"] as JArray ?? new JArray();
            var user = (string)store.User(session.UserName)["uuid"];
            if (project && !users.Any(u => (string)u == user))
            {
                users.Add(user);
                stored["platform_users"] = users;
            }
        }

        // POST backend/api/lanvino/v2/sync/response/ : SyncResponse (what the app was asked to push)
        public static void Respond(Store store, Session session, JObject body)
        {
            var owner = store.Owner(session);
            foreach (var project in Items(body, "projects"))
            {
                if (!store.State.Projects.TryGetValue(Uuid(project), out var stored))
                {
                    stored = store.State.Projects[Uuid(project)] = new Owned { Owner = owner, Json = new JObject { ["uuid"] = project["uuid"], ["sections"] = new JArray() } };
                }
                else if (stored.Owner != owner)
                {
                    continue;
                }

                // is_demo: the app syncs no demo project (DALServiceManager.GetSyncProjects), so an absent flag is false.
                if (IsPush(project))
                {
                    Apply(stored.Json, project, "sections", ("is_readonly", false), ("is_archived", true), ("is_demo", false));
                }

                Own(store, session, stored.Json, true);

                foreach (var section in Items(project, "sections"))
                {
                    var storedSection = Child(stored.Json, "sections", section, "sensors", out var created);
                    if (created || IsPush(section))
                    {
                        Apply(storedSection, section, "sensors");
                    }

                    foreach (var sensor in Items(section, "sensors"))
                    {
                        var storedSensor = Child(storedSection, "sensors", sensor, null, out created);
                        if (created || (int?)sensor["sync_status"]?["edit"] == Push)
                        {
                            Apply(storedSensor, sensor, null);
                        }

                        if ((int?)sensor["sync_status"]?["data"] == Push)
                        {
                            storedSensor["data"] = sensor["data"]?.DeepClone() ?? new JArray();
                            storedSensor["data_humidity"] = sensor["data_humidity"]?.DeepClone() ?? new JArray();
                            if (sensor["data_updated_at_timestamp"] == null && store.PendingDataUpdatedAt.TryGetValue(Uuid(sensor), out var at))
                            {
                                storedSensor["data_updated_at_timestamp"] = at;
                            }
                        }
                    }
                }
            }

            // SyncResponse carries only the thresholds the app was asked to push.
            foreach (var threshold in Items(body, "thresholds"))
            {
                if (!store.State.Thresholds.TryGetValue(Uuid(threshold), out var stored))
                {
                    stored = store.State.Thresholds[Uuid(threshold)] = new Owned { Owner = owner, Json = new JObject() };
                }
                else if (stored.Owner != owner)
                {
                    continue;
                }

                Apply(stored.Json, threshold, null, ("is_demo", false));
                Own(store, session, stored.Json, false);
            }

            store.Save();
        }

        // POST backend/api/lanvino/v2/sync/producer/ with presence flags: no-producer-pull (only the producers the app
        // names), no-plant, no-mix-pull, no-logo. Mixes shown: no company, the anonymous company, the token's company,
        // or one the app names by uuid (an import).
        public static JObject Producers(Store store, Session session, JObject body, IQueryCollection query)
        {
            bool noProducerPull = query.ContainsKey("no-producer-pull"), noPlant = query.ContainsKey("no-plant");
            bool noMixPull = query.ContainsKey("no-mix-pull"), noLogo = query.ContainsKey("no-logo");
            var company = store.CompanyOf(session);
            var askedMixes = new HashSet<string>(body.SelectTokens("producers[*].plants[*].mixes[*].uuid").Select(t => (string)t));
            Func<JObject, bool> visible = m => string.IsNullOrEmpty((string)m["company_uuid"]) || (string)m["company_uuid"] == AnonymousCompany
                || (company != null && (string)m["company_uuid"] == company) || askedMixes.Contains(Uuid(m));

            var diffs = new JArray();
            foreach (var producer in store.Producers)
            {
                var client = Items(body, "producers").FirstOrDefault(p => Uuid(p) == Uuid(producer));
                var named = client != null || Items(producer, "plants").SelectMany(p => Items(p, "mixes")).Any(m => askedMixes.Contains(Uuid(m)));
                if (!named && (noProducerPull || Flag(producer, "is_deleted")))
                {
                    continue;
                }

                var status = client == null || Long(producer, "edited_at_timestamp") > Long(client, "edited_at_timestamp") ? Pull : AlreadySync;
                var plants = new JArray();
                if (!noPlant && (client == null || (string)client["plants_hash"] != PlantsHash(producer, visible)))
                {
                    foreach (var plant in Items(producer, "plants"))
                    {
                        var clientPlant = Items(client, "plants").FirstOrDefault(p => Uuid(p) == Uuid(plant));
                        var plantStatus = clientPlant == null || Long(plant, "edited_at_timestamp") > Long(clientPlant, "edited_at_timestamp") ? Pull : AlreadySync;
                        var mixes = new JArray();
                        foreach (var mix in noMixPull ? Enumerable.Empty<JObject>() : Items(plant, "mixes").Where(visible))
                        {
                            var clientMix = Items(clientPlant, "mixes").FirstOrDefault(m => Uuid(m) == Uuid(mix));
                            if (clientMix == null || Long(mix, "edited_at_timestamp") > Long(clientMix, "edited_at_timestamp"))
                            {
                                mixes.Add(Copy(mix, Pull));
                            }
                        }

                        if (plantStatus == Pull || mixes.Count > 0)
                        {
                            var plantDiff = plantStatus == Pull ? Copy(plant, Pull, "mixes") : Marker(Uuid(plant), AlreadySync);
                            plantDiff["mixes"] = mixes;
                            plants.Add(plantDiff);
                        }
                    }
                }

                if (status == AlreadySync && plants.Count == 0)
                {
                    continue;
                }

                var diff = status == Pull ? Copy(producer, Pull, "plants") : Marker(Uuid(producer), AlreadySync);
                if (noLogo)
                {
                    diff.Remove("logo");
                }

                diff["plants"] = plants;
                diffs.Add(diff);
            }

            return new JObject { ["producers_diff"] = diffs };
        }
    }
}
