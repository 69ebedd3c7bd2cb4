// Stands in for the unserved Realm .NET package: its attributes, configuration, RealmInteger, schema registration,
// weaving interface, exceptions, Transaction, Migration and ThreadSafeReference, as the app's code calls them.
namespace Realms
{
    using System;
    using System.IO;
    using System.Reflection;

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class MapToAttribute : Attribute
    {
        public MapToAttribute(string mapping) { Mapping = mapping; }
        public string Mapping { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class BacklinkAttribute : Attribute
    {
        public BacklinkAttribute(string property) { Property = property; }
        public string Property { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class WovenAttribute : Attribute
    {
        public WovenAttribute(Type helperType) { HelperType = helperType; }
        public Type HelperType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WovenPropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
        public PreserveAttribute() { }
        public PreserveAttribute(bool allMembers, bool conditional) { AllMembers = allMembers; Conditional = conditional; }
    }

    /// <summary>
    /// Unlike Realm's RealmInteger, which also offers Increment and Decrement for counters on
    /// managed objects, this stub only wraps a plain value with implicit conversions and ToString.
    /// </summary>
    public struct RealmInteger<T> where T : struct, IComparable<T>, IFormattable
    {
        readonly T _value;
        internal RealmInteger(T value) { _value = value; }
        public static implicit operator T(RealmInteger<T> integer) => integer._value;
        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);
        public override string ToString() => _value.ToString();
    }

    public static class TypeInfoHelper
    {
        public static TypeInfo GetInfo<T>() => typeof(T).GetTypeInfo();
    }

    public class RealmConfigurationBase
    {
        // Folder that relative database names resolve against (Realm: the app's Personal folder); the head sets it.
        public static string DefaultDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        readonly string _path;
        byte[] _key;

        protected RealmConfigurationBase(string optionalPath) { _path = optionalPath ?? "default.realm"; }

        public string DatabasePath => Path.GetFullPath(Path.Combine(DefaultDirectory, _path));

        public ulong SchemaVersion { get; set; }

        public byte[] EncryptionKey
        {
            get => _key;
            set
            {
                if (value != null && value.Length != 64)
                {
                    throw new FormatException("EncryptionKey must be 64 bytes");
                }
                _key = value;
            }
        }
    }

    public class RealmConfiguration : RealmConfigurationBase
    {
        public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

        public static RealmConfiguration DefaultConfiguration { get; set; } = new RealmConfiguration();

        public RealmConfiguration(string optionalPath = null) : base(optionalPath) { }

        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    public class Migration
    {
        internal Migration(Realm oldRealm, Realm newRealm) { OldRealm = oldRealm; NewRealm = newRealm; }
        public Realm OldRealm { get; }
        public Realm NewRealm { get; }
    }

    public class Transaction : IDisposable
    {
        readonly Realm _realm;
        bool _done;

        internal Transaction(Realm realm) { _realm = realm; }

        public void Commit()
        {
            if (_done)
            {
                throw new Exceptions.RealmInvalidTransactionException("The transaction has already been committed or rolled back.");
            }
            _realm.Store.Commit(_realm);
            _done = true;
        }

        public void Dispose()
        {
            if (!_done)
            {
                _done = true;
                _realm.Store.Rollback(_realm);
            }
        }
    }

    public abstract class ThreadSafeReference
    {
        internal readonly Row Row;

        ThreadSafeReference(Row row) { Row = row; }

        public static Object<T> Create<T>(T value) where T : RealmObject
        {
            if (value?._row == null || !value._row.Valid)
            {
                throw new ArgumentException("Only valid managed objects can be passed to another thread.");
            }
            return new Object<T>(value._row);
        }

        public class Object<T> : ThreadSafeReference where T : RealmObject
        {
            internal Object(Row row) : base(row) { }
        }
    }
}

namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        RealmObject CreateInstance();
        void CopyToRealm(RealmObject instance, bool update, bool skipDefaults);
        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}

namespace Realms.Schema
{
    using System;
    using System.Collections.Generic;

    public class RealmSchema
    {
        internal static readonly List<Type> DefaultTypes = new List<Type>();

        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            lock (DefaultTypes)
            {
                foreach (var type in types)
                {
                    if (!DefaultTypes.Contains(type))
                    {
                        DefaultTypes.Add(type);
                    }
                }
            }
        }
    }
}

namespace Realms.Exceptions
{
    using System;

    public class RealmException : Exception
    {
        public RealmException(string message) : base(message) { }
    }

    public class RealmInvalidTransactionException : RealmException
    {
        public RealmInvalidTransactionException(string message) : base(message) { }
    }

    public class RealmInvalidObjectException : RealmException
    {
        public RealmInvalidObjectException(string message) : base(message) { }
    }

    public class RealmDuplicatePrimaryKeyValueException : RealmException
    {
        public RealmDuplicatePrimaryKeyValueException(string message) : base(message) { }
    }

    public class RealmObjectManagedByAnotherRealmException : RealmException
    {
        public RealmObjectManagedByAnotherRealmException(string message) : base(message) { }
    }

    public class RealmMigrationNeededException : RealmException
    {
        public RealmMigrationNeededException(string message) : base(message) { }
    }
}

// The app imports these namespaces without using anything from them.
namespace Realms.Sync
{
    internal class SyncNamespace { }
}

namespace Realms.DataBinding
{
    internal class DataBindingNamespace { }
}
