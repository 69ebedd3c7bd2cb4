// Stands in for the unserved Realm .NET package: the database behind every Realm instance of one DatabasePath.
// One Store per file: one live C# object per row (woven models keep their values in Row.Values, auto-property
// models in their own fields), every value read and written through the model's properties; the last committed
// snapshot serves rollback, change diffs and the file, a JSON document rewritten on each commit.
namespace Realms
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Realms.Exceptions;
    using Realms.Schema;
    using Realms.Weaving;

    internal class Row
    {
        public long Id;
        public ClassInfo Class;
        public Store Store;
        public RealmObject Obj;
        public bool Valid = true;
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public readonly List<RealmObject> Aliases = new List<RealmObject>();
    }

    internal enum Kind { Scalar, Link, ObjList, PrimList, Backlink }

    internal class PropInfo
    {
        public PropertyInfo Prop;
        public string Name, Mapped, BacklinkOf;
        public Kind Kind;
        public Type Elem;
        public FieldInfo AutoField;

        public object Get(object obj) => Prop.GetValue(obj);
        public void Set(object obj, object value) => Prop.SetValue(obj, value);

        public static PropInfo Create(PropertyInfo p)
        {
            var t = p.PropertyType;
            var info = new PropInfo { Prop = p, Name = p.Name, Mapped = p.GetCustomAttribute<MapToAttribute>()?.Mapping ?? p.Name };
            info.Elem = t.IsGenericType ? t.GetGenericArguments()[0] : null;
            info.BacklinkOf = p.GetCustomAttribute<BacklinkAttribute>()?.Property;
            info.AutoField = p.DeclaringType.GetField("<" + p.Name + ">k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            if (info.BacklinkOf != null && typeof(IQueryable).IsAssignableFrom(t))
                info.Kind = Kind.Backlink;
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))
                info.Kind = typeof(RealmObject).IsAssignableFrom(info.Elem) ? Kind.ObjList : Kind.PrimList;
            else if (!p.CanWrite)
                return null;
            else if (typeof(RealmObject).IsAssignableFrom(t))
                info.Kind = Kind.Link;
            else if (t == typeof(string) || t == typeof(byte[]) || (Nullable.GetUnderlyingType(t) ?? t).IsPrimitive)
                info.Kind = Kind.Scalar;
            else
                return null;
            return info;
        }

        public bool LinksTo(RealmObject obj, Row target) => Kind == Kind.Link
            ? (Get(obj) as RealmObject)?._row == target
            : ((ListBase)Get(obj)).Contains(target);
    }

    internal class ClassInfo
    {
        static readonly ConcurrentDictionary<Type, ClassInfo> all = new ConcurrentDictionary<Type, ClassInfo>();

        public Type Type;
        public IRealmObjectHelper Helper;
        public PropInfo[] Props, Stored;
        public PropInfo PK;
        public FieldInfo[] Caches;

        public static ClassInfo Get(Type type) => all.GetOrAdd(type, t => new ClassInfo(t));

        ClassInfo(Type t)
        {
            Type = t;
            var woven = t.GetCustomAttribute<WovenAttribute>();
            if (woven != null)
            {
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            }
            // Woven classes list their persisted properties; for the others, every declared public property that is not [Ignored].
            Props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => woven != null ? p.IsDefined(typeof(WovenPropertyAttribute)) : !p.IsDefined(typeof(IgnoredAttribute)))
                .Select(PropInfo.Create).Where(p => p != null).ToArray();
            Stored = Props.Where(p => p.Kind != Kind.Backlink).ToArray();
            PK = Props.FirstOrDefault(p => p.Prop.IsDefined(typeof(PrimaryKeyAttribute)));
            // Hand-written getters of unwoven classes cache their backlinks; they are reset when the object is managed.
            Caches = woven != null ? new FieldInfo[0] : t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(f => !f.Name.StartsWith("<") && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(IQueryable<>)).ToArray();
        }

        public string Name => Type.Name;
    }

    internal class Store
    {
        internal static readonly Dictionary<string, Store> Open = new Dictionary<string, Store>();
        static readonly object Missing = new object();
        static readonly JsonSerializer Json = JsonSerializer.Create();

        public readonly string Path;
        public ulong Version;
        public Realm Writer;
        public bool Applying;
        public int Instances;
        public readonly List<Subscription> Subs = new List<Subscription>();
        // The main thread's loop: as a Realm there sees another thread's commit only at its refresh, a row that another
        // thread deletes turns invalid, and a changed object tells its views, when the loop's queue comes to it (Notify).
        public SynchronizationContext Loop;
        // Properties set in the open write transaction: as in Realm, a set counts as a change even to the same value.
        public readonly HashSet<(Row Row, string Mapped)> Written = new HashSet<(Row, string)>();
        long _nextId = 1;
        readonly Dictionary<ClassInfo, List<Row>> _rows = new Dictionary<ClassInfo, List<Row>>();
        readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1);
        int _writerThread;
        List<(Row Row, object[] Vals)> _committed = new List<(Row, object[])>();
        Dictionary<Row, (object[] Vals, string Json)> _text = new Dictionary<Row, (object[], string)>();

        public Store(string path) { Path = path; }

        public static T Convert<T>(object value)
        {
            if (value == null) return default;
            if (value is T t) return t;
            return (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        List<Row> RowsOf(ClassInfo ci)
        {
            if (!_rows.TryGetValue(ci, out var list))
            {
                _rows[ci] = list = new List<Row>();
            }
            return list;
        }

        public RealmObject[] Objects(ClassInfo ci)
        {
            lock (this)
            {
                AwaitOtherWriter();
                // Each row keeps one shared object, so two queries give the very same instance;
                // Realm hands out a new object on each read, equal by Equals but not the same
                // reference.
                return RowsOf(ci).Select(r => r.Obj).ToArray();
            }
        }

        // A query does not see another thread's open write transaction: as Realm reads the last committed version,
        // it waits for the commit (a few seconds at most).
        void AwaitOtherWriter()
        {
            // After five seconds the query goes on and sees the other writer's uncommitted rows;
            // Realm's readers never wait for a writer and read the last committed version at once.
            var until = DateTime.UtcNow.AddSeconds(5);
            while (Writer != null && _writerThread != Environment.CurrentManagedThreadId && DateTime.UtcNow < until) Monitor.Wait(this, 100);
        }

        public void CheckWrite()
        {
            if (Writer == null && !Applying)
            {
                throw new RealmInvalidTransactionException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        Row NewRow(ClassInfo ci, long? id)
        {
            var row = new Row { Id = id ?? _nextId, Class = ci, Store = this };
            _nextId = Math.Max(_nextId, row.Id + 1);
            RowsOf(ci).Add(row);
            return row;
        }

        void Bind(RealmObject obj, Row row, Realm realm)
        {
            obj._row = row;
            obj.Realm = realm ?? Writer;
            if (row.Obj == null) row.Obj = obj; else row.Aliases.Add(obj);
            foreach (var p in row.Class.Props.Where(p => p.AutoField != null && p.Kind != Kind.Scalar && p.Kind != Kind.Link))
            {
                p.AutoField.SetValue(obj, p.Kind == Kind.Backlink ? Backlinks(row, p) : ListOf(row, p.Mapped, p.Elem));
            }
            foreach (var f in row.Class.Caches)
            {
                f.SetValue(obj, null);
            }
        }

        public object ListOf(Row row, string name, Type elem)
        {
            lock (this)
            {
                if (!row.Values.TryGetValue(name, out var list))
                {
                    row.Values[name] = list = Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(elem), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
                }
                return list;
            }
        }

        public IQueryable Backlinks(Row target, PropInfo p)
        {
            var ci = ClassInfo.Get(p.Elem);
            var origin = ci.Props.First(o => o.Name == p.BacklinkOf);
            Func<IEnumerable> source = () =>
            {
                lock (this)
                {
                    AwaitOtherWriter();
                    return RowsOf(ci).Select(r => r.Obj).Where(o => origin.LinksTo(o, target)).ToArray();
                }
            };
            return (IQueryable)Activator.CreateInstance(typeof(RealmResults<>).MakeGenericType(p.Elem), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this, source }, null);
        }

        public RealmObject Add(RealmObject obj, bool update, Realm realm)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            lock (this)
            {
                if (obj._row != null)
                {
                    if (obj._row.Store != this) throw new RealmObjectManagedByAnotherRealmException("The object is managed by another Realm.");
                    if (!obj._row.Valid) throw new RealmInvalidObjectException("This object was deleted or its transaction rolled back.");
                    return obj;
                }
                CheckWrite();
                var ci = ClassInfo.Get(obj.GetType());
                object pk = null;
                if (ci.Helper != null) ci.Helper.TryGetPrimaryKeyValue(obj, out pk);
                else if (ci.PK != null) pk = ci.PK.Get(obj);
                var existing = ci.PK == null ? null : RowsOf(ci).FirstOrDefault(r => Equals(ci.PK.Get(r.Obj), pk));
                if (existing != null && !update)
                {
                    throw new RealmDuplicatePrimaryKeyValueException($"A {ci.Name} with primary key '{pk}' already exists.");
                }
                var values = ci.Helper == null ? ci.Stored.Select(p => p.Get(obj)).ToArray() : null;
                var row = existing ?? NewRow(ci, null);
                if (existing == null && ci.PK != null) row.Values[ci.PK.Mapped] = pk;
                Bind(obj, row, realm);
                if (ci.Helper != null)
                {
                    ci.Helper.CopyToRealm(obj, update, existing == null);
                    return obj;
                }
                // Unwoven: copy what the object held before it was managed onto the row's object, adding what it links to.
                for (int i = 0; i < ci.Stored.Length; i++)
                {
                    var p = ci.Stored[i];
                    if (p.Kind == Kind.Link)
                    {
                        p.Set(row.Obj, values[i] == null ? null : Add((RealmObject)values[i], update, realm)._row.Obj);
                    }
                    else if (p.Kind == Kind.Scalar)
                    {
                        p.Set(row.Obj, values[i]);
                    }
                    else if (!ReferenceEquals(values[i], p.Get(row.Obj)))
                    {
                        var items = ((IEnumerable)values[i])?.Cast<object>().ToList() ?? new List<object>();
                        ((ListBase)p.Get(row.Obj)).Reset(items.Select(x => x is RealmObject o ? Add(o, update, realm)._row.Obj : x).ToList());
                    }
                }
                return obj;
            }
        }

        public void Remove(RealmObject obj)
        {
            lock (this)
            {
                CheckWrite();
                var row = obj?._row;
                if (row == null || row.Store != this) throw new ArgumentException("The object is not managed by this Realm.");
                if (!row.Valid) throw new RealmInvalidObjectException("This object was already deleted.");
                RowsOf(row.Class).Remove(row);
                // With a Loop on another thread, even the deleting thread sees the object as valid
                // until the loop runs this, while Realm makes a deleted object invalid at once,
                // inside the deleting transaction.
                Notify(() => { lock (this) row.Valid = RowsOf(row.Class).Contains(row); });
                // No cascade: links to it become null and lists drop it.
                foreach (var r in _rows.Values.SelectMany(l => l).ToArray())
                {
                    foreach (var p in r.Class.Stored)
                    {
                        if (p.Kind == Kind.Link && (p.Get(r.Obj) as RealmObject)?._row == row) p.Set(r.Obj, null);
                        else if (p.Kind == Kind.ObjList) ((ListBase)p.Get(r.Obj)).RemoveRow(row);
                    }
                }
            }
        }

        public void RemoveAll(ClassInfo ci)
        {
            foreach (var obj in Objects(ci))
            {
                Remove(obj);
            }
        }

        public void Begin(Realm realm)
        {
            _writeLock.Wait();
            lock (this)
            {
                Writer = realm;
                _writerThread = Environment.CurrentManagedThreadId;
            }
        }

        public void Commit(Realm realm)
        {
            var changed = new List<(Row Row, List<string> Names)>();
            var modified = new HashSet<Row>();
            lock (this)
            {
                if (Writer != realm) throw new RealmInvalidTransactionException("This Realm is not in a write transaction.");
                // An unmanaged object put into an auto-property link is added now.
                foreach (var row in _rows.Values.SelectMany(l => l).ToArray())
                {
                    foreach (var p in row.Class.Stored.Where(p => p.Kind == Kind.Link && p.AutoField != null))
                    {
                        if (p.Get(row.Obj) is RealmObject o && o._row == null) Add(o, false, realm);
                    }
                }
                var snap = Snapshot();
                var before = _committed.ToDictionary(x => x.Row, x => x.Vals);
                foreach (var (row, vals) in snap)
                {
                    if (!before.TryGetValue(row, out var old)) continue;
                    var names = row.Class.Stored.Where((p, i) => !Same(old[i], vals[i]) || Written.Contains((row, p.Mapped))).Select(p => p.Name).ToList();
                    if (names.Count > 0)
                    {
                        changed.Add((row, names));
                        modified.Add(row);
                    }
                    else if (_text.TryGetValue(row, out var text))
                    {
                        _text[row] = (vals, text.Json);
                    }
                }
                // As Realm does, an object counts as modified when an object it links to (two levels deep) changed.
                for (int depth = 0; depth < 2; depth++)
                {
                    foreach (var (row, vals) in snap)
                    {
                        if (vals.Any(v => v is Row r && modified.Contains(r) || v is Row[] rs && rs.Any(modified.Contains))) modified.Add(row);
                    }
                }
                Save(snap);
                _committed = snap;
                Written.Clear();
                Writer = null;
                Monitor.PulseAll(this);
            }
            _writeLock.Release();
            foreach (var (row, names) in changed)
            {
                foreach (var obj in row.Aliases.Prepend(row.Obj).ToArray())
                {
                    names.ForEach(n => Notify(() => obj.RaiseCommitted(n)));
                }
            }
            Subscription[] subs;
            lock (this) subs = Subs.ToArray();
            foreach (var s in subs)
            {
                s.Check(modified);
            }
        }

        // As Realm does, an object's changes reach it on the loop's thread (where it is bound to the views).
        void Notify(Action notify)
        {
            var loop = Loop;
            if (loop != null && SynchronizationContext.Current != loop) loop.Post(_ => Deliver(notify), null);
            else Deliver(notify);
        }

        public static void Deliver(Action notify)
        {
            try
            {
                notify();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Realm notification callback threw: " + e);
            }
        }

        public void Rollback(Realm realm)
        {
            lock (this)
            {
                if (Writer != realm) return;
                var keep = new HashSet<Row>(_committed.Select(x => x.Row));
                foreach (var list in _rows.Values)
                {
                    list.ForEach(r => r.Valid = keep.Contains(r));
                    list.Clear();
                }
                foreach (var (row, _) in _committed)
                {
                    row.Valid = true;
                    RowsOf(row.Class).Add(row);
                }
                Apply(_committed);
                Written.Clear();
                Writer = null;
                Monitor.PulseAll(this);
            }
            _writeLock.Release();
        }

        static bool Same(object a, object b)
        {
            if (a is float[] f && b is float[] g) return f.AsSpan().SequenceEqual(g);
            return a is Array x && b is Array y ? StructuralComparisons.StructuralEqualityComparer.Equals(x, y) : Equals(a, b);
        }

        // Values of every object: scalars as they are, links as Rows, lists as arrays.
        List<(Row Row, object[] Vals)> Snapshot()
        {
            return _rows.Values.SelectMany(l => l).Select(r => (r, r.Class.Stored.Select(p => p.Kind switch
            {
                Kind.Link => (p.Get(r.Obj) as RealmObject)?._row,
                Kind.ObjList => ((ListBase)p.Get(r.Obj)).Rows(),
                Kind.PrimList => ((ListBase)p.Get(r.Obj)).Items(),
                _ => p.Get(r.Obj),
            }).ToArray())).ToList();
        }

        void Apply(List<(Row Row, object[] Vals)> rows)
        {
            Applying = true;
            try
            {
                foreach (var (row, vals) in rows)
                {
                    for (int i = 0; i < vals.Length; i++)
                    {
                        var p = row.Class.Stored[i];
                        var v = vals[i];
                        if (v == Missing) continue;
                        if (p.Kind == Kind.Link) p.Set(row.Obj, ((Row)v)?.Obj);
                        else if (p.Kind == Kind.ObjList) ((ListBase)p.Get(row.Obj)).Reset(((Row[])v).Select(r => r.Obj));
                        else if (p.Kind == Kind.PrimList) ((ListBase)p.Get(row.Obj)).Reset((IEnumerable)v);
                        else p.Set(row.Obj, v);
                    }
                }
            }
            finally
            {
                Applying = false;
            }
        }

        // Opens the file (creating it when absent) and runs the migration when the file's schema version is older.
        public void Load(Realm realm, RealmConfigurationBase config)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            JObject file = null;
            if (File.Exists(Path))
            {
                using (var reader = new JsonTextReader(File.OpenText(Path)) { DateParseHandling = DateParseHandling.None })
                {
                    file = JObject.Load(reader);
                }
            }
            var fileVersion = (ulong?)file?["schemaVersion"] ?? config.SchemaVersion;
            if (fileVersion > config.SchemaVersion)
            {
                throw new RealmMigrationNeededException($"The file's schema version {fileVersion} is newer than {config.SchemaVersion}.");
            }
            Version = config.SchemaVersion;
            var types = KnownTypes();
            types.ForEach(t => RowsOf(ClassInfo.Get(t)));
            var byId = new Dictionary<long, Row>();
            var loaded = new List<(Row, JObject)>();
            foreach (var cls in (file?["classes"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var type = types.FirstOrDefault(t => t.Name == cls.Name) ?? FindType(cls.Name);
                if (type == null) continue;
                var ci = ClassInfo.Get(type);
                foreach (JObject jo in cls.Value)
                {
                    var row = NewRow(ci, (long?)jo["$id"]);
                    byId[row.Id] = row;
                    loaded.Add((row, jo));
                    Bind(ci.Helper?.CreateInstance() ?? (RealmObject)Activator.CreateInstance(type, true), row, realm);
                }
            }
            Apply(loaded.Select(x => (x.Item1, x.Item1.Class.Stored.Select(p => FromJson(p, x.Item2[p.Mapped], byId)).ToArray())).ToList());
            _committed = Snapshot();
            if (file == null)
            {
                Save(_committed);
            }
            else if (fileVersion < config.SchemaVersion)
            {
                var transaction = realm.BeginWrite();
                try
                {
                    (config as RealmConfiguration)?.MigrationCallback?.Invoke(new Migration(new Realm(config, null, file), realm), fileVersion);
                    transaction.Commit();
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        static object FromJson(PropInfo p, JToken token, Dictionary<long, Row> byId)
        {
            // A column the file lacks, or one that fails to convert, keeps the value the new
            // object was created with, and a class with no type is skipped; Realm throws
            // RealmMigrationNeededException when the schema changed without a schema version bump.
            if (token == null) return Missing;
            try
            {
                switch (p.Kind)
                {
                    case Kind.Link:
                        return token.Type == JTokenType.Null ? null : byId.GetValueOrDefault((long)token["$ref"]);
                    case Kind.ObjList:
                        return token.Select(t => byId.GetValueOrDefault((long)t["$ref"])).Where(r => r != null).ToArray();
                    case Kind.PrimList:
                        return token.ToObject(p.Elem.MakeArrayType(), Json);
                    default:
                        return token.ToObject(p.Prop.PropertyType, Json);
                }
            }
            catch (Exception)
            {
                return Missing;
            }
        }

        static List<Type> KnownTypes()
        {
            // Realm's weaver calls the module's RealmModuleInitializer at load; here it is called when a file opens.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                assembly.GetType("RealmModuleInitializer")?.GetMethod("Initialize", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
            }
            lock (RealmSchema.DefaultTypes) return RealmSchema.DefaultTypes.ToList();
        }

        static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.Name == name && t.IsSubclassOf(typeof(RealmObject)) && !t.IsAbstract);
        }

        void Save(List<(Row Row, object[] Vals)> snap)
        {
            var temp = Path + ".tmp";
            using (var writer = new JsonTextWriter(File.CreateText(temp)))
            {
                Write(writer, snap, true);
            }
            File.Move(temp, Path, true);
            _text = snap.ToDictionary(x => x.Row, x => _text[x.Row]);
        }

        public JObject ToJson()
        {
            var writer = new JTokenWriter();
            lock (this) Write(writer, Snapshot(), false);
            return (JObject)writer.Token;
        }

        // {"format":..., "schemaVersion":N, "classes":{"Sensor":[{"$id":1, "uuid":..., "threshold":{"$ref":7}, ...}], ...}}
        // Saving reuses the text of each object that did not change since the last commit.
        void Write(JsonWriter w, List<(Row Row, object[] Vals)> snap, bool reuse)
        {
            w.WriteStartObject();
            w.WritePropertyName("format");
            w.WriteValue("realm-standin/1");
            w.WritePropertyName("schemaVersion");
            w.WriteValue(Version);
            w.WritePropertyName("classes");
            w.WriteStartObject();
            foreach (var ci in _rows.Keys)
            {
                w.WritePropertyName(ci.Name);
                w.WriteStartArray();
                foreach (var (row, vals) in snap.Where(x => x.Row.Class == ci))
                {
                    if (!reuse)
                    {
                        WriteRow(w, row, vals);
                        continue;
                    }
                    if (!_text.TryGetValue(row, out var text) || text.Vals != vals)
                    {
                        var json = new StringWriter();
                        using (var jw = new JsonTextWriter(json)) WriteRow(jw, row, vals);
                        _text[row] = text = (vals, json.ToString());
                    }
                    w.WriteRawValue(text.Json);
                }
                w.WriteEndArray();
            }
            w.WriteEndObject();
            w.WriteEndObject();
        }

        static void WriteRow(JsonWriter w, Row row, object[] vals)
        {
            w.WriteStartObject();
            w.WritePropertyName("$id");
            w.WriteValue(row.Id);
            for (int i = 0; i < vals.Length; i++)
            {
                w.WritePropertyName(row.Class.Stored[i].Mapped);
                WriteValue(w, vals[i]);
            }
            w.WriteEndObject();
        }

        static void WriteValue(JsonWriter w, object value)
        {
            if (value is Row row)
            {
                w.WriteStartObject();
                w.WritePropertyName("$ref");
                w.WriteValue(row.Id);
                w.WriteEndObject();
            }
            else if (value is float[] floats)
            {
                w.WriteStartArray();
                foreach (var f in floats) w.WriteValue(f);
                w.WriteEndArray();
            }
            else if (value is Array array && !(value is byte[]))
            {
                w.WriteStartArray();
                foreach (var item in array) WriteValue(w, item);
                w.WriteEndArray();
            }
            else
            {
                w.WriteValue(value);
            }
        }
    }

    // A row of the file as the migration's OldRealm serves it: its columns by their stored names, links as rows.
    internal class DynamicRow : DynamicObject
    {
        readonly JObject _row;
        readonly Dictionary<long, JObject> _byId;

        public DynamicRow(JObject row, Dictionary<long, JObject> byId) { _row = row; _byId = byId; }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = _row.TryGetValue(binder.Name, out var token) ? Value(token) : null;
            return token != null;
        }

        object Value(JToken token) => token switch
        {
            JObject o when o["$ref"] != null => _byId.TryGetValue((long)o["$ref"], out var r) ? new DynamicRow(r, _byId) : null,
            JArray a => a.Select(Value).ToList(),
            JValue v => v.Value,
            _ => null,
        };
    }
}
