/*
 * Builds the sync response for a parameter threshold; only when its SyncStatus is PUSH are the
 * entity's values copied in and the status recorded. Otherwise the limits stay null and
 * Sync_status stays 0.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Core.DAL.DBModel;
using Core.Utility;

namespace Core.DAL.JsonModel
{
    public class SyncResponseThreshold: SyncResponseEntityBase<ParameterThreshold>
    {
        /// <summary>
        /// Include writes these limits as explicit nulls instead of dropping them, so an unset
        /// limit appears in the JSON as null.
        /// </summary>
        [JsonProperty("temp_limit_upper", NullValueHandling = NullValueHandling.Include)]
        [DefaultValue(null)]
        public double? TempLimitUpper { get; set; }
        [JsonProperty("temp_limit_lower", NullValueHandling = NullValueHandling.Include)]
        [DefaultValue(null)]
        public double? TempLimitLower { get; set; }
        [JsonProperty("strength_limit", NullValueHandling = NullValueHandling.Include)]
        [DefaultValue(null)]
        public double? StrengthLimit { get; set; }
        [JsonProperty("maturity_limit", NullValueHandling = NullValueHandling.Include)]
        [DefaultValue(null)]
        public double? MaturityLimit { get; set; }
        [JsonProperty("humidity_limit_lower", NullValueHandling = NullValueHandling.Include)]
        [DefaultValue(null)]
        public double? HumidityLimitLower { get; set; }
        [JsonProperty("sync_status")]
        public int Sync_status { get; private set; }

        /// <summary>
        /// DefaultValueHandling.Ignore with DefaultValue(true) leaves is_demo out while it is true,
        /// so it only appears in the JSON as false.
        /// </summary>
        [JsonProperty("is_demo", DefaultValueHandling =DefaultValueHandling.Ignore)]
        [DefaultValue(true)]
        public bool IsDemo { get; private set; } = true;

        public SyncResponseThreshold(ParameterThreshold entity):base(entity,entity.SyncStatus)
        {
            
            if (entity.SyncStatus == SyncStatusType.PUSH)
            {
                VersusTool<ParameterThreshold, SyncResponseThreshold>.CopyPrimitiveFields(entity, this);
                Sync_status = (int)entity.SyncStatus;
                 
            }

        }
    }
}
