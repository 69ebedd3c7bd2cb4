/*
 * Defines the stored Producer record, a company-style entry with contact details and an owned list
 * of plants. Every property switches between a private backing field while unmanaged and the Realm
 * column named by MapTo once managed. The JSON names are the ones used for sync, and they differ
 * from the column names for the deleted flag and timestamps. The nested helper creates instances,
 * exposes UUID as the primary key and, when the object is added, writes the collected field values
 * and plants into storage. A Plant's Owners property is the reverse of this Plants list, so adding
 * a plant here makes this producer its owner.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Core.Utility;
using Newtonsoft.Json;
using Realms;
using Realms.Weaving;

namespace Core.DAL.DBModel
{
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class Producer : RealmObject, IEntity, IReflectableType
    {
        /// <summary>
        /// A fresh GUID string per instance gives every unsaved producer a primary key value up
        /// front.
        /// </summary>
        private string _UUID = Guid.NewGuid().ToString();

        [MapTo("uuid")]
        [JsonProperty("uuid")]
        [PrimaryKey]
        [Preserve]
        [WovenProperty]
        public string UUID
        {
            get { return IsManaged ? GetStringValue("uuid") : _UUID; }
            set
            {
                // While unmanaged only the backing field changes and the change event is raised
                // here; managed writes go to the column instead.
                if (!IsManaged)
                {
                    _UUID = value;
                    RaisePropertyChanged("UUID");
                }
                else
                {
                    // UUID is the primary key, so the managed branch uses the unique-value setter
                    // rather than the plain one.
                    SetStringValueUnique("uuid", value);
                }
            }
        }


        private string _name;

        [MapTo("name")]
        [JsonProperty("name")]
        [Preserve]
        [WovenProperty]
        public string Name
        {
            get { return IsManaged ? GetStringValue("name") : _name; }
            set
            {
                if (!IsManaged)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
                else
                {
                    SetStringValue("name", value);
                }
            }
        }


        private string _country;

        [MapTo("country")]
        [JsonProperty("country")]
        [Preserve]
        [WovenProperty]
        public string Country
        {
            get { return IsManaged ? GetStringValue("country") : _country; }
            set
            {
                if (!IsManaged)
                {
                    _country = value;
                    RaisePropertyChanged("Country");
                }
                else
                {
                    SetStringValue("country", value);
                }
            }
        }


        private bool _isDeleted;

        /// <summary>
        /// Stored as isDeleted but serialized as is_deleted; the two names must stay paired for
        /// sync to round-trip.
        /// </summary>
        [MapTo("isDeleted")]
        [JsonProperty("is_deleted")]
        [Preserve]
        [WovenProperty]
        public bool IsDeleted
        {
            get { return IsManaged ? GetBooleanValue("isDeleted") : _isDeleted; }
            set
            {
                if (!IsManaged)
                {
                    _isDeleted = value;
                    RaisePropertyChanged("IsDeleted");
                }
                else
                {
                    SetBooleanValue("isDeleted", value);
                }
            }
        }

        private string _logo;

        [MapTo("logo")]
        [JsonProperty("logo")]
        [Preserve]
        [WovenProperty]
        public string Logo
        {
            get { return IsManaged ? GetStringValue("logo") : _logo; }
            set
            {
                if (!IsManaged)
                {
                    _logo = value;
                    RaisePropertyChanged("Logo");
                }
                else
                {
                    SetStringValue("logo", value);
                }
            }
        }

        private string _address;

        [MapTo("address")]
        [JsonProperty("address")]
        [Preserve]
        [WovenProperty]
        public string Address
        {
            get { return IsManaged ? GetStringValue("address") : _address; }
            set
            {
                if (!IsManaged)
                {
                    _address = value;
                    RaisePropertyChanged("Address");
                }
                else
                {
                    SetStringValue("address", value);
                }
            }
        }

        private string _phone;

        /// <summary>
        /// Stored and serialized as phone, while the property and its change event use PhoneNumber.
        /// </summary>
        [MapTo("phone")]
        [JsonProperty("phone")]
        [Preserve]
        [WovenProperty]
        public string PhoneNumber
        {
            get { return IsManaged ? GetStringValue("phone") : _phone; }
            set
            {
                if (!IsManaged)
                {
                    _phone = value;
                    // The event carries the property name, not the column name, so bindings on
                    // PhoneNumber are notified.
                    RaisePropertyChanged("PhoneNumber");
                }
                else
                {
                    SetStringValue("phone", value);
                }
            }
        }

        private string _style;

        [MapTo("style")]
        [JsonProperty("style")]
        [Preserve]
        [WovenProperty]
        public string Style
        {
            get { return IsManaged ? GetStringValue("style") : _style; }
            set
            {
                if (!IsManaged)
                {
                    _style = value;
                    RaisePropertyChanged("Style");
                }
                else
                {
                    SetStringValue("style", value);
                }
            }
        }

        private string _url;

        [MapTo("url")]
        [JsonProperty("url")]
        [Preserve]
        [WovenProperty]
        public string Url
        {
            get { return IsManaged ? GetStringValue("url") : _url; }
            set
            {
                if (!IsManaged)
                {
                    _url = value;
                    RaisePropertyChanged("Url");
                }
                else
                {
                    SetStringValue("url", value);
                }
            }
        }

        private string _email;

        [MapTo("email")]
        [JsonProperty("email")]
        [Preserve]
        [WovenProperty]
        public string Email
        {
            get { return IsManaged ? GetStringValue("email") : _email; }
            set
            {
                if (!IsManaged)
                {
                    _email = value;
                    RaisePropertyChanged("Email");
                }
                else
                {
                    SetStringValue("email", value);
                }
            }
        }

        private long _editedAt;

        /// <summary>
        /// Kept as a 64-bit integer column editedAt and exchanged in JSON as edited_at_timestamp;
        /// the same pattern holds for the created and deleted timestamps below.
        /// </summary>
        [MapTo("editedAt")]
        [JsonProperty("edited_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long EditedAt
        {
            // Managed reads use the Realm integer accessor and cast the result back to long.
            get { return IsManaged ? (Int64)GetRealmIntegerValue<Int64>("editedAt") : _editedAt; }
            set
            {
                if (!IsManaged)
                {
                    _editedAt = value;
                    RaisePropertyChanged("EditedAt");
                }
                else
                {
                    SetRealmIntegerValue<Int64>("editedAt", value);
                }
            }
        }

        private long _createdAt;

        [MapTo("createdAt")]
        [JsonProperty("created_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long CreatedAt
        {
            get { return IsManaged ? (Int64)GetRealmIntegerValue<Int64>("createdAt") : _createdAt; }
            set
            {
                if (!IsManaged)
                {
                    _createdAt = value;
                    RaisePropertyChanged("CreatedAt");
                }
                else
                {
                    SetRealmIntegerValue<Int64>("createdAt", value);
                }
            }
        }

        private long _deletedAt;

        [MapTo("deletedAt")]
        [JsonProperty("deleted_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long DeletedAt
        {
            get { return IsManaged ? (Int64)GetRealmIntegerValue<Int64>("deletedAt") : _deletedAt; }
            set
            {
                if (!IsManaged)
                {
                    _deletedAt = value;
                    RaisePropertyChanged("DeletedAt");
                }
                else
                {
                    SetRealmIntegerValue<Int64>("deletedAt", value);
                }
            }
        }

        /// <summary>
        /// Cache for Plants; CopyToRealm clears it so that the getter switches to the stored list.
        /// </summary>
        private IList<Plant> _plants;

        /// <summary>
        /// Forward side of the link that Plant.Owners queries through its Backlink attribute.
        /// </summary>
        [MapTo("plants")]
        [JsonProperty("plants")]
        [Preserve]
        [WovenProperty]
        public IList<Plant> Plants
        {
            // Unmanaged, a plain List collects plants to be stored later. Once managed, the Realm
            // list is fetched once and cached.
            get { return _plants ?? (_plants = IsManaged ? GetListValue<Plant>("plants") : new List<Plant>()); }
        }

        /// <summary>
        /// Ignored by Realm, so the sync status exists only in memory and in JSON.
        /// </summary>
        [JsonProperty("sync_status")]
        [Ignored]
        public JsonModel.SyncStatusType SyncStatus { get; set; }

        /// <summary>
        /// Builds a new unmanaged Producer and lets VersusTool copy this instance's primitive
        /// fields into it. The local named json is that copy.
        /// </summary>
        public Producer Copy()
        {
            var json = new Producer();
            VersusTool<Producer, Producer>.CopyPrimitiveFields(this, json);
            return json;
        }

        /// <summary>
        /// Kept by the linker; the helper's CreateInstance relies on it.
        /// </summary>
        [Preserve]
        public Producer()
        {
        }

        /// <summary>
        /// Returns reflection type info for IReflectableType via TypeInfoHelper.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<Producer>();
        }

        /// <summary>
        /// Registered by the Woven attribute; Realm calls it to create producers, copy their values
        /// into storage and read their key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new Producer();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var producer = (Producer)instance;
                if (!skipDefaults || producer._name != null)
                {
                    producer.Name = producer._name;
                }
                if (!skipDefaults || producer._country != null)
                {
                    producer.Country = producer._country;
                }
                // A false flag is the default, so with skipDefaults only true is written.
                if (!skipDefaults || producer._isDeleted)
                {
                    producer.IsDeleted = producer._isDeleted;
                }
                if (!skipDefaults || producer._logo != null)
                {
                    producer.Logo = producer._logo;
                }
                if (!skipDefaults || producer._address != null)
                {
                    producer.Address = producer._address;
                }
                // The _phone field feeds the PhoneNumber property, which writes the phone column.
                if (!skipDefaults || producer._phone != null)
                {
                    producer.PhoneNumber = producer._phone;
                }
                if (!skipDefaults || producer._style != null)
                {
                    producer.Style = producer._style;
                }
                if (!skipDefaults || producer._url != null)
                {
                    producer.Url = producer._url;
                }
                if (!skipDefaults || producer._email != null)
                {
                    producer.Email = producer._email;
                }
                if (!skipDefaults || producer._editedAt != 0L)
                {
                    producer.EditedAt = producer._editedAt;
                }
                if (!skipDefaults || producer._createdAt != 0L)
                {
                    producer.CreatedAt = producer._createdAt;
                }
                if (!skipDefaults || producer._deletedAt != 0L)
                {
                    producer.DeletedAt = producer._deletedAt;
                }
                if (!skipDefaults || producer._plants != null)
                {
                    // The unmanaged list is kept in a local and the cache cleared, so
                    // producer.Plants resolves to the Realm list rather than the List being read.
                    var plants = producer._plants;
                    producer._plants = null;
                    // Without skipDefaults the stored list is emptied first, so it ends up holding
                    // exactly the unmanaged plants in order.
                    if (!skipDefaults)
                    {
                        producer.Plants.Clear();
                    }
                    if (plants != null)
                    {
                        for (int i = 0; i < plants.Count; i++)
                        {
                            // Each plant is added to the Realm with update passed through and then
                            // appended, which makes this producer appear in that plant's Owners.
                            producer.Realm.Add(plants[i], update);
                            producer.Plants.Add(plants[i]);
                        }
                    }
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                // Always succeeds, reporting UUID as the primary key value.
                var producer = (Producer)instance;
                value = producer.UUID;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }
}
