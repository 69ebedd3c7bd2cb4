/*
 * Builds a section's response entry containing only the sensors that need pushing. A sensor is
 * sent when its edit or data status is PUSH. In a PUSH_ALL section, every sensor's status is first
 * overwritten with Data = 1 and Edit = 1 before that check. A section that is not pushed and has
 * no sensors to send reports ALREADY_SYNC_ALL.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Core.DAL.DBModel;
using Core.Utility;
using Newtonsoft.Json;
using System.Linq;

namespace Core.DAL.JsonModel
{
    public class SyncResponseSection : SyncResponseEntityBase<Section>
    {
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Comment { get; set; }

        [JsonProperty("image_link", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ImageLink { get; set; }

        [JsonProperty("data_updated_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public long? DataUpdatedAt { get; set; }

        [JsonProperty("sync_status")]
        public int Sync_status { get; set; }

        [JsonProperty("sensors")]
        public IList<SyncResponseSensor> Sensors { get; set; } = new List<SyncResponseSensor>();

        public SyncResponseSection(Section entity) : base(entity, entity.SyncStatus)
        {
            var syncStatusType = entity.SyncStatus;

			// A fully synced section returns with only UUID set and Sync_status left at 0.
			// SyncResponseProject filters such sections out before building them.
			if (syncStatusType == SyncStatusType.ALREADY_SYNC_ALL) 
                return;

			if (syncStatusType == SyncStatusType.PUSH || syncStatusType == SyncStatusType.PUSH_ALL)
				VersusTool<Section, SyncResponseSection>.CopyPrimitiveFields(entity, this);
			
			Sync_status = (int)syncStatusType;

			var sensorsList = entity.Sensors?.ToList();
			foreach (var sensor in sensorsList)
			{
				if (syncStatusType == SyncStatusType.PUSH_ALL)
                    sensor.Sync_status = new SyncStatus { Data = 1, Edit = 1 };

				// A sensor is sent when either its edit status or its data status is PUSH. Sensors
				// with neither are skipped.
				if (sensor.SyncEditStatus == SyncStatusType.PUSH || sensor.SyncDataStatus == SyncStatusType.PUSH)
                    Sensors.Add(new SyncResponseSensor(sensor));
			}
		
			// With no sensors to send, a section that is not itself pushed reports
			// ALREADY_SYNC_ALL, so its parent project drops it.
			if (Sensors.Count() == 0)
			{
				if (syncStatusType != SyncStatusType.PUSH && syncStatusType != SyncStatusType.PUSH_ALL)
                    Sync_status = (int)SyncStatusType.ALREADY_SYNC_ALL;
			}
        }
    }
}
