/*
 * Wraps a list of producers into the JSON request body sent under "producers".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Core.DAL.DBModel;
namespace Core.DAL.JsonModel
{
    public class SyncProducerRequest
    {

        [JsonProperty("producers")]
        public IList<SyncRequestProducer> Producers { get; set; } = new List<SyncRequestProducer>();

        public SyncProducerRequest(IList<Producer> requestProducers)
        {
            // A null or empty list leaves Producers as the empty list from its initializer, so it
            // serializes as an empty array.
            if (requestProducers != null && requestProducers.Count > 0)
            {

                foreach (Producer p in requestProducers)
                {
                    var syncdp = new SyncRequestProducer(p);
                    Producers.Add(syncdp);
                }


            }
        }

    }
}
