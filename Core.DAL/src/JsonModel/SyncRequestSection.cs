/*
 * Builds a section's request entry listing its sensors and a seven-character hash over each
 * sensor's edit and data-update timestamps. SyncRequestProject folds that hash into its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Extentions;
using Newtonsoft.Json;

namespace Core.DAL.JsonModel
{
    public class SyncRequestSection : SyncRequestEntityBase<Section>
    {
        [JsonProperty("sensors_hash")]
        public string SensorsHash { get; private set; }

        [JsonProperty("sensors")]
        public IList<SyncRequestSensor> Sensors { get; set; } = new List<SyncRequestSensor>();

        public SyncRequestSection(Section entity) : base(entity)
        {
			// Ordering by UUID keeps the hash stable however the sensors are stored.
			var sensors = entity.Sensors?.OrderBy(sensor => sensor.UUID).ToList();
            var tempString = new List<string>();

            if (sensors != null && sensors.Count() > 0)
            {
                foreach (var sensor in sensors)
                {
                    Sensors.Add(new SyncRequestSensor(sensor));
                    // Each sensor adds "editedAt-dataUpdatedAt", for example "100-250", so either
                    // a new data update or an edit changes the hash.
                    tempString.Add($"{sensor.EditedAt}-{sensor.DataUpdatedAt}");
                }
            }
			
            SensorsHash = (tempString == null) ? null : tempString.Join(".").MD5();
            
            // Only a hash of at least seven characters is truncated. Anything else is logged and
            // left unchanged.
            if (SensorsHash == null || SensorsHash.Length < 7)
                Logger.Debug("SensorsHash:imposiblecase");
            else
                SensorsHash = SensorsHash.Substring(0, 7); 


        }

    }
}
