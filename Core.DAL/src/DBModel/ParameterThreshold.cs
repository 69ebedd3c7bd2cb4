/*
 * Stores one named set of limit values for temperature, strength, maturity and lower humidity as a
 * Realm object that is also read from and written to JSON. Each stored property uses its private
 * backing field while the instance is unmanaged and the Realm accessors once it is managed, so the
 * same object works before and after it is added to a realm. The nested RealmHelper lets Realm
 * create instances, copy the backing-field values into the stored object and read the UUID as
 * primary key. The Ignored helper properties are not persisted. They convert the stored limits
 * into the unit chosen in AppSettingValues and format them as whole-number text. Equals compares
 * only the name and the five limits, so records with different UUIDs, companies or timestamps can
 * still be equal.
 */
using System;
using System.Globalization;
using System.Reflection;
using Core.DAL.JsonModel;
using Core.Utility;
using Newtonsoft.Json;
using Realms;
using Realms.Weaving;

namespace Core.DAL.DBModel
{
    /// <summary>
    /// Preserve keeps the type and all its members from being stripped as unused, and Woven binds
    /// the class to the nested RealmHelper that Realm calls to create and copy instances.
    /// </summary>
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class ParameterThreshold : RealmObject, IEntity, IEntityWithImage, IReflectableType
    {
        /// <summary>
        /// The field initializer runs for every new instance, including those built by the
        /// constructor in RealmHelper.CreateInstance, so an unmanaged object already has a GUID
        /// string before it is stored.
        /// </summary>
        private string _UUID = Guid.NewGuid().ToString();
        /// <summary>
        /// These backing fields hold values only while the object is unmanaged. Once it is managed,
        /// the properties read and write the realm instead, and the fields keep whatever they held
        /// before.
        /// </summary>
        private string _Name;
        private double? _TempLimitUpper;
        private double? _TempLimitLower;
        private double? _StrengthLimit;
        private double? _MaturityLimit;
        private bool _IsDeleted;
        private bool _IsDemo;
        private long _CreatedAt;
        private long _EditedAt;
        private long _DeletedAt;
        private string _CompanyUUID = "";
        private double? _HumidityLimitLower;

        /// <summary>
        /// Realm, through RealmHelper, and the JSON serializer both need a parameterless
        /// constructor, and Preserve keeps it from being removed as unreferenced.
        /// </summary>
        [Preserve]
        public ParameterThreshold()
        {
        }

        /// <summary>
        /// Primary key, named "uuid" both in the realm schema and in JSON. The getter returns the
        /// stored column when managed and the backing field otherwise.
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
                {
                    return this.GetStringValue("uuid");
                }
                return this._UUID;
            }
            set
            {
                if (!IsManaged)
                {
                    this._UUID = value;
                    // A change notification is raised by hand only in the unmanaged branch. The
                    // managed branch writes through the Realm accessor instead.
                    this.RaisePropertyChanged("UUID");
                }
                else
                {
                    // Managed writes use the unique-key setter, not the plain SetStringValue used
                    // by the other string properties, because this column is the primary key.
                    this.SetStringValueUnique("uuid", value);
                }
            }
        }

        [MapTo("name")]
        [JsonProperty("name")]
        [Preserve]
        [WovenProperty]
        public string Name
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetStringValue("name");
                }
                return this._Name;
            }
            set
            {
                if (!IsManaged)
                {
                    this._Name = value;
                    this.RaisePropertyChanged("Name");
                }
                else
                {
                    this.SetStringValue("name", value);
                }
            }
        }

        /// <summary>
        /// Upper temperature limit, stored in the unit that LocalTempLimitUpper returns unchanged
        /// under the Celsius setting. Null is kept as null and shows as "n/a" in the string
        /// helpers.
        /// </summary>
        [MapTo("tempLimitUpper")]
        [JsonProperty("temp_limit_upper")]
        [Preserve]
        [WovenProperty]
        public double? TempLimitUpper
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetNullableDoubleValue("tempLimitUpper");
                }
                return this._TempLimitUpper;
            }
            set
            {
                if (!IsManaged)
                {
                    this._TempLimitUpper = value;
                    this.RaisePropertyChanged("TempLimitUpper");
                }
                else
                {
                    this.SetNullableDoubleValue("tempLimitUpper", value);
                }
            }
        }

        [MapTo("tempLimitLower")]
        [JsonProperty("temp_limit_lower")]
        [Preserve]
        [WovenProperty]
        public double? TempLimitLower
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetNullableDoubleValue("tempLimitLower");
                }
                return this._TempLimitLower;
            }
            set
            {
                if (!IsManaged)
                {
                    this._TempLimitLower = value;
                    this.RaisePropertyChanged("TempLimitLower");
                }
                else
                {
                    this.SetNullableDoubleValue("tempLimitLower", value);
                }
            }
        }

        /// <summary>
        /// Strength limit, stored in the unit that LocalStrengthLimit returns unchanged under the
        /// Celsius setting and passes through ConvertMpaToPsi otherwise.
        /// </summary>
        [MapTo("strengthLimit")]
        [JsonProperty("strength_limit")]
        [Preserve]
        [WovenProperty]
        public double? StrengthLimit
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetNullableDoubleValue("strengthLimit");
                }
                return this._StrengthLimit;
            }
            set
            {
                if (!IsManaged)
                {
                    this._StrengthLimit = value;
                    this.RaisePropertyChanged("StrengthLimit");
                }
                else
                {
                    this.SetNullableDoubleValue("strengthLimit", value);
                }
            }
        }

        /// <summary>
        /// Maturity limit, stored in the unit that LocalMaturityLimit returns unchanged under the
        /// Celsius setting.
        /// </summary>
        [MapTo("maturityLimit")]
        [JsonProperty("maturity_limit")]
        [Preserve]
        [WovenProperty]
        public double? MaturityLimit
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetNullableDoubleValue("maturityLimit");
                }
                return this._MaturityLimit;
            }
            set
            {
                if (!IsManaged)
                {
                    this._MaturityLimit = value;
                    this.RaisePropertyChanged("MaturityLimit");
                }
                else
                {
                    this.SetNullableDoubleValue("maturityLimit", value);
                }
            }
        }

        /// <summary>
        /// Stored flag that CopyToRealm skips when it is false and skipDefaults is set. It plays no
        /// part in Equals.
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
                {
                    return this.GetBooleanValue("isDeleted");
                }
                return this._IsDeleted;
            }
            set
            {
                if (!IsManaged)
                {
                    this._IsDeleted = value;
                    this.RaisePropertyChanged("IsDeleted");
                }
                else
                {
                    this.SetBooleanValue("isDeleted", value);
                }
            }
        }

        [MapTo("isDemo")]
        [JsonProperty("is_demo")]
        [Preserve]
        [WovenProperty]
        public bool IsDemo
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetBooleanValue("isDemo");
                }
                return this._IsDemo;
            }
            set
            {
                if (!IsManaged)
                {
                    this._IsDemo = value;
                    this.RaisePropertyChanged("IsDemo");
                }
                else
                {
                    this.SetBooleanValue("isDemo", value);
                }
            }
        }

        /// <summary>
        /// Realm integer under "createdAt", serialized as "created_at_timestamp". A zero value is
        /// skipped by CopyToRealm when skipDefaults is set.
        /// </summary>
        [MapTo("createdAt")]
        [JsonProperty("created_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long CreatedAt
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetRealmIntegerValue<long>("createdAt");
                }
                return this._CreatedAt;
            }
            set
            {
                if (!IsManaged)
                {
                    this._CreatedAt = value;
                    this.RaisePropertyChanged("CreatedAt");
                }
                else
                {
                    this.SetRealmIntegerValue<long>("createdAt", value);
                }
            }
        }

        /// <summary>
        /// EditedDateTime is derived from this value on every read.
        /// </summary>
        [MapTo("editedAt")]
        [JsonProperty("edited_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long EditedAt
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetRealmIntegerValue<long>("editedAt");
                }
                return this._EditedAt;
            }
            set
            {
                if (!IsManaged)
                {
                    this._EditedAt = value;
                    this.RaisePropertyChanged("EditedAt");
                }
                else
                {
                    this.SetRealmIntegerValue<long>("editedAt", value);
                }
            }
        }

        [MapTo("deletedAt")]
        [JsonProperty("deleted_at_timestamp")]
        [Preserve]
        [WovenProperty]
        public long DeletedAt
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetRealmIntegerValue<long>("deletedAt");
                }
                return this._DeletedAt;
            }
            set
            {
                if (!IsManaged)
                {
                    this._DeletedAt = value;
                    this.RaisePropertyChanged("DeletedAt");
                }
                else
                {
                    this.SetRealmIntegerValue<long>("deletedAt", value);
                }
            }
        }

        [MapTo("companyUUID")]
        [JsonProperty("company_uuid")]
        [Preserve]
        [WovenProperty]
        public string CompanyUUID
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetStringValue("companyUUID");
                }
                return this._CompanyUUID;
            }
            set
            {
                if (!IsManaged)
                {
                    this._CompanyUUID = value;
                    this.RaisePropertyChanged("CompanyUUID");
                }
                else
                {
                    this.SetStringValue("companyUUID", value);
                }
            }
        }

        /// <summary>
        /// Unlike the temperature, strength and maturity limits, this one has no unit-converting
        /// wrapper. HumidityLimitLowerString formats the raw stored value.
        /// </summary>
        [MapTo("humidityLimitLower")]
        [JsonProperty("humidity_limit_lower")]
        [Preserve]
        [WovenProperty]
        public double? HumidityLimitLower
        {
            get
            {
                if (IsManaged)
                {
                    return this.GetNullableDoubleValue("humidityLimitLower");
                }
                return this._HumidityLimitLower;
            }
            set
            {
                if (!IsManaged)
                {
                    this._HumidityLimitLower = value;
                    this.RaisePropertyChanged("HumidityLimitLower");
                }
                else
                {
                    this.SetNullableDoubleValue("humidityLimitLower", value);
                }
            }
        }

        #region Helper
        /// <summary>
        /// Ignored keeps SyncStatus out of the realm schema, so it is never persisted there. It is
        /// still read from and written to JSON as "sync_status".
        /// </summary>
        [Ignored]
        [JsonProperty("sync_status")]
        public SyncStatusType SyncStatus { get; set; }

        [Ignored]
        [JsonIgnore]
        public string HumidityLimitLowerString
        {
            get
            {
                // Null, NaN and infinite values give "n/a". Any other value is rounded to a whole
                // number in invariant culture, so 45.7 gives "46".
                return this.HumidityLimitLower == null || Double.IsNaN(this.HumidityLimitLower.Value) ||
                       Double.IsInfinity(this.HumidityLimitLower.Value)
                    ? "n/a"
                    : this.HumidityLimitLower.Value
                        .ToString("F0", CultureInfo.InvariantCulture);
            }
        }

        [Ignored]
        [JsonIgnore]
        public DateTime EditedDateTime
        {
            // Nothing is cached: the stored EditedAt is passed to
            // DateTimeTool.RevertDateTimeFromSecond on each read.
            get { return DateTimeTool.RevertDateTimeFromSecond(this.EditedAt); }
        }

        /// <summary>
        /// Two thresholds are equal when their runtime types match and the name plus all five
        /// limits compare equal through VersusTool. UUID, CompanyUUID, flags and timestamps are
        /// ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The same reference is equal without comparing any fields.
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }
            // The exact runtime type must match, so an instance of a derived type never equals a
            // ParameterThreshold.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            var other = (ParameterThreshold)obj;
            return VersusTool<string, string>.Equals(this.Name, other.Name) &&
                   VersusTool<double?, double?>.Equals(this.TempLimitLower, other.TempLimitLower) &&
                   VersusTool<double?, double?>.Equals(this.TempLimitUpper, other.TempLimitUpper) &&
                   VersusTool<double?, double?>.Equals(this.StrengthLimit, other.StrengthLimit) &&
                   VersusTool<double?, double?>.Equals(this.MaturityLimit, other.MaturityLimit) &&
                   VersusTool<double?, double?>.Equals(this.HumidityLimitLower, other.HumidityLimitLower);
        }

        /// <summary>
        /// Gives TempLimitUpper in the unit from app settings. Under Celsius the stored value is
        /// returned as is. Otherwise it goes through Equation.ConvertCelsiusToFahrenheit, and the
        /// setter applies the reverse conversion before storing.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public double? LocalTempLimitUpper
        {
            get
            {
                if (this.TempLimitUpper == null)
                {
                    return (double?)null;
                }
                // The unit is read from settings on every access, so changing the setting changes
                // what this returns without altering the stored value.
                if (AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    return (double)this.TempLimitUpper;
                }
                return Equation.ConvertCelsiusToFahrenheit((double)this.TempLimitUpper);
            }
            set
            {
                // Null is stored as null in any unit, so clearing the limit needs no conversion.
                if (value == null || AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    this.TempLimitUpper = value;
                }
                else
                {
                    this.TempLimitUpper = Equation.ConvertFahrenheitToCelsius((double)value);
                }
            }
        }

        /// <summary>
        /// Same scheme as LocalTempLimitUpper, applied to TempLimitLower.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public double? LocalTempLimitLower
        {
            get
            {
                if (this.TempLimitLower == null)
                {
                    return (double?)null;
                }
                if (AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    return (double)this.TempLimitLower;
                }
                return Equation.ConvertCelsiusToFahrenheit((double)this.TempLimitLower);
            }
            set
            {
                if (value == null || AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    this.TempLimitLower = value;
                }
                else
                {
                    this.TempLimitLower = Equation.ConvertFahrenheitToCelsius((double)value);
                }
            }
        }

        /// <summary>
        /// The getter of LocalTempLimitLower runs up to three times here, and each run reads the
        /// unit setting again. Null, NaN and infinity give "n/a", and other values are rounded with
        /// F0.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public string LocalTempLimitLowerString
        {
            get
            {
                return this.LocalTempLimitLower == null ||
                       Double.IsNaN(this.LocalTempLimitLower.Value) || Double.IsInfinity(this.LocalTempLimitLower.Value)
                    ? "n/a"
                    : this.LocalTempLimitLower.Value.ToString("F0", CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// Formats the converted upper limit the same way, so the displayed number follows the
        /// current unit setting.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public string LocalTempLimitUpperString
        {
            get
            {
                return this.LocalTempLimitUpper == null ||
                       Double.IsNaN(this.LocalTempLimitUpper.Value) || Double.IsInfinity(this.LocalTempLimitUpper.Value)
                    ? "n/a"
                    : this.LocalTempLimitUpper.Value.ToString("F0", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Strength follows the same Celsius unit switch as temperature. Under Celsius the stored
        /// value is used directly. Otherwise the getter uses ConvertMpaToPsi and the setter uses
        /// ConvertPsiToMpa before storing.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public double? LocalStrengthLimit
        {
            get
            {
                if (this.StrengthLimit == null)
                {
                    return (double?)null;
                }
                if (AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    return (double)this.StrengthLimit;
                }
                return Equation.ConvertMpaToPsi((double)this.StrengthLimit);
            }
            set
            {
                if (value == null || AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    this.StrengthLimit = value;
                }
                else
                {
                    this.StrengthLimit = Equation.ConvertPsiToMpa((double)value);
                }
            }
        }

        /// <summary>
        /// Rounds the converted strength to a whole number in invariant culture, or gives "n/a" for
        /// null, NaN or infinity.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public string LocalStrengthLimitString
        {
            get
            {
                return this.LocalStrengthLimit == null ||
                       Double.IsNaN(this.LocalStrengthLimit.Value) || Double.IsInfinity(this.LocalStrengthLimit.Value)
                    ? "n/a"
                    : this.LocalStrengthLimit.Value
                        .ToString("F0", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Maturity uses its own pair of maturity conversions rather than the plain temperature
        /// ones, and null passes through unchanged in both directions.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public double? LocalMaturityLimit
        {
            get
            {
                if (this.MaturityLimit == null)
                {
                    return (double?)null;
                }
                if (AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    return (double)this.MaturityLimit;
                }
                return Equation.ConvertMaturityCelsiusToFahrenheit((double)this.MaturityLimit);
            }
            set
            {
                if (value == null || AppSettingValues.GetUnit() == UnitType.Celsius)
                {
                    this.MaturityLimit = value;
                }
                else
                {
                    this.MaturityLimit = Equation.ConvertMaturityFahrenheitToCelsius((double)value);
                }
            }
        }

        /// <summary>
        /// ImageLink and Image exist for IEntityWithImage. They are neither stored in the realm nor
        /// serialized.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public string ImageLink { get; set; }

        [Ignored]
        [JsonIgnore]
        public LocalImage Image { get; set; }
        #endregion

        #region Util
        /// <summary>
        /// Builds a new unmanaged instance and fills it with VersusTool.CopyPrimitiveFields.
        /// Because the result is unmanaged, its setters write only its own backing fields, even
        /// when the source is a managed object.
        /// </summary>
        public ParameterThreshold Copy()
        {
            var result = new ParameterThreshold();
            VersusTool<ParameterThreshold, ParameterThreshold>.CopyPrimitiveFields(this, result);
            return result;
        }
        #endregion

        /// <summary>
        /// Implements IReflectableType by returning the type info that TypeInfoHelper builds for
        /// this class.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<ParameterThreshold>();
        }

        /// <summary>
        /// Per-class helper that Realm reaches through the Woven attribute to create, populate and
        /// key ParameterThreshold objects.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public RealmObject CreateInstance()
            {
                return new ParameterThreshold();
            }

            /// <summary>
            /// Reads the backing fields and assigns them through the public properties. When the
            /// instance is managed, those setters write to the stored object, not back to the
            /// fields. UUID is not copied here, because Realm gets it from TryGetPrimaryKeyValue.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var threshold = (ParameterThreshold)instance;
                // With skipDefaults set, a null name is not written, so the stored value is left
                // as it is. Without skipDefaults it is always assigned.
                if (!skipDefaults || threshold._Name != null)
                {
                    threshold.Name = threshold._Name;
                }
                // The nullable limits, here and HumidityLimitLower below, are assigned with no
                // skipDefaults check, so a null limit always overwrites the stored value.
                threshold.TempLimitUpper = threshold._TempLimitUpper;
                threshold.TempLimitLower = threshold._TempLimitLower;
                threshold.StrengthLimit = threshold._StrengthLimit;
                threshold.MaturityLimit = threshold._MaturityLimit;
                // Booleans count as defaults when false, so with skipDefaults set only true values
                // are written.
                if (!skipDefaults || threshold._IsDeleted)
                {
                    threshold.IsDeleted = threshold._IsDeleted;
                }
                if (!skipDefaults || threshold._IsDemo)
                {
                    threshold.IsDemo = threshold._IsDemo;
                }
                // For the three timestamps, zero is the default, so with skipDefaults set a
                // timestamp is written only when it is non-zero.
                if (!skipDefaults || threshold._CreatedAt != 0L)
                {
                    threshold.CreatedAt = threshold._CreatedAt;
                }
                if (!skipDefaults || threshold._EditedAt != 0L)
                {
                    threshold.EditedAt = threshold._EditedAt;
                }
                if (!skipDefaults || threshold._DeletedAt != 0L)
                {
                    threshold.DeletedAt = threshold._DeletedAt;
                }
                // CompanyUUID is skipped under skipDefaults only when its field is null.
                if (!skipDefaults || threshold._CompanyUUID != null)
                {
                    threshold.CompanyUUID = threshold._CompanyUUID;
                }
                threshold.HumidityLimitLower = threshold._HumidityLimitLower;
            }

            /// <summary>
            /// Hands Realm the current UUID as the primary key and always reports that a key is
            /// present.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var threshold = (ParameterThreshold)instance;
                value = threshold.UUID;
                return true;
            }
        }
    }
}
