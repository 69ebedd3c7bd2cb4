/*
 * Builds the sync response for a sensor, choosing what to send from the entity's two status flags.
 * The edit status goes to the base constructor; when it is PUSH the entity's fields are copied in
 * and the linked threshold and mix are reduced to their UUIDs. Separately, the data status decides
 * whether the temperature and humidity series are sent. Most properties use
 * NullValueHandling.Ignore, so anything left null is dropped from the JSON rather than written as
 * null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;
using Core.DAL.DBModel;
using Core.Utility;

namespace Core.DAL.JsonModel
{
    public class SyncResponseSensor:SyncResponseEntityBase<Sensor>
    {
        [JsonProperty("mac_address", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string MacAddress { get; set; }
        [JsonProperty("created_by", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string CreatedBy { get; set; }
        [JsonProperty("data_updated_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public long? DataUpdatedAt { get; set; }
        [JsonProperty("start_time_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public long? StartTimeAt { get; set; }
        [JsonProperty("pouring_time_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public long? PouringTimeAt { get; set; }
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Comment { get; set; }
        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Password { get; set; }
        /// <summary>
        /// Has no Ignore handling, so it is always written, as 30 when nothing sets another value.
        /// </summary>
        [JsonProperty("log_interval")]
        public int LogInterval { get; set; } = 30;
        [JsonProperty("image_link", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ImageLink { get; set; }
        [JsonProperty("threshold_uuid", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ThresholdUUID { get; set; }
        [JsonProperty("mix_uuid",NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string MixUUID { get; set; }
        [JsonProperty("firmware_version", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string FirmwareVersion { get; set; }
        [JsonProperty("model_number", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ModelNumber { get; set; }
        [JsonProperty("hardware_version", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string HardwareVersion { get; set; }
        [JsonProperty("timeZone", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string TimeZone { get; set; }



        /// <summary>
        /// Always written; the constructor fills it from the entity whatever either status is.
        /// </summary>
        [JsonProperty("sync_status")]
        public SyncStatus Sync_status { get; set; }
        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public IList<float> TemperaturesData { get; set; }
        [JsonProperty("data_humidity", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public IList<float> HumiditiesData { get; set; }

        /// <summary>
        /// entity must not be null: it is dereferenced in the base call before the body runs.
        /// </summary>
        public SyncResponseSensor(Sensor entity)
            : base(entity,entity.SyncEditStatus)
        {

            Sync_status = entity.Sync_status;
        
            
            if(entity.SyncEditStatus== SyncStatusType.PUSH)
            {
                

                VersusTool<Sensor, SyncResponseSensor>.CopyPrimitiveFields(entity, this);
                // Null-conditional access gives null when no threshold or mix is linked, and the
                // property is then left out of the JSON.
                ThresholdUUID = entity.Threshold?.UUID;
                MixUUID = entity.Mix?.UUID;
                 
            }

            // This check runs after the copy step, so when data is not PUSH it clears whatever the
            // copy placed in the series and DataUpdatedAt, letting an edit go out without
            // readings.
            if (entity.SyncDataStatus == SyncStatusType.PUSH)
            {
                TemperaturesData = entity.TemperaturesData;
                HumiditiesData = entity.HumiditiesData;
            }
            else
            {
                TemperaturesData = null;
                HumiditiesData = null;
                // Only DataUpdatedAt is cleared among the timestamps; StartTimeAt and
                // PouringTimeAt keep what the copy step set.
                DataUpdatedAt = null;
            }
                 

        }
    }

}
