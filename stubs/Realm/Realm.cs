// Stands in for the unserved Realm .NET package: the Realm instance (one per thread and DatabasePath, as Realm
// caches them), a thin handle on the path's Store (Store.cs).
namespace Realms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Newtonsoft.Json.Linq;
    using Realms.Exceptions;

    public class Realm : IDisposable
    {
        [ThreadStatic]
        static Dictionary<string, Realm> _cache;

        internal readonly Store Store;
        readonly JObject _file;

        internal Realm(RealmConfigurationBase config, Store store, JObject file)
        {
            Config = config;
            Store = store;
            _file = file;
        }

        public static Realm GetInstance(RealmConfigurationBase config = null)
        {
            config = config ?? RealmConfiguration.DefaultConfiguration;
            var path = config.DatabasePath;
            _cache = _cache ?? new Dictionary<string, Realm>();
            Realm realm;
            lock (Store.Open)
            {
                // An instance another thread cached before a restart (the head forgets the open stores) is not reused.
                if (!_cache.TryGetValue(path, out realm) || realm.IsClosed || !Store.Open.TryGetValue(path, out var current) || current != realm.Store)
                {
                    var opened = Store.Open.TryGetValue(path, out var store);
                    realm = new Realm(config, store ?? new Store(path), null);
                    if (!opened)
                    {
                        realm.Store.Load(realm, config);
                        Store.Open[path] = realm.Store;
                    }
                    realm.Store.Instances++;
                }
                // The main thread is the one with a synchronization context: its loop gets the changes of the others.
                realm.Store.Loop ??= SynchronizationContext.Current;
            }
            _cache[path] = realm;
            return realm;
        }

        public RealmConfigurationBase Config { get; }
        public bool IsClosed { get; private set; }
        public bool IsInTransaction => Store != null && Store.Writer == this;

        public Transaction BeginWrite()
        {
            if (IsInTransaction) throw new RealmInvalidTransactionException("The Realm is already in a write transaction.");
            Store.Begin(this);
            return new Transaction(this);
        }

        public IQueryable<T> All<T>() where T : RealmObject
        {
            var ci = ClassInfo.Get(typeof(T));
            return new RealmResults<T>(Store, () => Store.Objects(ci));
        }

        // Rows of a class as dynamic objects, columns by stored name; the migration's OldRealm serves the old file.
        public IQueryable<dynamic> All(string className)
        {
            var classes = (_file ?? Store.ToJson())["classes"];
            var byId = classes.Children<JProperty>().SelectMany(p => p.Value.Children<JObject>()).Where(r => r["$id"] != null).ToDictionary(r => (long)r["$id"]);
            var rows = (classes[className] as JArray)?.Children<JObject>() ?? Enumerable.Empty<JObject>();
            return rows.Select(r => (object)new DynamicRow(r, byId)).ToList().AsQueryable();
        }

        public T Add<T>(T obj, bool update = false) where T : RealmObject => (T)Store.Add(obj, update, this);

        public void Remove(RealmObject obj) => Store.Remove(obj);

        public void RemoveAll<T>() where T : RealmObject => Store.RemoveAll(ClassInfo.Get(typeof(T)));

        public T ResolveReference<T>(ThreadSafeReference.Object<T> reference) where T : RealmObject
        {
            lock (Store) return reference.Row.Store == Store && reference.Row.Valid ? (T)reference.Row.Obj : null;
        }

        // Closing the last instance of a path drops its Store; the next GetInstance reads the file again.
        public void Dispose()
        {
            if (IsClosed || Store == null) return;
            if (IsInTransaction) Store.Rollback(this);
            IsClosed = true;
            lock (Store.Open)
            {
                if (--Store.Instances == 0 && Store.Open.TryGetValue(Store.Path, out var open) && open == Store) Store.Open.Remove(Store.Path);
            }
        }
    }
}
