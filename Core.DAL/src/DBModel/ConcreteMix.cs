/*
 * Realm-persisted concrete mix record that also serializes to JSON through Newtonsoft attributes.
 * Each stored property checks IsManaged: once the object belongs to a Realm it reads and writes
 * the column named by MapTo, otherwise it uses a private backing field and raises PropertyChanged
 * itself. Several flags and timestamps use different JSON and column names, so both attributes
 * must be kept in step when renaming. Calibrations are kept as one JSON string and parsed into
 * ConcreteMixCalibration objects on each read. MethodType and MethodName are computed from the
 * stored Method code rather than stored themselves.
 */
using System;
using System.Linq;
using Core.Utility;
using Core.DAL.JsonModel;
using System.Collections.Generic;
using Core.Utility.Services;
using Newtonsoft.Json;
using Realms;
using Core.DAL.DBModel;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

namespace Core.DAL.DBModel
{
	[Preserve(AllMembers = true)]
	public class ConcreteMix: RealmObject, IConcreteMix
	{
		#region IEntity 实现
		/// <summary>
		/// Each unmanaged instance starts with a fresh GUID string as its key; once managed, the
		/// value lives in the Realm column instead of this field.
		/// </summary>
		private string _databaseUUID = Guid.NewGuid().ToString();
		[PrimaryKey]
		[JsonProperty("uuid")]
		[MapTo("uuid")]
		public string UUID
		{
			get
			{
				if (base.IsManaged)
					return GetStringValue("uuid");
				return _databaseUUID;
			}
			set
			{
				// The primary key is written through SetStringValueUnique rather than
				// SetStringValue, the Realm setter for unique columns.
				if (base.IsManaged == false)
				{
					_databaseUUID = value;
					RaisePropertyChanged("UUID");
				}
				else
					SetStringValueUnique("uuid", value);
			}
		}

