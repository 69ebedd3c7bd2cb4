/*
 * Request entry for a sensor, which adds the data-update timestamp to the UUID and edit time.
 */
using Core.DAL.DBModel;
using Newtonsoft.Json;

namespace Core.DAL.JsonModel
{
    public class SyncRequestSensor : SyncRequestEntityBase<Sensor>
    {
        [JsonProperty("data_updated_at_timestamp")]
        public long dataUpdatedAt { get; set; }

        public SyncRequestSensor(Sensor entity): base(entity)
        {
            dataUpdatedAt = entity.DataUpdatedAt;
        }

    }
}
