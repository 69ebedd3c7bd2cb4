// Stands in for the unserved Realm .NET package: RealmObject, the base of the app's models. The woven accessors
// (Get/Set*Value by mapped name) read and write the object's Row in its Store; see Store.cs.
namespace Realms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using Realms.Exceptions;

    public class RealmObject : INotifyPropertyChanged
    {
        internal Row _row;

        [IgnoreDataMember]
        public bool IsManaged => _row != null;

        [IgnoreDataMember]
        public bool IsValid => _row == null || _row.Valid;

        [IgnoreDataMember]
        public Realm Realm { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName) { }

        internal void RaiseCommitted(string propertyName) => RaisePropertyChanged(propertyName);

        T Get<T>(string name)
        {
            // No thread check is made: one object serves every thread through the Store's lock,
            // where Realm throws when a managed object is used off the thread of its Realm.
            lock (_row.Store)
            {
                if (!_row.Valid)
                {
                    throw new RealmInvalidObjectException("This object was deleted or its transaction rolled back.");
                }
                _row.Values.TryGetValue(name, out var value);
                return Store.Convert<T>(value);
            }
        }

        void Set(string name, object value)
        {
            lock (_row.Store)
            {
                _row.Store.CheckWrite();
                if (!_row.Valid)
                {
                    throw new RealmInvalidObjectException("This object was deleted or its transaction rolled back.");
                }
                _row.Values[name] = value;
                if (!_row.Store.Applying) _row.Store.Written.Add((_row, name));
            }
        }

        protected string GetStringValue(string name) => Get<string>(name);
        protected void SetStringValue(string name, string value) => Set(name, value);

        protected void SetStringValueUnique(string name, string value)
        {
            if (!_row.Store.Applying && _row.Values.TryGetValue(name, out var old) && (string)old != value)
            {
                throw new InvalidOperationException("Once set, the primary key cannot be changed.");
            }
            Set(name, value);
        }

        protected bool GetBooleanValue(string name) => Get<bool>(name);
        protected void SetBooleanValue(string name, bool value) => Set(name, value);
        protected float GetSingleValue(string name) => Get<float>(name);
        protected void SetSingleValue(string name, float value) => Set(name, value);
        protected double? GetNullableDoubleValue(string name) => Get<double?>(name);
        protected void SetNullableDoubleValue(string name, double? value) => Set(name, value);
        protected byte[] GetByteArrayValue(string name) => Get<byte[]>(name);
        protected void SetByteArrayValue(string name, byte[] value) => Set(name, value);

        protected RealmInteger<T> GetRealmIntegerValue<T>(string name) where T : struct, IComparable<T>, IFormattable
            => Get<T>(name);

        protected void SetRealmIntegerValue<T>(string name, RealmInteger<T> value) where T : struct, IComparable<T>, IFormattable
            => Set(name, (T)value);

        protected T GetObjectValue<T>(string name) where T : RealmObject => (T)Get<RealmObject>(name);

        protected void SetObjectValue<T>(string name, T value) where T : RealmObject
        {
            lock (_row.Store)
            {
                Set(name, value == null ? null : _row.Store.Add(value, false, null)._row.Obj);
            }
        }

        protected IList<T> GetListValue<T>(string name) => (IList<T>)_row.Store.ListOf(_row, name, typeof(T));

        protected IQueryable<T> GetBacklinks<T>(string name) where T : RealmObject
            => (IQueryable<T>)_row.Store.Backlinks(_row, _row.Class.Props.First(p => p.Mapped == name));
    }
}
