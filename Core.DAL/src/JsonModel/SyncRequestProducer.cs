/*
 * Builds the request form of a producer, nesting one SyncRequestPlant per plant in UUID order and
 * condensing every plant's state into a seven-character PlantsHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.DAL.DBModel;
using Newtonsoft.Json;
using Core.Utility;
using Core.Utility.Extentions;

namespace Core.DAL.JsonModel
{
    public class SyncRequestProducer : SyncRequestEntityBase<Producer>
    {

        [JsonProperty("plants_hash")]
        public string PlantsHash { get; private set; }

        [JsonProperty("plants")]
        public IList<SyncRequestPlant> Plants { get; set; } = new List<SyncRequestPlant>();

        public SyncRequestProducer(Producer entity) : base(entity)
        {

            
            var rp = entity.Plants?.OrderBy(plant => plant.UUID).ToList();



            var md5String = new List<string>();
            if (rp != null && rp.Count() > 0)
            {

                foreach (Plant p in rp)
                {
                    var v=new SyncRequestPlant(p);
                    this.Plants.Add(v);
                    // Each entry pairs the plant's MixesHash with its own EditedAt, such as
                    // "abc1234-<EditedAt>", so editing either a mix or the plant changes
                    // PlantsHash.
                    md5String.Add($"{v.MixesHash}-{p.EditedAt}");

                }
            }
            
            PlantsHash = md5String?.Join(".")?.MD5();
            if (PlantsHash == null || PlantsHash.Length < 7)
            {
                Logger.Debug("PlantsHash:imposiblecase");
                return;
            }
            // Truncated to seven characters, the same length as SyncRequestPlant.MixesHash.
            PlantsHash = PlantsHash.Substring(0, 7);



        }

    }
}
