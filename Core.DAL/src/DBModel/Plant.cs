/*
 * Defines the stored Plant record. Each property reads and writes a private backing field while
 * the instance is unmanaged, and the Realm column named in MapTo once it is managed. The JSON
 * attributes give the wire names used for sync, and these differ from the stored names for the
 * deleted flag and the timestamps. A nested helper lets Realm create instances, read the UUID
 * primary key, and move values gathered while unmanaged into storage when the object is added.
 * Producers link plants through their Plants list, and Owners is the reverse query over that link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Utility;
using Newtonsoft.Json;
using Realms;
using Realms.Weaving;

namespace Core.DAL.DBModel
{
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class Plant : RealmObject, IEntity, IReflectableType
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string, so an unsaved plant already has a primary
        /// key value before it is stored.
        /// </summary>
        private string _UUID = Guid.NewGuid().ToString();

        [PrimaryKey]
        [MapTo("uuid")]
        [JsonProperty("uuid")]
        [Preserve]
        [WovenProperty]
        public string UUID
        {
            get { return IsManaged ? GetStringValue("uuid") : _UUID; }
            set
            {
                // Until the object is managed only the backing field changes, and the change event
                // is raised here by hand with the property's own name.
                if (!IsManaged)
                {
                    _UUID = value;
                    RaisePropertyChanged("UUID");
                }
                else
                {
                    // The managed branch uses the unique-value setter because UUID is the primary
                    // key.
                    SetStringValueUnique("uuid", value);
                }
            }
        }


        private string _name;

        [JsonProperty("name")]
        [MapTo("name")]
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


        private bool _isDeleted;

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

        /// <summary>
        /// Cache for the Owners query. CopyToRealm resets it to null so that an empty result read
        /// before the object was stored does not stick.
        /// </summary>
        private IQueryable<Producer> _owners;

        [JsonIgnore]
        [Backlink(nameof(Producer.Plants))]
        [Preserve]
        [WovenProperty]
        public IQueryable<Producer> Owners
        {
            // An unmanaged plant has no stored links, so an empty queryable is cached. Once
            // managed, the result is every producer whose Plants list contains this plant.
            get { return _owners ?? (_owners = IsManaged ? GetBacklinks<Producer>("Owners") : Enumerable.Empty<Producer>().AsQueryable()); }
        }

        /// <summary>
        /// Holds the producer only in mockup mode, where there are no stored links to derive one
        /// from.
        /// </summary>
        private Producer _mockProducer;

        [JsonIgnore]
        [Ignored]
        public Producer Producer
        {
            get
            {
                // Outside mockup mode this is the first linking producer, or null when no producer
                // lists this plant.
                return GlobleValues.IsMockup ? _mockProducer : Owners.FirstOrDefault();
            }
            set
            {
                // Outside mockup mode the setter does nothing, since the producer then comes only
                // from the stored links.
                if (GlobleValues.IsMockup)
                {
                    _mockProducer = value;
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


        private string _state;

        [MapTo("state")]
        [JsonProperty("state")]
        [Preserve]
        [WovenProperty]
        public string State
        {
            get { return IsManaged ? GetStringValue("state") : _state; }
            set
            {
                if (!IsManaged)
                {
                    _state = value;
                    RaisePropertyChanged("State");
                }
                else
                {
                    SetStringValue("state", value);
                }
            }
        }


        private string _city;

        [MapTo("city")]
        [JsonProperty("city")]
        [Preserve]
        [WovenProperty]
        public string City
        {
            get { return IsManaged ? GetStringValue("city") : _city; }
            set
            {
                if (!IsManaged)
                {
                    _city = value;
                    RaisePropertyChanged("City");
                }
                else
                {
                    SetStringValue("city", value);
                }
            }
        }


        private long _editedAt;

        /// <summary>
        /// Stored as a 64-bit integer column named editedAt, but exchanged in JSON as
        /// edited_at_timestamp.
        /// </summary>
        [MapTo("editedAt")]
        [JsonProperty("edited_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long EditedAt
        {
            // Managed reads go through the Realm integer accessor and are cast back to long.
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
        /// Cache for the Mixes list; CopyToRealm clears it so the getter re-resolves against
        /// storage.
        /// </summary>
        private IList<ConcreteMix> _mixes;

        [JsonProperty("mixes")]
        [MapTo("mixes")]
        [Preserve]
        [WovenProperty]
        public IList<ConcreteMix> Mixes
        {
            // Unmanaged, a plain List collects mixes to be stored later. Managed, the Realm list
            // is fetched once and cached.
            get { return _mixes ?? (_mixes = IsManaged ? GetListValue<ConcreteMix>("mixes") : new List<ConcreteMix>()); }
        }

        /// <summary>
        /// Ignored by Realm, so the sync status lives only in memory and in JSON.
        /// </summary>
        [JsonProperty("sync_status")]
        [Ignored]
        public JsonModel.SyncStatusType SyncStatus { get; set; }

        [JsonIgnore]
        [Ignored]
        public DateTime EditedDateTime
        {
            // Not stored; it is derived from EditedAt on every read by
            // DateTimeTool.RevertDateTimeFromSecond.
            get { return DateTimeTool.RevertDateTimeFromSecond(EditedAt); }
        }

        /// <summary>
        /// Returns a new unmanaged Plant into which VersusTool copies this instance's primitive
        /// fields. The local named json is that copy.
        /// </summary>
        public Plant Copy()
        {
            var json = new Plant();
            VersusTool<Plant, Plant>.CopyPrimitiveFields(this, json);
            return json;
        }

        /// <summary>
        /// Kept by the linker; the helper's CreateInstance uses it.
        /// </summary>
        [Preserve]
        public Plant()
        {
        }

        /// <summary>
        /// Supplies the type info required by IReflectableType through TypeInfoHelper.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<Plant>();
        }

        /// <summary>
        /// Registered through the Woven attribute; Realm uses it to build instances, copy values in
        /// and read the primary key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new Plant();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var plant = (Plant)instance;
                if (!skipDefaults || plant._name != null)
                {
                    plant.Name = plant._name;
                }
                if (!skipDefaults || plant._isDeleted)
                {
                    plant.IsDeleted = plant._isDeleted;
                }
                // Drops the cached Owners so the next read queries the backlinks instead of
                // returning the empty set cached while unmanaged.
                plant._owners = null;
                if (!skipDefaults || plant._country != null)
                {
                    plant.Country = plant._country;
                }
                if (!skipDefaults || plant._state != null)
                {
                    plant.State = plant._state;
                }
                if (!skipDefaults || plant._city != null)
                {
                    plant.City = plant._city;
                }
                if (!skipDefaults || plant._editedAt != 0L)
                {
                    plant.EditedAt = plant._editedAt;
                }
                if (!skipDefaults || plant._createdAt != 0L)
                {
                    plant.CreatedAt = plant._createdAt;
                }
                if (!skipDefaults || plant._deletedAt != 0L)
                {
                    plant.DeletedAt = plant._deletedAt;
                }
                if (!skipDefaults || plant._mixes != null)
                {
                    // The unmanaged list is kept in a local and the cache cleared, so plant.Mixes
                    // now yields the Realm list rather than the List being copied from.
                    var mixes = plant._mixes;
                    plant._mixes = null;
                    // Without skipDefaults the stored list is emptied first, so afterwards it
                    // holds exactly the unmanaged items in their order.
                    if (!skipDefaults)
                    {
                        plant.Mixes.Clear();
                    }
                    if (mixes != null)
                    {
                        for (int i = 0; i < mixes.Count; i++)
                        {
                            // Each mix is added to the Realm, with update passed through, before
                            // it is appended to the managed list.
                            plant.Realm.Add(mixes[i], update);
                            plant.Mixes.Add(mixes[i]);
                        }
                    }
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                // Always succeeds and reports UUID as the key.
                var plant = (Plant)instance;
                value = plant.UUID;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }
}
