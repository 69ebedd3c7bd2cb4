/*
 * Pairs the data and edit sync status codes that a sensor response sends under "sync_status".
 */
using Newtonsoft.Json;

namespace Core.DAL.JsonModel
{
    public class SyncStatus
    {
        [JsonProperty("data")]
        public int Data { get; set; }
        [JsonProperty("edit")]
        public int Edit { get; set; }
    }
}
