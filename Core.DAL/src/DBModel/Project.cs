/*
 * Defines a project record that lives either as a plain object or as a row in a Realm database,
 * and can be filled from or written to JSON. Most persisted properties follow one pattern. While
 * the object is unmanaged they read and write a private backing field and raise a change
 * notification. Once it is managed they go through Realm's typed getters and setters, using the
 * column name from MapTo. The nested RealmHelper creates instances, copies the backing-field
 * values into Realm when the object is added, and reports the primary key. The platform user list
 * is stored as one string with a parsed list cached beside it. Other unpersisted properties derive
 * display values from the stored timestamps and sections.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.DAL.JsonModel;
using Core.Utility;
using Core.Utility.Extentions;
using Core.Utility.Services;
using Newtonsoft.Json;
using Realms;
using Realms.DataBinding;
using Realms.Weaving;

#endregion

namespace Core.DAL.DBModel
{
    /// <summary>
    /// Preserve(AllMembers) keeps every member from being stripped by the linker, since Realm and
    /// Json.NET reach them only through reflection; Woven points Realm at the nested RealmHelper
    /// for creating and copying instances.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Woven(typeof (RealmHelper))]
    public class Project : RealmObject, IEntity, IEntityWithFlag, IEntityWithImage, IReflectableType
    {
        /// <summary>
        /// Primary key stored in the "uuid" column; the managed setter uses SetStringValueUnique,
        /// so assigning a value that another Project row already holds is rejected by Realm instead
        /// of silently duplicating the key.
        /// </summary>
        [PrimaryKey]
        [MapTo("uuid")]
        [JsonProperty("uuid")]
        [Preserve]
        [WovenProperty]
        public string UUID
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("uuid");
                return uuid;
            }
            set
            {
                if (!IsManaged)
                {
                    uuid = value;
                    RaisePropertyChanged("UUID");
                    return;
                }
                SetStringValueUnique("uuid", value);
            }
        }

        /// <summary>
        /// Each new instance gets a fresh GUID string, so an unmanaged Project already has a key
        /// before it is added and TryGetPrimaryKeyValue can report it.
        /// </summary>
        private string uuid = System.Guid.NewGuid().ToString();


        /// <summary>
        /// Same dual pattern as UUID: unmanaged reads and writes hit the field and raise "Name",
        /// managed ones hit the "name" column.
        /// </summary>
        [JsonProperty("name")]
        [MapTo("name")]
        [WovenProperty]
        [Preserve]
        public string Name
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("name");
                return name;
            }
            set
            {
                if (!IsManaged)
                {
                    name = value;
                    RaisePropertyChanged("Name");
                    return;
                }
                SetStringValue("name", value);
            }
        }

        private string name;

        /// <summary>
        /// Latitude as a float; JSON uses "position_latitude" while Realm uses "positionLat", so
        /// the two names must not be confused when querying.
        /// </summary>
        [JsonProperty("position_latitude")]
        [Preserve]
        [MapTo("positionLat")]
        [WovenProperty]
        public float PositionLat
        {
            get
            {
                if (IsManaged)
                    return GetSingleValue("positionLat");
                return positionLat;
            }
            set
            {
                if (!IsManaged)
                {
                    positionLat = value;
                    RaisePropertyChanged("PositionLat");
                    return;
                }
                SetSingleValue("positionLat", value);
            }
        }

        private float positionLat;

        [JsonProperty("position_longitude")]
        [MapTo("positionLong")]
        [WovenProperty]
        [Preserve]
        public float PositionLong
        {
            get
            {
                if (IsManaged)
                    return GetSingleValue("positionLong");
                return positionLong;
            }
            set
            {
                if (!IsManaged)
                {
                    positionLong = value;
                    RaisePropertyChanged("PositionLong");
                    return;
                }
                SetSingleValue("positionLong", value);
            }
        }

        private float positionLong;

        [MapTo("locationAddress")]
        [JsonProperty("location_address")]
        [Preserve]
        [WovenProperty]
        public string LocationAddress
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("locationAddress");
                return locationAddress;
            }
            set
            {
                if (!IsManaged)
                {
                    locationAddress = value;
                    RaisePropertyChanged("LocationAddress");
                    return;
                }
                SetStringValue("locationAddress", value);
            }
        }

        private string locationAddress;

        /// <summary>
        /// Soft-delete flag; LastUpdatedSensor applies the same idea to sensors by skipping those
        /// whose IsDeleted is true.
        /// </summary>
        [MapTo("isDeleted")]
        [JsonProperty("is_deleted")]
        [Preserve]
        [WovenProperty]
        public bool IsDeleted
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("isDeleted");
                return isDeleted;
            }
            set
            {
                if (!IsManaged)
                {
                    isDeleted = value;
                    RaisePropertyChanged("IsDeleted");
                    return;
                }
                SetBooleanValue("isDeleted", value);
            }
        }

        private bool isDeleted;

        [MapTo("isArchived")]
        [JsonProperty("is_archived")]
        [Preserve]
        [WovenProperty]
        public bool IsArchived
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("isArchived");
                return isArchived;
            }
            set
            {
                if (!IsManaged)
                {
                    isArchived = value;
                    RaisePropertyChanged("IsArchived");
                    return;
                }
                SetBooleanValue("isArchived", value);
            }
        }

        private bool isArchived;

        [MapTo("isDemo")]
        [JsonProperty("is_demo")]
        [Preserve]
        [WovenProperty]
        public bool IsDemo
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("isDemo");
                return isDemo;
            }
            set
            {
                if (!IsManaged)
                {
                    isDemo = value;
                    RaisePropertyChanged("IsDemo");
                    return;
                }
                SetBooleanValue("isDemo", value);
            }
        }

        private bool isDemo;

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET's default rules serialize it under its C#
        /// name rather than a snake_case key like its neighbours.
        /// </summary>
        [MapTo("isDraft")]
        [WovenProperty]
        [Preserve]
        public bool IsDraft
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("isDraft");
                return isDraft;
            }
            set
            {
                if (!IsManaged)
                {
                    isDraft = value;
                    RaisePropertyChanged("IsDraft");
                    return;
                }
                SetBooleanValue("isDraft", value);
            }
        }

        private bool isDraft;

        /// <summary>
        /// Timestamps are persisted as RealmInteger&lt;long&gt; and cast to and from long at the
        /// boundary; the *DateTime properties below treat these values as seconds.
        /// </summary>
        [JsonProperty("edited_at_timestamp")]
        [MapTo("editedAt")]
        [Preserve]
        [WovenProperty]
        public long EditedAt
        {
            get
            {
                if (IsManaged)
                    return (long) GetRealmIntegerValue<long>("editedAt");
                return editedAt;
            }
            set
            {
                if (!IsManaged)
                {
                    editedAt = value;
                    RaisePropertyChanged("EditedAt");
                    return;
                }
                SetRealmIntegerValue("editedAt", (RealmInteger<long>) value);
            }
        }

        private long editedAt;

        [MapTo("createdAt")]
        [JsonProperty("created_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long CreatedAt
        {
            get
            {
                if (IsManaged)
                    return (long) GetRealmIntegerValue<long>("createdAt");
                return createdAt;
            }
            set
            {
                if (!IsManaged)
                {
                    createdAt = value;
                    RaisePropertyChanged("CreatedAt");
                    return;
                }
                SetRealmIntegerValue("createdAt", (RealmInteger<long>) value);
            }
        }

        private long createdAt;

        [MapTo("archivedAt")]
        [JsonProperty("archive_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long ArchivedAt
        {
            get
            {
                if (IsManaged)
                    return (long) GetRealmIntegerValue<long>("archivedAt");
                return archivedAt;
            }
            set
            {
                if (!IsManaged)
                {
                    archivedAt = value;
                    RaisePropertyChanged("ArchivedAt");
                    return;
                }
                SetRealmIntegerValue("archivedAt", (RealmInteger<long>) value);
            }
        }

        private long archivedAt;

        [MapTo("deletedAt")]
        [JsonProperty("deleted_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long DeletedAt
        {
            get
            {
                if (IsManaged)
                    return (long) GetRealmIntegerValue<long>("deletedAt");
                return deletedAt;
            }
            set
            {
                if (!IsManaged)
                {
                    deletedAt = value;
                    RaisePropertyChanged("DeletedAt");
                    return;
                }
                SetRealmIntegerValue("deletedAt", (RealmInteger<long>) value);
            }
        }

        private long deletedAt;

        [MapTo("dataUpdatedAt")]
        [JsonProperty("data_updated_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long DataUpdatedAt
        {
            get
            {
                if (IsManaged)
                    return (long) GetRealmIntegerValue<long>("dataUpdatedAt");
                return dataUpdatedAt;
            }
            set
            {
                if (!IsManaged)
                {
                    dataUpdatedAt = value;
                    RaisePropertyChanged("DataUpdatedAt");
                    return;
                }
                SetRealmIntegerValue("dataUpdatedAt", (RealmInteger<long>) value);
            }
        }

        private long dataUpdatedAt;

        /// <summary>
        /// Get-only and lazily created: a managed object caches Realm's live list in the field, an
        /// unmanaged one caches a new empty List. Json.NET fills a get-only collection by adding to
        /// the list this getter returns.
        /// </summary>
        [MapTo("sections")]
        [JsonProperty("sections")]
        [Preserve]
        [WovenProperty]
        public IList<Section> Sections
        {
            get
            {
                // The null check is what lets CopyToRealm swap the plain list for the Realm list:
                // after it nulls the field, the next read takes the managed branch.
                if (sections == null)
                {
                    var entity = this;
                    if (IsManaged)
                        entity.sections = GetListValue<Section>("sections");
                    else
                        entity.sections = new List<Section>();
                }
                return sections;
            }
        }

        private IList<Section> sections;

        [MapTo("companyUUID")]
        [JsonProperty("company_uuid")]
        [Preserve]
        [WovenProperty]
        public string CompanyUUID
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("companyUUID");
                return companyUUID;
            }
            set
            {
                if (!IsManaged)
                {
                    companyUUID = value;
                    RaisePropertyChanged("CompanyUUID");
                    return;
                }
                SetStringValue("companyUUID", value);
            }
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so CopyToRealm writes it even when
        /// skipDefaults is true and the value was never set.
        /// </summary>
        private string companyUUID = string.Empty;

        [MapTo("isReadOnly")]
        [JsonProperty("is_readonly")]
        [Preserve]
        [WovenProperty]
        public bool IsReadOnly
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("isReadOnly");
                return isReadOnly;
            }
            set
            {
                if (!IsManaged)
                {
                    isReadOnly = value;
                    RaisePropertyChanged("IsReadOnly");
                    return;
                }
                SetBooleanValue("isReadOnly", value);
            }
        }

        private bool isReadOnly;


        /// <summary>
        /// Comma-free storage form of PlatformUserData: a single string in the "platformUsers"
        /// column, hidden from JSON because the list form is serialized instead.
        /// </summary>
        [MapTo("platformUsers")]
        [JsonIgnore]
        [Preserve]
        [WovenProperty]
        public string PlatformUserUUIDs
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("platformUsers");
                return platformUserUUIDs;
            }
            set
            {
                if (!IsManaged)
                {
                    platformUserUUIDs = value;
                    RaisePropertyChanged("PlatformUserUUIDs");
                    return;
                }
                SetStringValue("platformUsers", value);
            }
        }

        private string platformUserUUIDs;
        /// <summary>
        /// Parsed cache of PlatformUserUUIDs, filled lazily by the PlatformUserData getter and
        /// re-parsed by OnPropertyChanged when the string changes.
        /// </summary>
        private List<string> _platformUserUUIDData;

        [MapTo("isRead")]
        [WovenProperty]
        [JsonIgnore]
        [Preserve]
        public bool IsRead
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("isRead");
                return isRead;
            }
            set
            {
                if (!IsManaged)
                {
                    isRead = value;
                    RaisePropertyChanged("IsRead");
                    return;
                }
                SetBooleanValue("isRead", value);
            }
        }

        /// <summary>
        /// Defaults to true. Because true differs from default(bool), CopyToRealm writes it even
        /// when skipDefaults is true.
        /// </summary>
        private bool isRead = true;

        /// <summary>
        /// List view over PlatformUserUUIDs that Realm ignores and JSON exposes as
        /// "platform_users". Reads parse the string once and cache the result; writes set the cache
        /// and store the joined string.
        /// </summary>
        [Ignored]
        [JsonProperty("platform_users")]
        public List<string> PlatformUserData
        {
            get
            {
                // A null string leaves the cache null, so a project without platform users
                // re-reads the string on every access instead of caching an empty list.
                if (_platformUserUUIDData != null) return _platformUserUUIDData;
                var entity = this;
                var source = PlatformUserUUIDs;
                List<string> list;
                if (source == null)
                    list = (List<string>) null;
                else
                    list = source.ToStringList(null);
                entity._platformUserUUIDData = list;
                return _platformUserUUIDData;
            }
            set
            {
                // The cache is set first, but assigning PlatformUserUUIDs raises its change
                // notification, and OnPropertyChanged then replaces the cache with a list
                // re-parsed from the joined string, so later reads may return a different list
                // instance than the one assigned.
                _platformUserUUIDData = value;
                List<string> platformUserUuiDs = value;
                string str;
                if (platformUserUuiDs == null)
                    str = (string) null;
                else
                    str = platformUserUuiDs.Join(null);
                // A null list becomes a null string and back, so null round-trips; an empty list
                // goes through Join and its result depends on that extension.
                PlatformUserUUIDs = str;
            }
        }

        /// <summary>
        /// Keeps _platformUserUUIDData in step with the stored string. Every other property name is
        /// passed to the base only; a change to "PlatformUserUUIDs" re-parses the string, or clears
        /// the cache when the string is null.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (!(propertyName == "PlatformUserUUIDs")) return;
            var entity = this;
            var source = PlatformUserUUIDs;
            List<string> list;
            if (source == null)
                list = (List<string>) null;
            else
                list = source.ToStringList(null);
            entity._platformUserUUIDData = list;
        }


        /// <summary>
        /// Realm-ignored, so the sync status lives only in memory and in JSON; it resets to the
        /// enum default whenever a project is loaded from Realm.
        /// </summary>
        [Ignored]
        [JsonProperty("sync_status")]
        public SyncStatusType SyncStatus { get; set; }

        /// <summary>
        /// Returns the newest DataUpdatedAt among all non-deleted sensors in every section, or 0 if
        /// there are none. Example: sensors at 100 (deleted), 80 and 50 give 80; if all are deleted
        /// the result is 0.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public long LastUpdatedSensor
        {
            get
            {
                if (Sections == null || Sections.Count() == 0)
                    return 0;
                var source = new List<Sensor>();
                // Flattens every section's sensors into one list before filtering, so a sensor's
                // section does not affect which one is picked.
                foreach (Section section in (IEnumerable<Section>) Sections)
                    source.AddRange((IEnumerable<Sensor>) section.Sensors);
                if (source == null || source.Count() == 0)
                    return 0;
                var activeSensors = source.Where(sensor => !sensor.IsDeleted);
                var latestSensor = (activeSensors == null
                    ? null
                    : activeSensors.OrderByDescending(sensor => sensor.DataUpdatedAt).FirstOrDefault());
                if (latestSensor != null)
                    return latestSensor.DataUpdatedAt;
                else
                    return 0;
            }
        }

        [Ignored]
        [JsonIgnore]
        public DateTime ArchivedDateTime
        {
            // The stored value is treated as seconds and turned into a DateTime by DateTimeTool;
            // an unset value of 0 converts like any other second count.
            get { return DateTimeTool.RevertDateTimeFromSecond(ArchivedAt); }
        }
        
        [Ignored]
        [JsonIgnore]
        public DateTime DataUpdatedDateTime
        {
            get { return DateTimeTool.RevertDateTimeFromSecond(DataUpdatedAt); }
        }
        
        [Ignored]
        [JsonIgnore]
        public DateTime EditedDateTime
        {
            get { return DateTimeTool.RevertDateTimeFromSecond(EditedAt); }
        }

        /// <summary>
        /// Equality ignores the UUID and every other field: two projects are equal when Name and
        /// LocationAddress match under VersusTool. A reference match returns true at once, and
        /// objects of a different runtime type are never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            if (obj == null)
                return false;
            if (GetType() != obj.GetType())
                return false;
            var other = (Project) obj;

            return VersusTool<string, string>.Equals(Name, other.Name) && VersusTool<string, string>.Equals(LocationAddress, other.LocationAddress);
        }

        /// <summary>
        /// Returns a new unmanaged Project whose field values come from
        /// VersusTool.CopyPrimitiveFields, so changes to the copy do not reach the Realm row until
        /// it is added itself.
        /// </summary>
        public Project Copy()
        {
            var result = new Project();
            VersusTool<Project, Project>.CopyPrimitiveFields(this, result);
            return result;
        }



        [Ignored]
        [JsonIgnore]
        public string LastUpdateString
        {
            // Localized "last updated" label followed by the relative time since DataUpdatedAt, as
            // produced by DateTimeTool.
            get { return StringService.GetLocalizedString("all_lastupdated") + DateTimeTool.GetTimeDifferenceString(DataUpdatedAt); }
        }

        [Ignored]
        [JsonIgnore]
        public string LastArchiveString
        {
            // Same pattern for the archive time, using ArchivedAt and its own localized label.
            get { return StringService.GetLocalizedString("archived_projects_archivedat") + DateTimeTool.GetTimeDifferenceString(ArchivedAt); }
        }

        /// <summary>
        /// Ignored by both Realm and JSON, so ImageLink and Image exist only for the lifetime of
        /// this object and are empty on every instance read from Realm.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public string ImageLink { get; set; }

        [Ignored]
        [JsonIgnore]
        public LocalImage Image { get; set; }

        /// <summary>
        /// Parameterless constructor kept from stripping because RealmHelper.CreateInstance and
        /// Json.NET both construct projects through it.
        /// </summary>
        [Preserve]
        public Project()
        {
        }

        /// <summary>
        /// Supplies the TypeInfo that IReflectableType consumers see, built by TypeInfoHelper for
        /// Project, in place of the default reflection data.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<Project>();
        }

        /// <summary>
        /// Realm's per-class helper, bound through the Woven attribute; it is how Realm makes
        /// instances, moves field values into storage and reads the key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new Project();
            }

            /// <summary>
            /// Runs after the instance is attached to a Realm, so each property setter takes its
            /// managed branch and writes the value still held in the backing field. When
            /// skipDefaults is true, fields still at null, 0 or false are left as stored. UUID is
            /// not copied here because the key comes from TryGetPrimaryKeyValue.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var projectInstance = (Project) instance;

                if (!skipDefaults || projectInstance.name != null)
                {
                    projectInstance.Name = projectInstance.name;
                }

                if (!skipDefaults || projectInstance.positionLat != default(float))
                {
                    projectInstance.PositionLat = projectInstance.positionLat;
                }

                if (!skipDefaults || projectInstance.positionLong != default(float))
                {
                    projectInstance.PositionLong = projectInstance.positionLong;
                }

                if (!skipDefaults || projectInstance.locationAddress != null)
                {
                    projectInstance.LocationAddress = projectInstance.locationAddress;
                }

                // With skipDefaults true, false is skipped, so a soft-delete flag can be raised
                // through this path but not cleared back to false.
                if (!skipDefaults || projectInstance.isDeleted != default(bool))
                {
                    projectInstance.IsDeleted = projectInstance.isDeleted;
                }

                if (!skipDefaults || projectInstance.isArchived != default(bool))
                {
                    projectInstance.IsArchived = projectInstance.isArchived;
                }

                if (!skipDefaults || projectInstance.isDemo != default(bool))
                {
                    projectInstance.IsDemo = projectInstance.isDemo;
                }

                if (!skipDefaults || projectInstance.isDraft != default(bool))
                {
                    projectInstance.IsDraft = projectInstance.isDraft;
                }

                if (!skipDefaults || projectInstance.editedAt != default(long))
                {
                    projectInstance.EditedAt = projectInstance.editedAt;
                }

                if (!skipDefaults || projectInstance.createdAt != default(long))
                {
                    projectInstance.CreatedAt = projectInstance.createdAt;
                }

                if (!skipDefaults || projectInstance.archivedAt != default(long))
                {
                    projectInstance.ArchivedAt = projectInstance.archivedAt;
                }

                if (!skipDefaults || projectInstance.deletedAt != default(long))
                {
                    projectInstance.DeletedAt = projectInstance.deletedAt;
                }

                if (!skipDefaults || projectInstance.dataUpdatedAt != default(long))
                {
                    projectInstance.DataUpdatedAt = projectInstance.dataUpdatedAt;
                }

                // The plain list is saved, then the field is nulled so the Sections getter below
                // fetches the managed list. Without skipDefaults the managed list is cleared
                // first, so an update replaces the sections rather than appending to them.
                if (!skipDefaults || projectInstance.sections != null)
                {
                    IList<Section> value20 = projectInstance.sections;
                    projectInstance.sections = null;
                    if (!skipDefaults)
                    {
                        projectInstance.Sections.Clear();
                    }
                    if (value20 != null)
                    {
                        for (int i = 0; i < value20.Count; i++)
                        {
                            // Each section is added to the Realm before it is linked, passing
                            // update through so an existing section with the same key is
                            // overwritten rather than added twice.
                            projectInstance.Realm.Add(value20[i], update);
                            projectInstance.Sections.Add(value20[i]);
                        }
                    }
                }

                if (!skipDefaults || projectInstance.companyUUID != null)
                {
                    projectInstance.CompanyUUID = projectInstance.companyUUID;
                }

                if (!skipDefaults || projectInstance.isReadOnly != default(bool))
                {
                    projectInstance.IsReadOnly = projectInstance.isReadOnly;
                }

                if (!skipDefaults || projectInstance.platformUserUUIDs != null)
                {
                    projectInstance.PlatformUserUUIDs = projectInstance.platformUserUUIDs;
                }

                if (!skipDefaults || projectInstance.isRead != default(bool))
                {
                    projectInstance.IsRead = projectInstance.isRead;
                }
            }

            /// <summary>
            /// Reports UUID as the key and always returns true; while unmanaged the getter reads
            /// the GUID assigned at construction.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var projectInstance = (Project) instance;
                value = projectInstance.UUID;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }
}
