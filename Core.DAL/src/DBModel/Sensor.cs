/*
 * Defines a sensor record that Realm stores, that serialises to JSON, and that computes graph
 * figures from its stored readings. Each woven property reads and writes a private backing field
 * while the object is unmanaged. Once the object is managed, it reads and writes the Realm column
 * named in MapTo. The nested helper moves those backing fields into Realm when the object is
 * added. ExecuteCalculation fills the private fields behind the minimum, maximum, maturity,
 * strength and residual-time properties, so those properties show only their initial values until
 * it runs. Display properties convert to Fahrenheit when the app unit setting asks for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using Realms;

using Core.Utility.Extentions;
using Core.Utility;
using Core.Utility.Properties;
using Core.Authentication;
using Core.Utility.Services;
using Core.DAL.JsonModel;


namespace Core.DAL.DBModel
{
    using System;
    using System.Collections.Generic;
    using Realms;
    using Newtonsoft.Json;

    /// <summary>
    /// Realm's weaving hooks for this class go through the nested RealmHelper, which creates
    /// instances, copies unmanaged values in and reports the primary key.
    /// </summary>
    [Woven(typeof(Sensor.RealmHelper))]
    [Preserve(AllMembers = true)]
    public class Sensor : RealmObject, IEntity, IEntityWithImage, System.Reflection.IReflectableType
    {
        [WovenProperty]
        [MapTo("uuid"), JsonProperty("uuid"), Realms.PrimaryKey]
        [Preserve]
        public string UUID
        { get { return IsManaged ? this.GetStringValue("uuid") : _UUID; } set { if (!IsManaged) { _UUID = value; RaisePropertyChanged("UUID"); } else { this.SetStringValueUnique("uuid", value); } } }
        /// <summary>
        /// Each instance built with new gets a fresh GUID string here, so it already has a key
        /// before it is added to a realm.
        /// </summary>
        private string _UUID = System.Guid.NewGuid().ToString();


        [WovenProperty]
        [MapTo("name"), JsonProperty("name")]
		[Preserve]
        public string Name
        { get { return IsManaged ? this.GetStringValue("name") : _name; } set { if (!IsManaged) { _name = value; RaisePropertyChanged("Name"); } else { this.SetStringValue("name", value); } } }
        private string _name;

        /// <summary>
        /// The Realm column and the JSON name differ, so a rename must be made in MapTo and
        /// JsonProperty separately.
        /// </summary>
        [WovenProperty]
        [MapTo("isDeleted"), JsonProperty("is_deleted")]//boolean
        [Preserve]
        public bool IsDeleted
        { get { return IsManaged ? this.GetBooleanValue("isDeleted") : _isDeleted; } set { if (!IsManaged) { _isDeleted = value; RaisePropertyChanged("IsDeleted"); } else { this.SetBooleanValue("isDeleted", value); } } }
        private bool _isDeleted = false;


        /// <summary>
        /// Unlike its neighbours it has no JsonProperty rename, only a Realm column name.
        /// </summary>
        [WovenProperty]
        [MapTo("isDraft")]//boolean
        [Preserve]
        public bool IsDraft
        { get { return this.IsManaged ? this.GetBooleanValue("isDraft") : _isDraft; } set { if (!this.IsManaged) { _isDraft = value; RaisePropertyChanged("IsDraft"); } else { this.SetBooleanValue("isDraft", value); } } }
        private bool _isDraft = false;


        [WovenProperty]
        [MapTo("dataUpdatedAt"), JsonProperty("data_updated_at_timestamp")]
        [Preserve]
        public long DataUpdatedAt
        { get { return IsManaged ? (long)this.GetRealmIntegerValue<long>("dataUpdatedAt") : _dataUpdatedAt; } set { if (!IsManaged) { _dataUpdatedAt = value; RaisePropertyChanged("DataUpdatedAt"); } else { this.SetRealmIntegerValue<long>("dataUpdatedAt", (RealmInteger<long>)value); } } }
        /// <summary>
        /// Zero is the default and is treated as unset, so CopyToRealm skips it when skipping
        /// defaults.
        /// </summary>
        private long _dataUpdatedAt = 0L;

        [WovenProperty]
        [MapTo("editedAt"), JsonProperty("edited_at_timestamp")]
        [Preserve]
        public long EditedAt
        { get { return IsManaged ? (long)this.GetRealmIntegerValue<long>("editedAt") : _editedAt; } set { if (!IsManaged) { _editedAt = value; RaisePropertyChanged("EditedAt"); } else { this.SetRealmIntegerValue<long>("editedAt", (RealmInteger<long>)value); } } }
        private long _editedAt = 0L;

        [WovenProperty]
        [MapTo("createdAt"), JsonProperty("created_at_timestamp")]
        [Preserve]
        public long CreatedAt
        { get { return IsManaged ? (long)this.GetRealmIntegerValue<long>("createdAt") : _createdAt; } set { if (!IsManaged) { _createdAt = value; RaisePropertyChanged("CreatedAt"); } else { this.SetRealmIntegerValue<long>("createdAt", (RealmInteger<long>)value); } } }
        private long _createdAt = 0L;

        [WovenProperty]
        [MapTo("deletedAt"), JsonProperty("deleted_at_timestamp")]
        [Preserve]
        public long DeletedAt
        { get { return IsManaged ? (long)this.GetRealmIntegerValue<long>("deletedAt") : _deletedAt; } set { if (!IsManaged) { _deletedAt = value; RaisePropertyChanged("DeletedAt"); } else { this.SetRealmIntegerValue<long>("deletedAt", (RealmInteger<long>)value); } } }
        private long _deletedAt = 0L;


        /// <summary>
        /// Held in UTC seconds, as LocalStartTime shows. ExecuteCalculation works on a copy rounded
        /// down to the whole minute.
        /// </summary>
        [WovenProperty]
        [MapTo("startTimeAt"), JsonProperty("start_time_at_timestamp")]
        [Preserve]
        public long StartTimeAt
        { get { return IsManaged ? (long)this.GetRealmIntegerValue<long>("startTimeAt") : _startTimeAtValue; } set { if (!IsManaged) { _startTimeAtValue = value; RaisePropertyChanged("StartTimeAt"); } else { this.SetRealmIntegerValue<long>("startTimeAt", (RealmInteger<long>)value); } } }
        /// <summary>
        /// This is the stored value, kept apart from _startTimeAt, which holds the minute-rounded
        /// copy used by the calculation.
        /// </summary>
        private long _startTimeAtValue = 0L;

        /// <summary>
        /// Zero means no pouring time. LocalPouringTimeString then shows "-", Maturity and Strength
        /// return null, and ExecuteCalculation takes min and max over all readings.
        /// </summary>
        [WovenProperty]
        [MapTo("pouringTimeAt"), JsonProperty("pouring_time_at_timestamp")]
        [Preserve]
        public long PouringTimeAt
        { get { return IsManaged ? (long)this.GetRealmIntegerValue<long>("pouringTimeAt") : _pouringTimeAtValue; } set { if (!IsManaged) { _pouringTimeAtValue = value; RaisePropertyChanged("PouringTimeAt"); } else { this.SetRealmIntegerValue<long>("pouringTimeAt", (RealmInteger<long>)value); } } }
        private long _pouringTimeAtValue = 0L;

        /// <summary>
        /// Same unmanaged/managed split as the one-line properties, only laid out over several
        /// lines.
        /// </summary>
        [WovenProperty]
        [MapTo("createdBy"), JsonProperty("created_by")]
        [Preserve]
        public string CreatedBy
        { 
            get 
            { 
                    return IsManaged ? this.GetStringValue("createdBy") : _createdBy; 
            } set 
            {
                if (!IsManaged) 
                { 
                    _createdBy = value; 
                    RaisePropertyChanged("CreatedBy"); 
                } 
                else 
                { 
                    this.SetStringValue("createdBy", value); 
                } 
            } 
        }
        private string _createdBy;

        [WovenProperty]
        [MapTo("comment"), JsonProperty("comment")]
        [Preserve]
        public string Comment
        { get { return IsManaged ? this.GetStringValue("comment") : _comment; } set { if (!IsManaged) { _comment = value; RaisePropertyChanged("Comment"); } else { this.SetStringValue("comment", value); } } }
        private string _comment;


        [WovenProperty]
        [MapTo("password"), JsonProperty("password")]
        [Preserve]
        public string Password
        { get { return IsManaged ? this.GetStringValue("password") : _password; } set { if (!IsManaged) { _password = value; RaisePropertyChanged("Password"); } else { this.SetStringValue("password", value); } } }
        private string _password;
        
        /// <summary>
        /// GetImageStream returns null when this is null or empty, even if a LocalImage is
        /// attached.
        /// </summary>
        [WovenProperty]
        [MapTo("imageLink"), JsonProperty("image_link")]
        [Preserve]
        public string ImageLink
        { get { return IsManaged ? this.GetStringValue("imageLink") : _imageLink; } set { if (!IsManaged) { _imageLink = value; RaisePropertyChanged("ImageLink"); } else { this.SetStringValue("imageLink", value); } } }
        private string _imageLink;

        [WovenProperty]
        [MapTo("macAddress"), JsonProperty("mac_address")]
        [Preserve]
        public string MacAddress
        { get { return IsManaged ? this.GetStringValue("macAddress") : _MacAddress; } set { if (!IsManaged) { _MacAddress = value; RaisePropertyChanged("MacAddress"); } else { this.SetStringValue("macAddress", value); } } }
        private string _MacAddress;

        /// <summary>
        /// The set of Sections whose Sensors list holds this sensor; a sensor outside any realm
        /// sees an empty query.
        /// </summary>
        [JsonIgnore]
        [WovenProperty]
        [MapTo("section")]
        [Backlink("Sensors")]
        [Preserve]
        public IQueryable<Section> Owners { get { return _owners ?? (_owners = this.IsManaged ? this.GetBacklinks<Section>("section") : Enumerable.Empty<Section>().AsQueryable()); } }
        private IQueryable<Section> _owners;
       
        /// <summary>
        /// Left out of JSON. The class separately exposes ThresholdUUID, which is in JSON but not
        /// stored in Realm.
        /// </summary>
        [WovenProperty]
        [MapTo("threshold"), JsonIgnore]
        [Preserve]
        public ParameterThreshold Threshold
        { get { return IsManaged ? this.GetObjectValue<ParameterThreshold>("threshold") : _threshold as ParameterThreshold; } set { if (!IsManaged) { _threshold = value; RaisePropertyChanged("Threshold"); } else { this.SetObjectValue<ParameterThreshold>("threshold", value); } } }
        private ParameterThreshold _threshold;

        [WovenProperty]
        [MapTo("mix"), JsonIgnore]
        [Preserve]
        public ConcreteMix Mix
        { get { return IsManaged ? this.GetObjectValue<ConcreteMix>("mix") : _mix; } set { if (!IsManaged) { _mix = value; RaisePropertyChanged("Mix"); } else { this.SetObjectValue<ConcreteMix>("mix", value); } } }
        private ConcreteMix _mix;
        
        /// <summary>
        /// Realm column is "timezone" while the JSON key is "timeZone".
        /// </summary>
        [WovenProperty]
        [MapTo("timezone"), JsonProperty("timeZone")]
        [Preserve]
        public string TimeZone
        { get { return IsManaged ? this.GetStringValue("timezone") : _timezone; } set { if (!IsManaged) { _timezone = value; RaisePropertyChanged("TimeZone"); } else { this.SetStringValue("timezone", value); } } }
        private string _timezone;


        /// <summary>
        /// ExecuteCalculation multiplies this by 60 to step between readings in seconds, so it is
        /// counted in minutes there.
        /// </summary>
        [WovenProperty]
        [MapTo("logInterval"), JsonProperty("log_interval")]
        [Preserve]
        public int LogInterval
        { get { return IsManaged ? (int)this.GetRealmIntegerValue<int>("logInterval") : _logIntervalValue; } set { if (!IsManaged) { _logIntervalValue = value; RaisePropertyChanged("LogInterval"); } else { this.SetRealmIntegerValue<int>("logInterval", (RealmInteger<int>)value); } } }
        /// <summary>
        /// Defaults to 30. Because CopyToRealm skips only zero when skipping defaults, the 30 is
        /// still written to Realm.
        /// </summary>
        private int _logIntervalValue = 30;


        /// <summary>
        /// A string column, not serialised, kept separately from the TemperaturesData float list.
        /// </summary>
        [WovenProperty]
        [MapTo("temperatures"), JsonIgnore]
        [Preserve]
        public string Temperatures
        { get { return IsManaged ? this.GetStringValue("temperatures") : _temperatures; } set { if (!IsManaged) { _temperatures = value; RaisePropertyChanged("Temperatures"); } else { this.SetStringValue("temperatures", value); } } }
        private string _temperatures;
        
        /// <summary>
        /// The JSON key firmware_version feeds this camelCase column; the snake_case column of the
        /// same name belongs to FirmwareVersionAndroid and is not in JSON.
        /// </summary>
        [WovenProperty]
        [MapTo("firmwareVersion"), JsonProperty("firmware_version")]
        [Preserve]
        public string FirmwareVersion
        { get { return IsManaged ? this.GetStringValue("firmwareVersion") : _FirmwareVersion; } set { if (!IsManaged) { _FirmwareVersion = value; RaisePropertyChanged("FirmwareVersion"); } else { this.SetStringValue("firmwareVersion", value); } } }
        private string _FirmwareVersion;

        [WovenProperty]
        [MapTo("modelNumber"), JsonProperty("model_number")]
        [Preserve]
        public string ModelNumber
        { get { return IsManaged ? this.GetStringValue("modelNumber") : _ModelNumber; } set { if (!IsManaged) { _ModelNumber = value; RaisePropertyChanged("ModelNumber"); } else { this.SetStringValue("modelNumber", value); } } }
        private string _ModelNumber;

        [WovenProperty]
        [MapTo("hardwareVersion"), JsonProperty("hardware_version")]
        [Preserve]
        public string HardwareVersion
        { get { return IsManaged ? this.GetStringValue("hardwareVersion") : _hardwareVersion; } set { if (!IsManaged) { _hardwareVersion = value; RaisePropertyChanged("HardwareVersion"); } else { this.SetStringValue("hardwareVersion", value); } } }
        private string _hardwareVersion;


        /// <summary>
        /// A second Realm column whose name matches the JSON key of FirmwareVersion; it is set only
        /// through this property and never from JSON.
        /// </summary>
        [WovenProperty]
        [MapTo("firmware_version"), JsonIgnore]
        [Preserve]
        public string FirmwareVersionAndroid
        { get { return IsManaged ? this.GetStringValue("firmware_version") : _FirmwareVersionAndroid; } set { if (!IsManaged) { _FirmwareVersionAndroid = value; RaisePropertyChanged("FirmwareVersionAndroid"); } else { this.SetStringValue("firmware_version", value); } } }
        private string _FirmwareVersionAndroid;

        [WovenProperty]
        [MapTo("model_number"), JsonIgnore]
        [Preserve]
        public string ModelNumberAndroid
        { get { return IsManaged ? this.GetStringValue("model_number") : _ModelNumberAndroid; } set { if (!IsManaged) { _ModelNumberAndroid = value; RaisePropertyChanged("ModelNumberAndroid"); } else { this.SetStringValue("model_number", value); } } }
        private string _ModelNumberAndroid;

        [WovenProperty]
        [MapTo("hardware_version"), JsonIgnore]
        [Preserve]
        public string HardwareVersionAndroid
        { get { return IsManaged ? this.GetStringValue("hardware_version") : _hardwareVersionAndroid; } set { if (!IsManaged) { _hardwareVersionAndroid = value; RaisePropertyChanged("HardwareVersionAndroid"); } else { this.SetStringValue("hardware_version", value); } } }
        private string _hardwareVersionAndroid;

        /// <summary>
        /// Serialised under the JSON key "type" but stored as "device_type".
        /// </summary>
        [WovenProperty]
        [MapTo("device_type"), JsonProperty("type")]
        [Preserve]
        public int DeviceType
        { get { return IsManaged ? (int)this.GetRealmIntegerValue<int>("device_type") : _deviceType; } set { if (!IsManaged) { _deviceType = value; RaisePropertyChanged("DeviceType"); } else { this.SetRealmIntegerValue<int>("device_type", (RealmInteger<int>)value); } } }
        private int _deviceType = 0;


        [WovenProperty]
        [MapTo("humidities"), JsonIgnore]
        [Preserve]
        public string Humidities
        { get { return IsManaged ? this.GetStringValue("humidities") : _humidities; } set { if (!IsManaged) { _humidities = value; RaisePropertyChanged("Humidities"); } else { this.SetStringValue("humidities", value); } } }
        private string _humidities;

        /// <summary>
        /// Ignored by Realm, so these two UUIDs exist only while the object is in memory or in
        /// JSON.
        /// </summary>
        [Ignored, JsonProperty("threshold_uuid")]
        public string ThresholdUUID { get; set; }

        [Ignored, JsonProperty("mix_uuid")]
        public string MixUUID { get; set; }

        /// <summary>
        /// Kept only in memory: ignored by Realm and by JSON.
        /// </summary>
        [Ignored, JsonIgnore]
        public int TimerTick { get; set; }

        /// <summary>
        /// Getter only. The list is made once and cached: for a managed sensor it is the Realm
        /// list, otherwise a plain List&lt;float&gt;. Callers change contents through SetHumidities
        /// or the list itself.
        /// </summary>
        [WovenProperty]
        [MapTo("humidityData"), JsonProperty("data_humidity")]
        [Preserve]
        public IList<float> HumiditiesData { get { return _humiditiesData ?? (_humiditiesData = this.IsManaged ? this.GetListValue<float>("humidityData") : new List<float>()); } }
        private IList<float> _humiditiesData;


        [WovenProperty]
        [MapTo("isRead"), JsonIgnore]
        [Preserve]
        public bool IsRead { get { return IsManaged ? this.GetBooleanValue("isRead") : _isRead; } set { if (!IsManaged) { _isRead = value; RaisePropertyChanged("IsRead"); } else { this.SetBooleanValue("isRead", value); } } }
        /// <summary>
        /// Defaults to true. With skipDefaults, CopyToRealm writes it only when true, so a false
        /// value leaves the Realm column as it was.
        /// </summary>
        private bool _isRead = true;

        /// <summary>
        /// Replaces the humidity readings. The list is cleared first, so null or empty input leaves
        /// it empty. On a managed sensor these calls change the Realm list and so must run inside a
        /// write transaction.
        /// </summary>
        public void SetHumidities(IList<float> humidities)
        {
            this.HumiditiesData.Clear();

            if (humidities == null || !humidities.Any()) return;

            humidities.ForEach(t =>
            {
                this.HumiditiesData.Add(t);
            });
        }
        /// <summary>
        /// Replaces the temperature readings the same way as SetHumidities, then notifies the
        /// properties derived from them.
        /// </summary>
        public void SetTemperatures(IList<float> temperatures)
        {
            this.TemperaturesData.Clear();

            if (temperatures == null || !temperatures.Any()) return;

            temperatures.ForEach(t =>
            {
                this.TemperaturesData.Add(t);
            });
            // LocalTemperaturesData and HasData have no backing field and read TemperaturesData,
            // so they are announced here by hand. The early return on empty input skips these two
            // notifications.
            OnPropertyChanged("LocalTemperaturesData");
            OnPropertyChanged("HasData");
        }

        
        /// <summary>
        /// The JSON key "data" carries the temperature readings; they are stored in Celsius, as
        /// LocalTemperaturesData converts from Celsius.
        /// </summary>
        [WovenProperty]
        [MapTo("temperaturesData"), JsonProperty("data")]
        [Preserve]
        public IList<float> TemperaturesData { get { return _temperaturesData ?? (_temperaturesData = this.IsManaged ? this.GetListValue<float>("temperaturesData") : new List<float>()); } }
        private IList<float> _temperaturesData;
        /// <summary>
        /// Returns null rather than an empty list when there are no readings. Otherwise it returns
        /// a new list on every call, so changing it never touches the stored readings.
        /// </summary>
        [Ignored, JsonIgnore]
        public List<float> LocalTemperaturesData
        {
            get
            {
                if (this.TemperaturesData == null || this.TemperaturesData.Count() == 0)
                {
                    return null;
                }

                if (AppSettingValues.GetUnit() == UnitType.CELSIUS)
                {
                    return new List<float>(this.TemperaturesData);
                }
                else
                {
                    List<float> _localTemperatures = new List<float>();
                    foreach (var temp in this.TemperaturesData)
                    {
                        // Each reading is converted separately; the result keeps the order and
                        // count of the stored list.
                        _localTemperatures.Add((float)(Equation.ConvertCelsiusToFahrenheit(temp).Value));
                    }
                    return _localTemperatures;
                }

            }
        }
        /// <summary>
        /// Not marked Ignored or JsonIgnore, unlike its neighbours. It is true only when at least
        /// one temperature reading exists.
        /// </summary>
        public bool HasData { get { return this.TemperaturesData != null && this.TemperaturesData.Any(); } }

        /// <summary>
        /// No MapTo, so the Realm property name "Image" is used for both the getter and the setter.
        /// </summary>
        [JsonIgnore]
        [WovenProperty]
        [Preserve]
        public LocalImage Image { get { return IsManaged ? this.GetObjectValue<LocalImage>("Image") : _image; } set { if (!IsManaged) { _image = value; RaisePropertyChanged("Image"); } else { this.SetObjectValue<LocalImage>("Image", value); } } }
        private LocalImage _image;

        /// <summary>
        /// Returns null when ImageLink is empty. Otherwise it prefers the attached LocalImage,
        /// whose bytes are turned from PNG into a JPEG stream. Only with no local image is the link
        /// resolved and fetched through the cache manager.
        /// </summary>
        public async Task<System.IO.Stream> GetImageStream()
        {
            if (this.ImageLink != null && this.ImageLink != String.Empty)
            {
                if (this.Image != null)
                    return await ImageManipulator.ConvertPngToJpeg(this.Image.ImageBytes.ToImageStream());
                else
                    return await CacheImageManager.GetAndCacheImage(PropertyGenerator.GetAzureImageURI(ImageLink));
            }
            else
                return null;
        }

        /// <summary>
        /// Holds the owning section only in mock-up mode, where no Realm backlinks exist.
        /// </summary>
        private Section _mockSection;

        [JsonIgnore]
        [Ignored]
        public Section Section
        {
            // Outside mock-up mode this is the first owner found through the backlink query, or
            // null; the setter then does nothing.
            get { return GlobleValues.IsMockup ? this._mockSection : this.Owners.FirstOrDefault(); }
            set { if (GlobleValues.IsMockup) this._mockSection = value; }
        }

        /// <summary>
        /// Arrives only through JSON and is never stored in Realm.
        /// </summary>
        [JsonProperty("sync_status"), Ignored]
        public SyncStatus Sync_status { get; set; }

        /// <summary>
        /// Without a received sync status, both the edit and the data state read as ALREADY_SYNC.
        /// </summary>
        [JsonIgnore]
        [Ignored]
        public SyncStatusType SyncEditStatus { get { return Sync_status != null ? (SyncStatusType)Sync_status.Edit : SyncStatusType.ALREADY_SYNC; } }
        [JsonIgnore]
        [Ignored]
        public SyncStatusType SyncDataStatus { get { return Sync_status != null ? (SyncStatusType)Sync_status.Data : SyncStatusType.ALREADY_SYNC; } }        
		
		#region custom

		/// <summary>
		/// Content equality over a chosen subset of fields. UUID, timestamps other than pouring
		/// time and the readings are not compared, so two sensors with different keys can be equal.
		/// </summary>
		public override bool Equals (object obj)
		{
			if (this == obj) {
				return true;
			}
			if (obj == null) {
				return false;
			}
			// Requires the exact runtime type, so an instance of a derived type never equals a
			// plain Sensor.
			if (this.GetType () != obj.GetType ()) {
				return false;
			}

            Sensor tobj = (Sensor)obj;

            // Threshold and Mix are compared by their UUID through ?., so two null links count as
            // equal and a null link never equals a set one.
            if (VersusTool<string,string>.Equals(Name, tobj.Name)
                && VersusTool<string,string>.Equals(Comment, tobj.Comment)
                && VersusTool<string,string>.Equals(this.ImageLink, tobj.ImageLink)
                && VersusTool<string,string>.Equals(this.Threshold?.UUID, tobj.Threshold?.UUID)
                && VersusTool<Int64,Int64>.Equals(this.PouringTimeAt,tobj.PouringTimeAt)
                && VersusTool<string,string>.Equals(this.Mix?.UUID, tobj.Mix?.UUID)
                && VersusTool<string,string>.Equals(this.CreatedBy,tobj.CreatedBy)
                && (this.Image?.Equals(tobj.Image) ?? this.Image == tobj.Image)
            ){return true;}else{return false;}
            
        }

        #region calculate graph data

        /// <summary>
        /// Results cached by ExecuteCalculation. The graph properties below read these fields and
        /// stay stale until the next run.
        /// </summary>
        private int? _indexPourtingAt;
        private long _lastPointTimeAt;
        /// <summary>
        /// Pouring and start times rounded down to whole minutes by the latest run.
        /// </summary>
        private long _pouringTimeAt;
        private long _startTimeAt;
        private long _logInterval;
        private float? _minimumTemperature;
        private float? _maximumTemperature;
        private float? _minimumHumidity;
        private float? _maximumHumidity;

        /// <summary>
        /// Recomputes min/max, maturity and strength from the current readings, mix and unit
        /// setting. Each early return leaves the maturity and strength lists empty, so Maturity and
        /// Strength read null.
        /// </summary>
        public void ExecuteCalculation()
        {
            // Every result is reset first, so nothing from an earlier run survives a run that
            // returns early.
            _indexPourtingAt = 0;
            _minimumTemperature = _maximumTemperature = 0;
            // Humidity figures start at 0 and are computed only for the CC app. For any other app
            // they stay null and their strings show "-".
            _minimumHumidity = _maximumHumidity = GlobleValues.App.Equals(AppType.CC) ? 0 : (float?)null;
            // New lists replace the old ones, so a list obtained earlier through LocalMaturityData
            // keeps its old values.
            _localMaturityData = new List<float>();
            _localStrengthData = new List<float>();

            // Integer division truncates to whole minutes, for example 125 becomes 120. The order
            // matters: CalculateIndexPourtingAt must see the rounded times and the last-point time
            // from the line before it.
            _pouringTimeAt = (this.PouringTimeAt / 60) * 60;
            _startTimeAt = (this.StartTimeAt / 60) * 60;
            _logInterval = this.LogInterval;

            //量测点日期
            Equation.CalculateLastPointTimeAt(ref _lastPointTimeAt, this.TemperaturesData, _logInterval, _startTimeAt);
            //倒入日期索引号
            Equation.CalculateIndexPourtingAt(ref _indexPourtingAt, this.TemperaturesData, _logInterval, _startTimeAt, _lastPointTimeAt, _pouringTimeAt);

            // With no pouring time, min and max cover all readings, signalled by -1. Otherwise the
            // pouring index is passed instead.
            if (_pouringTimeAt <= 0)
            {
                Equation.CalculateFloatsMaxMinData(ref _minimumTemperature, ref _maximumTemperature, this.TemperaturesData, -1);
                if (GlobleValues.App.Equals(AppType.CC))
                {
                    Equation.CalculateFloatsMaxMinData(ref _minimumHumidity, ref _maximumHumidity, this.HumiditiesData, -1);
                }
            }
            else
            {
                Equation.CalculateFloatsMaxMinData(ref _minimumTemperature, ref _maximumTemperature, this.TemperaturesData, _indexPourtingAt);
                if (GlobleValues.App.Equals(AppType.CC))
                {
                    Equation.CalculateFloatsMaxMinData(ref _minimumHumidity, ref _maximumHumidity, this.HumiditiesData, _indexPourtingAt);
                }
            }

            ConcreteMix mix = this.Mix;
            // Without a mix, TResidu is not updated either and keeps its previous value, which is
            // -1 before any run.
            if (mix == null) return;

            //临界时刻缺少的时间
            if (_indexPourtingAt != null && _startTimeAt < _pouringTimeAt && _pouringTimeAt < _lastPointTimeAt)
            {
                // Seconds between the pouring moment and the end of the reading step after the
                // pouring index. With start 0, interval 10 (600 s), index 2 and pouring at 1500: 0
                // + 600 * 3 - 1500 = 300.
                this.TResidu = _startTimeAt + (_logInterval * 60) * (((int)_indexPourtingAt) + 1) - this._pouringTimeAt;
            }
            else
            {
                this.TResidu = 0;
            }

            // Both coefficients are needed; if either is missing, maturity stays empty as well as
            // strength.
            if (mix.A != null && mix.B != null)
            {
                #region Maturity and Strength Data

                if (mix.MethodType == MethodType.TTF)
                {
                    // The TTF method needs the datum temperature; without it the run stops with
                    // empty lists.
                    if (mix.Datum == null) return;

                    List<float> tempMaturityData = new List<float>();
                    // Maturity is computed in Celsius into a temporary list, then converted point
                    // by point when the unit is Fahrenheit.
                    Equation.CalculateMaturityDataTTF(tempMaturityData, this.TemperaturesData, _indexPourtingAt, this.TResidu, _logInterval, (float)mix.Datum);
                    if (AppSettingValues.GetUnit().Equals(UnitType.FAHRENHEIT))
                    {
                        _localMaturityData.Clear();
                        if (tempMaturityData != null && tempMaturityData.Count > 0)
                        {
                            foreach (var d in tempMaturityData) _localMaturityData.Add((float)Equation.ConvertMaturityCelsiusToFahrenheit(d).Value);
                        }
                    }
                    else
                    {
                        _localMaturityData = tempMaturityData;
                    }
                }
                else
                {
                    // The EA method needs T and Q. Its result is written straight into the
                    // maturity list, with no Fahrenheit branch.
                    if (mix.T == null || mix.Q == null) return;

                    Equation.CalculateMaturityDataEA(_localMaturityData, this.TemperaturesData, _indexPourtingAt, this.TResidu, _logInterval, (float)mix.Q, (float)mix.T);
                }

                #endregion

                // Local copies, so the unit conversion below never changes the coefficients stored
                // on the mix.
                double? A = mix.A;
                double? B = mix.B;

                //Convert
                if (AppSettingValues.GetUnit().Equals(UnitType.FAHRENHEIT))
                {
                    if (mix.MethodType == MethodType.TTF)//TTF
                    {
                        if (B != null && A != null)
                        {
                            // A is converted before B, so the TTF conversion of A uses the
                            // original B.
                            A = Equation.ConvertAMpaToApsi((double)A, (double)B);
                        }
                    }
                    else
                    {
                        if (A != null)
                        {
                            A = Equation.ConvertMpaToPsi((double)A);
                        }
                    }

                    // B is converted for both methods once A has been handled.
                    if (B != null)
                    {
                        B = Equation.ConvertBMPatoBpsi((double)B);
                    }
                }

                //强度数据
                Equation.CalculateStrengthData(_localStrengthData, _localMaturityData, _indexPourtingAt, (float)A, (float)B);
            }
        }

        /// <summary>
        /// /倒入或者浇注传感器的时间（1）（单位：分钟）
        /// </summary>
        public long MinutesPassedAtPourting
        {
            get
            {
                // Whole minutes, truncated, from start to pouring; for example pouring 7260 and
                // start 0 give 121. A pouring time before the start gives the sentinel 999999.
                long l1 = PouringTimeAt;
                long l2 = StartTimeAt;
                long l3 = (l1 - l2) / (long)60;
                return l3 < 0 ? 999999L : l3;
            }
        }

        /// <summary>
        /// Seconds from start to pouring. It returns 0 when pouring is unset, holds the value
        /// 999999, or is before the start; for example pouring 7260 and start 60 give 7200.
        /// </summary>
        public long SecondsPassedAtPourting
        {
            get
            {
                long l1 = this.PouringTimeAt;
                long l2 = this.StartTimeAt;
                long l3 = l1 - l2;
                if (l1 == 0 || l1.Equals(999999L) || l3 < 0)
                {
                    return 0;
                }
                return l3;
            }
        }


        /// <summary>
        /// -1 until a run reaches the mix check. After that it is 0 or the residual seconds, and it
        /// can only be set from inside this class.
        /// </summary>
        [Ignored, JsonIgnore]
        public long TResidu { get; private set; } = -1;

        /// <summary>
        /// Null until the first ExecuteCalculation run, which starts it at 0 before the equation
        /// sets it.
        /// </summary>
        [Ignored, JsonIgnore]
        public int? IndexPourtingAt { get { return _indexPourtingAt; } }


        private List<float> _localMaturityData = new List<float>();
        private List<float> _localStrengthData = new List<float>();

        [Ignored, JsonIgnore]
        public float? MinimumTemperature { get { return _minimumTemperature; } }
        [Ignored, JsonIgnore]
        public float? LocalMinimumTemperature
        {
            get
            {
                return _minimumTemperature == null ? null : (float?)((AppSettingValues.GetUnit() == UnitType.CELSIUS) ? _minimumTemperature.Value : Equation.ConvertCelsiusToFahrenheit(_minimumTemperature.Value));
            }
        }
        [Ignored, JsonIgnore]
        public string LocalMinimumTemperatureString
        {
            get
            {
                // One decimal place with the invariant culture, so 21.46 shows as "21.5". It shows
                // "-" before a run has set a value.
                return _minimumTemperature == null ? "-" : LocalMinimumTemperature.Value.ToString("0.0", CultureInfo.InvariantCulture);
            }
        }

        [Ignored, JsonIgnore]
        public float? MinimumHumidity { get { return _minimumHumidity; } }
        [Ignored, JsonIgnore]
        public string MinimumHumidityString
        {
            get
            {
                // Humidity is shown with no decimals, for example 55.6 as "56".
                return _minimumHumidity == null ? "-" : _minimumHumidity.Value.ToString("0", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// An inclusive test against the lower humidity limit. It is false whenever the threshold,
        /// its limit or the computed minimum is missing.
        /// </summary>
        [Ignored, JsonIgnore]
        public bool IsMinimumHumidityLimitReached
        {
            get
            {
                return Threshold != null
                    && Threshold.HumidityLimitLower != null
                    && this._minimumHumidity != null
                    && (Double)this._minimumHumidity <= Threshold.HumidityLimitLower;
            }
        }

        [Ignored, JsonIgnore]
        public float? MaximumHumidity { get { return _maximumHumidity; } }
        [Ignored, JsonIgnore]
        public string MaximumHumidityString
        {
            get
            {
                return _maximumHumidity == null ? "-" : _maximumHumidity.Value.ToString("0", CultureInfo.InvariantCulture);
            }
        }

        [Ignored, JsonIgnore]
        public float? MaximumTemperature { get { return _maximumTemperature; } }
        [Ignored, JsonIgnore]
        public float? LocalMaximumTemperature
        {
            get { return _maximumTemperature == null ? null : (float?)((AppSettingValues.GetUnit() == UnitType.CELSIUS) ? _maximumTemperature.Value : Equation.ConvertCelsiusToFahrenheit(_maximumTemperature.Value)); }
        }
        [Ignored, JsonIgnore]
        public string LocalMaximumTemperatureString
        {
            get
            {
                return _maximumTemperature == null ? "-" : LocalMaximumTemperature.Value.ToString("0.0", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Compares the raw Celsius maximum, not the display value, with the upper limit; equality
        /// counts as reached.
        /// </summary>
        [Ignored, JsonIgnore]
        public bool IsMaximumTemperatureLimitReached
        {
            get
            {
                return Threshold != null
                    && Threshold.TempLimitUpper != null
                    && this._maximumTemperature != null
                    && (Double)this._maximumTemperature >= Threshold.TempLimitUpper;
            }
        }
        /// <summary>
        /// Inclusive test of the Celsius minimum against the lower limit, with the same null rules.
        /// </summary>
        [Ignored, JsonIgnore]
        public bool IsMinimumTemperatureLimitReached
        {
            get
            {
                return Threshold != null
                    && Threshold.TempLimitLower != null
                    && this._minimumTemperature != null
                    && (Double)this._minimumTemperature <= Threshold.TempLimitLower;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; it is replaced by the next run.
        /// </summary>
        [Ignored, JsonIgnore]
        public List<float> LocalMaturityData
        {
            get
            {
                return _localMaturityData;
            }
        }
        [Ignored, JsonIgnore]
        public List<float> LocalStrengthData
        {
            get
            {
                return _localStrengthData;
            }
        }

        /// <summary>
        /// The latest maturity point, or null when pouring is unset, the list is empty, or the
        /// value is NaN or infinite.
        /// </summary>
        [Ignored,JsonIgnore]
        public float? Maturity
        {
            get
            {
                if (this.PouringTimeAt == 0 || this._localMaturityData.Count() == 0) return null;
                float result = this._localMaturityData.Last();
                return float.IsNaN(result) || float.IsInfinity(result) ? (float?)null : result;
            }
        }
        [Ignored,JsonIgnore]
        public string LocalMaturityString
        {
            get
            {
                // Values below 100 show one decimal and larger ones none: 45.27 becomes "45.3" and
                // 123.6 becomes "124".
                return this.Maturity == null ? "-" : this.Maturity < 100 ? this.Maturity.Value.ToString("F1", CultureInfo.InvariantCulture) : this.Maturity.Value.ToString("F0", CultureInfo.InvariantCulture);
            }
        }

        [Ignored, JsonIgnore]
        public float? Strength
        {
            get
            {
                if (this.PouringTimeAt == 0 || this._localStrengthData.Count() == 0) return null;
                float result = this._localStrengthData.Last();
                return float.IsNaN(result) || float.IsInfinity(result) ? (float?)null : result;
            }
        }
        [Ignored, JsonIgnore]
        public string LocalStrengthString
        {
            get
            {
                return this.Strength == null ? "-" : this.Strength < 100 ? this.Strength.Value.ToString("F1", CultureInfo.InvariantCulture) : this.Strength.Value.ToString("F0", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Presence is checked on StrengthLimit, but the comparison uses LocalStrengthLimit;
        /// reaching the limit exactly counts.
        /// </summary>
        [Ignored, JsonIgnore]
        public bool IsStrengthLimitReached
        {
            get
            {
                var strength = this.Strength;
                return Threshold != null
                    && Threshold.StrengthLimit != null
                    && strength != null
                    && (Double)strength >= Threshold.LocalStrengthLimit;
            }
        }


        /// <summary>
        /// Converts between UTC seconds in PouringTimeAt and a local DateTime in both directions.
        /// </summary>
        [Ignored, JsonIgnore]
        public DateTime LocalPouringTime
        {
            get { return DateTimeTool.GetLocalDatetimeFromUTCSeconds(this.PouringTimeAt); }
            set { this.PouringTimeAt = DateTimeTool.GetUTCSecondsFromLocalDatetime(value); }
        }
        [Ignored, JsonIgnore]
        public string LocalPouringTimeString
        {
            get
            {
                // Long date in the current UI culture followed by the short time; it shows "-"
                // when unset.
                return PouringTimeAt == 0 || PouringTimeAt == 0 ? "-" : LocalPouringTime.ToString("MMMM dd, yyyy ", CultureInfo.CurrentUICulture) + " at " + LocalPouringTime.ToString("t");
            }
        }

        [Ignored, JsonIgnore]
        public DateTime LocalStartTime
        {
            get { return DateTimeTool.GetLocalDatetimeFromUTCSeconds(this.StartTimeAt); }
            set { this.StartTimeAt = DateTimeTool.GetUTCSecondsFromLocalDatetime(value); }
        }
        [Ignored, JsonIgnore]
        public string LocalStartTimeString
        {
            get
            {
                return StartTimeAt == 0 || StartTimeAt == 0 ? "-" : LocalStartTime.ToString("MMMM dd, yyyy ", CultureInfo.CurrentUICulture) + " at " + LocalStartTime.ToString("t");
            }
        }

        #endregion

        /// <summary>
        /// Builds an unmanaged copy. Image, Mix and Threshold are shared by reference, not cloned,
        /// while readings are copied item by item into the copy's own lists.
        /// </summary>
        public Sensor Copy()
        {
            Sensor sensor = new Sensor();
            VersusTool<Sensor, Sensor>.CopyPrimitiveFields(this,sensor);

            sensor.Image = this.Image;
            sensor.Mix = this.Mix;
            sensor.Threshold = this.Threshold;
            sensor.SetTemperatures(this.TemperaturesData);
            sensor.SetHumidities(this.HumiditiesData);

            return sensor;
        }

        [JsonIgnore]
        [Ignored]
        public string LastUpdateString
        {
            get
            {
                // The time since DataUpdatedAt is appended to a localised prefix.
                return StringService.GetLocalizedString("all_lastupdated") + DateTimeTool.GetTimeDifferenceString(this.DataUpdatedAt);
            }
        }
        [Ignored, JsonIgnore]
        public bool HasInValidPouringTime
        {
            get
            {
                // Zero counts as valid (unset). A negative value, or a set value earlier than the
                // start, is invalid: pouring 50 with start 100 gives true.
                return this.PouringTimeAt < 0 || (this.PouringTimeAt != 0 && this.PouringTimeAt < this.StartTimeAt);
            }
        }
        #endregion

        /// <summary>
        /// Parameterless constructor used by RealmHelper.CreateInstance; it leaves all defaults
        /// from the field initialisers, including a new UUID.
        /// </summary>
        [Preserve]
        public Sensor()
        {
        }

        /// <summary>
        /// IReflectableType implementation that hands back type info built by TypeInfoHelper for
        /// this class.
        /// </summary>
        public System.Reflection.TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<Sensor>();
        }

        /// <summary>
        /// Realm's per-class helper, bound by the Woven attribute on Sensor.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new Sensor();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // Runs once the instance belongs to a realm, so each setter below writes the Realm
                // column. With skipDefaults, a field still holding its default (null, false or 0)
                // is not written. UUID is absent because the key comes from TryGetPrimaryKeyValue.
                Sensor sensor = (Sensor)instance;
                if (!skipDefaults || sensor._name != null) sensor.Name = sensor._name;
                if (!skipDefaults || sensor._isDeleted) sensor.IsDeleted = sensor._isDeleted;
                if (!skipDefaults || sensor._isDraft) sensor.IsDraft = sensor._isDraft;
                if (!skipDefaults || sensor._dataUpdatedAt != 0L) sensor.DataUpdatedAt = sensor._dataUpdatedAt;
                if (!skipDefaults || sensor._editedAt != 0L) sensor.EditedAt = sensor._editedAt;
                if (!skipDefaults || sensor._createdAt != 0L) sensor.CreatedAt = sensor._createdAt;
                if (!skipDefaults || sensor._deletedAt != 0L) sensor.DeletedAt = sensor._deletedAt;
                if (!skipDefaults || sensor._startTimeAtValue != 0L) sensor.StartTimeAt = sensor._startTimeAtValue;
                if (!skipDefaults || sensor._pouringTimeAtValue != 0L) sensor.PouringTimeAt = sensor._pouringTimeAtValue;
                if (!skipDefaults || sensor._createdBy != null) sensor.CreatedBy = sensor._createdBy;
                if (!skipDefaults || sensor._comment != null) sensor.Comment = sensor._comment;
                if (!skipDefaults || sensor._password != null) sensor.Password = sensor._password;
                if (!skipDefaults || sensor._imageLink != null) sensor.ImageLink = sensor._imageLink;
                if (!skipDefaults || sensor._MacAddress != null) sensor.MacAddress = sensor._MacAddress;
                // Dropping the cached empty backlink set makes the next Owners read query Realm.
                sensor._owners = null;
                // The related object is added first, updating an existing one when update is set,
                // then linked; a null field clears the link.
                if (sensor._threshold != null) sensor.Realm.Add(sensor._threshold, update);
                sensor.Threshold = sensor._threshold;
                if (sensor._mix != null) sensor.Realm.Add(sensor._mix, update);
                sensor.Mix = sensor._mix;
                if (!skipDefaults || sensor._timezone != null) sensor.TimeZone = sensor._timezone;
                if (!skipDefaults || sensor._logIntervalValue != 0) sensor.LogInterval = sensor._logIntervalValue;
                if (!skipDefaults || sensor._temperatures != null) sensor.Temperatures = sensor._temperatures;
                if (!skipDefaults || sensor._FirmwareVersion != null) sensor.FirmwareVersion = sensor._FirmwareVersion;
                if (!skipDefaults || sensor._ModelNumber != null) sensor.ModelNumber = sensor._ModelNumber;
                if (!skipDefaults || sensor._hardwareVersion != null) sensor.HardwareVersion = sensor._hardwareVersion;
                if (!skipDefaults || sensor._FirmwareVersionAndroid != null) sensor.FirmwareVersionAndroid = sensor._FirmwareVersionAndroid;
                if (!skipDefaults || sensor._ModelNumberAndroid != null) sensor.ModelNumberAndroid = sensor._ModelNumberAndroid;
                if (!skipDefaults || sensor._hardwareVersionAndroid != null) sensor.HardwareVersionAndroid = sensor._hardwareVersionAndroid;
                if (!skipDefaults || sensor._deviceType != 0) sensor.DeviceType = sensor._deviceType;
                if (!skipDefaults || sensor._humidities != null) sensor.Humidities = sensor._humidities;
                if (!skipDefaults || sensor._humiditiesData != null)
                {
                    // The local list is saved and the cache cleared, so HumiditiesData then
                    // returns the Realm list. The Realm list is emptied only when not skipping
                    // defaults, and the saved values are appended in order.
                    IList<float> humidities = sensor._humiditiesData;
                    sensor._humiditiesData = null;
                    if (!skipDefaults) sensor.HumiditiesData.Clear();
                    if (humidities != null)
                    {
                        for (int i = 0; i < humidities.Count; i++)
                        {
                            sensor.HumiditiesData.Add(humidities[i]);
                        }
                    }
                }
                if (!skipDefaults || sensor._isRead) sensor.IsRead = sensor._isRead;
                if (!skipDefaults || sensor._temperaturesData != null)
                {
                    // Same handover as for humidities: the unmanaged list is saved, the cache is
                    // cleared, and the values are copied into the Realm list.
                    IList<float> temperatures = sensor._temperaturesData;
                    sensor._temperaturesData = null;
                    if (!skipDefaults) sensor.TemperaturesData.Clear();
                    if (temperatures != null)
                    {
                        for (int i = 0; i < temperatures.Count; i++)
                        {
                            sensor.TemperaturesData.Add(temperatures[i]);
                        }
                    }
                }
                // The image is added before it is linked, as with threshold and mix.
                if (sensor._image != null) sensor.Realm.Add(sensor._image, update);
                sensor.Image = sensor._image;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                Sensor sensor = (Sensor)instance;
                // Always succeeds, reporting UUID as the key.
                value = sensor.UUID;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }
}