		private string _firstName;
		[MapTo("name")]
		[JsonProperty("name")]
		public string Name
		{
			get
			{
				if (base.IsManaged)
					return GetStringValue("name");
				return _firstName;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_firstName = value;
					RaisePropertyChanged("Name");
				}
				else
					SetStringValue("name", value);
			}
		}
		#endregion
		#region IConcreteMix 实现
		/// <summary>
		/// Defaults to "a", which MethodType reads as TTF, so a new mix starts with that method
		/// until it is set otherwise.
		/// </summary>
		private string _mixMethod = "a";
		[MapTo("method")]
		[JsonProperty("method")]
		public string Method
		{
			get
			{
				if (base.IsManaged)
					return GetStringValue("method");
				return _mixMethod;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_mixMethod = value;
					RaisePropertyChanged("Method");
				}
				else
					SetStringValue("method", value);
			}
		}

		/// <summary>
		/// A, B, Datum, T and Q are nullable, so an unset value stays null rather than becoming
		/// zero.
		/// </summary>
		private double? _a;
		[MapTo("a")]
		[JsonProperty("a")]
		public double? A
		{
			get
			{
				if (base.IsManaged)
					return GetNullableDoubleValue("a");
				return _a;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_a = value;
					RaisePropertyChanged("A");
				}
				else
					SetNullableDoubleValue("a", value);
			}
		}

		private double? _b;
		[MapTo("b")]
		[JsonProperty("b")]
		public double? B
		{
			get
			{
				if (base.IsManaged)
					return GetNullableDoubleValue("b");
				return _b;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_b = value;
					RaisePropertyChanged("B");
				}
				else
					SetNullableDoubleValue("b", value);
			}
		}

		private double? _datum;
		[MapTo("datum")]
		[JsonProperty("datum")]
		public double? Datum
		{
			get
			{
				if (base.IsManaged)
					return GetNullableDoubleValue("datum");
				return _datum;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_datum = value;
					RaisePropertyChanged("Datum");
				}
				else
					SetNullableDoubleValue("datum", value);
			}
		}
		
		private double? _t;
		[MapTo("t")]
		[JsonProperty("t")]
		public double? T
		{
			get
			{
				if (base.IsManaged)
					return GetNullableDoubleValue("t");
				return _t;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_t = value;
					RaisePropertyChanged("T");
				}
				else
					SetNullableDoubleValue("t", value);
			}
		}
		
		private double? _q;
		[MapTo("q")]
		[JsonProperty("q")]
		public double? Q
		{
			get
			{
				if (base.IsManaged)
					return GetNullableDoubleValue("q");
				return _q;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_q = value;
					RaisePropertyChanged("Q");
				}
				else
					SetNullableDoubleValue("q", value);
			}
		}

        /// <summary>
        /// IsDeleted and the three timestamps below map to camelCase Realm columns but snake_case
        /// JSON keys, e.g. isDeleted in the database and is_deleted in JSON.
        /// </summary>
        private bool _isDeleted = false;
		[MapTo("isDeleted")]
		[JsonProperty("is_deleted")]
		public bool IsDeleted
		{
			get
			{
				if (base.IsManaged)
					return GetBooleanValue("isDeleted");
				return _isDeleted;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_isDeleted = value;
					RaisePropertyChanged("IsDeleted");
				}
				else
					SetBooleanValue("isDeleted", value);
			}
		}

		private long _editedAt;
		[MapTo("editedAt")]
		[JsonProperty("edited_at_timestamp")]
		public long EditedAt
		{
			get
			{
				if (base.IsManaged)
				{
					// Realm returns a RealmInteger<long> for this column, so the value is cast
					// back to a plain long.
					return (long)GetRealmIntegerValue<long>("editedAt");
				}
				return _editedAt;
			}
			set
			{
				if (!base.IsManaged)
				{
					_editedAt = value;
					RaisePropertyChanged("EditedAt");
				}
				else
				{
					SetRealmIntegerValue<long>("editedAt", value);
				}
			}
		}

		private long _createdAt;
		[MapTo("createdAt")]
		[JsonProperty("created_at_timestamp")]
		public long CreatedAt
		{
			get
			{
				if (base.IsManaged)
				{
					return (long)GetRealmIntegerValue<long>("createdAt");
				}
				return _createdAt;
			}
			set
			{
				if (!base.IsManaged)
				{
					_createdAt = value;
					RaisePropertyChanged("CreatedAt");
				}
				else
				{
					SetRealmIntegerValue<long>("createdAt", value);
				}
			}
		}

		private long _deletedAt;
		[MapTo("deletedAt")]
		[JsonProperty("deleted_at_timestamp")]		
		public long DeletedAt
		{
			get
			{
				if (base.IsManaged)
				{
					return (long)GetRealmIntegerValue<long>("deletedAt");
				}
				return _deletedAt;
			}
			set
			{
				if (!base.IsManaged)
				{
					_deletedAt = value;
					RaisePropertyChanged("DeletedAt");
				}
				else
				{
					SetRealmIntegerValue<long>("deletedAt", value);
				}
			}
		}

		private bool _isDemo = false;
		[MapTo("isDemo")]
		[JsonProperty("is_demo")]
		public bool IsDemo
		{
			get
			{
				if (base.IsManaged)
					return GetBooleanValue("isDemo");
				return _isDemo;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_isDemo = value;
					RaisePropertyChanged("IsDemo");
				}
				else
					SetBooleanValue("isDemo", value);
			}
		}

        /// <summary>
        /// Unlike IsDemo and IsDeleted, a new mix starts active.
        /// </summary>
        private bool _isActive = true;
		[MapTo("isActive")]
		[JsonProperty("is_active")]
		public bool IsActive
		{
			get
			{
				if (base.IsManaged)
					return GetBooleanValue("isActive");
				return _isActive;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_isActive = value;
					RaisePropertyChanged("IsActive");
				}
				else
					SetBooleanValue("isActive", value);
			}
		}

		/// <summary>
		/// The first result is cached in this field and reused: a managed mix gets the live query
		/// of Plant objects whose Mixes list contains it, an unmanaged one gets an empty query.
		/// </summary>
		private IQueryable<Plant> _owners;
		[Backlink(nameof(Plant.Mixes))]
		[JsonIgnore]
		public IQueryable<Plant> Owners
		{
			get
			{
				if (_owners == null)
				{
					if (base.IsManaged)
						_owners = GetBacklinks<Plant>("Owners");
					else
						_owners = Enumerable.Empty<Plant>().AsQueryable();
				}
				return _owners;
			}
		}

		private Plant _mockPlant = null;
		[Ignored]
		[JsonIgnore]
		public Plant Plant
		{
			get
			{
				// In mockup mode the plant comes only from the setter; otherwise it is the first
				// backlinked Plant, or null when no plant lists this mix. Outside mockup mode the
				// setter does nothing.
				if (GlobleValues.IsMockup)
					return _mockPlant;
				return Owners?.FirstOrDefault();
			}
			set
			{
				if (GlobleValues.IsMockup)
					_mockPlant = value;
			}
		}

		private string _companyUUID = "";
		[MapTo("companyUUID")]
		[JsonProperty("company_uuid")]
		public string CompanyUUID
		{
			get
			{
				if (base.IsManaged)
					return GetStringValue("companyUUID");
				return _companyUUID;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_companyUUID = value;
					RaisePropertyChanged("CompanyUUID");
				}
				else
					SetStringValue("companyUUID", value);
			}
		}
		#endregion

		#region IEntityWithSyncStatus 实现
		/// <summary>
		/// Not stored in Realm, but still written to and read from JSON as sync_status.
		/// </summary>
		[Ignored]
		[JsonProperty("sync_status")]
		/// <summary>
		/// 数据同步状态
		/// </summary>
		public SyncStatusType SyncStatus { get; set; }
		#endregion
		[Ignored]
		[JsonIgnore]
		public MethodType MethodType
		{
			get
			{
				// Only the code "b" maps to EA; "a" and any other stored text read as TTF. The
				// setter writes "b" for EA and "a" for every other value.
				if (Method.Equals("b"))
					return MethodType.EA;
				return MethodType.TTF;
			}
			set
			{
				if (value == MethodType.EA)
					Method = "b";
				else
					Method = "a";
			}
		}
		[Ignored]
		[JsonIgnore]
		public string MethodName
		{
			get
			{
				// Picks the localized title by the same "b" versus anything-else rule as
				// MethodType.
				if (Method.Equals("b"))
					return StringService.GetLocalizedString("new_mix_ea_title");
				return StringService.GetLocalizedString("new_mix_ttf_title");
			}
		}

		#region IEntityWithCalibrations
		/// <summary>
		/// Stored as a single JSON string column, defaulting to an empty array.
		/// </summary>
		private string _calibrations = "[]";
		[Preserve]
		[MapTo("calibrations")]
		[JsonProperty("calibrations")]
		public string CalibrationsString
		{
			get
			{
				if (base.IsManaged)
					return GetStringValue("calibrations");
				return _calibrations;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_calibrations = value;
					RaisePropertyChanged("CalibrationsString");
				}
				else
					SetStringValue("calibrations", value);
			}
		}

		/// <summary>
		/// Parsed anew on every read, so changes to the returned list are not saved; assign
		/// CalibrationsString to persist calibrations.
		/// </summary>
		[Ignored]
		[JsonIgnore]
		public List<ConcreteMixCalibration> Calibrations
		{
			get
			{
				// An empty or "[]" string gives null rather than an empty list, so callers must
				// check for null.
				if (string.IsNullOrEmpty(CalibrationsString) || "[]".Equals(CalibrationsString))
					return null;

				JArray result = (JArray)JsonConvert.DeserializeObject(CalibrationsString);
				if (result == null || result.Count() == 0)
					return null;

				// Each element must be an array holding at least two numbers; if any element
				// cannot be converted, the exception is swallowed and null is returned instead of
				// a partial list. Example: "[[1.5,20],[3,25]]" yields two calibrations, Maturity
				// 1.5 with Strength 20 and Maturity 3 with Strength 25.
				try
				{
					var x = result.Select(ConvertFromJToken).ToList();
					return x;
				}
				catch
				{
				}
				return null;
			}
		}

		/// <summary>
		/// Index 0 of the pair becomes Maturity and index 1 becomes Strength; Mix points back to
		/// this instance.
		/// </summary>
		private ConcreteMixCalibration ConvertFromJToken(JToken x)
		{
			return new ConcreteMixCalibration
			{
				Maturity = (double)x[0],
				Strength = (double)x[1],
				Mix = this
			};
		}
		#endregion

		[Ignored]
		[JsonIgnore]
		public DateTime EditedDateTime
		{
			get
			{
				// Converts the stored EditedAt number through
				// DateTimeTool.RevertDateTimeFromSecond on every read.
				return DateTimeTool.RevertDateTimeFromSecond(EditedAt);
			}
		}

		[Ignored]
		[JsonIgnore]
		public string LastUpdateString
		{
			get
			{
				// Joins the localized prefix with DateTimeTool's difference text for EditedAt,
				// recomputed on every read.
				return StringService.GetLocalizedString("all_lastupdated") +
					DateTimeTool.GetTimeDifferenceString(EditedAt);
			}
		}

		/// <summary>
		/// 克隆备份
		/// </summary>
		/// <returns>The copy.</returns>
		public ConcreteMix Copy()
		{
			// The copy is a new unmanaged ConcreteMix, detached from Realm and writing to its
			// backing fields; which members get copied is decided by
			// VersusTool.CopyPrimitiveFields.
			ConcreteMix copy = new ConcreteMix();
			VersusTool<ConcreteMix, ConcreteMix>.CopyPrimitiveFields(this, copy);
			return copy;
		}

        /// <summary>
        /// 图象链接
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public string ImageLink { get; set; }
        /// <summary>
        /// Like ImageLink above, Image is neither stored in Realm nor serialized to JSON.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public LocalImage Image { get; set; }

		public override string ToString()
		{
			// Returns Name, which is null for an unmanaged mix whose name was never set.
			return Name;
		}
	}
}
