/*
 * Receives the producers returned under "producers_diff", deserialized as Producer entities.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Core.DAL.DBModel;
namespace Core.DAL.JsonModel
{
    public class SyncProducerRequestResult
    {
        [JsonProperty("producers_diff")]
        public IList<Producer> ProducersDiff { get; set;}
    }
}
