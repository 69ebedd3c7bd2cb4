/*
 * Shared base for the request entries: it copies an entity's UUID and edit timestamp, which are
 * sent as uuid and edited_at_timestamp.
 */
using Core.DAL.DBModel;
using Newtonsoft.Json;

namespace Core.DAL.JsonModel
{
    public class SyncRequestEntityBase<T> where T : IEntity
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("edited_at_timestamp")]
        public long editedAt { get; set; }

        public SyncRequestEntityBase(T entity)
        {
            UUID = entity.UUID;
            editedAt = entity.EditedAt;
        }
    }
}
