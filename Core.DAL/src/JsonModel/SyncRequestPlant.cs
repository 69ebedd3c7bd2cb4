/*
 * Builds the request form of a plant: its mixes, taken in UUID order, become SyncRequestMix
 * entries, and their EditedAt values are joined and hashed into a seven-character MixesHash that
 * the parent producer folds into its own hash.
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
    public class SyncRequestPlant : SyncRequestEntityBase<Plant>
    {

        [JsonProperty("mixes_hash")]
        public string MixesHash {get;private set;}
        [JsonProperty("mixes")]
        public IList<SyncRequestMix> Plants { get; set; } = new List<SyncRequestMix>();

        public SyncRequestPlant(Plant entity) : base(entity)
        {

            
            // Sorting by UUID makes the hash independent of the order in which Mixes was loaded; a
            // null Mixes leaves rm null and Plants empty.
            var rm = entity.Mixes?.OrderBy(mix => mix.UUID).ToList();

  
            
                var md5String = new List<string>();
                if (rm != null && rm.Count() > 0)
                {
                
                    foreach (ConcreteMix c in rm)
                    {
                        this.Plants.Add(new SyncRequestMix(c));
                        md5String.Add($"{c.EditedAt}");

                    }
                }

                MixesHash = md5String?.Join(".")?.MD5();
                if(MixesHash==null || MixesHash.Length<7)
                {
                    Logger.Debug("MixesHash:imposiblecase");
                    return;
                }
                // Keeps the first seven characters; a null or shorter result is left as it was by
                // the earlier return.
                MixesHash = MixesHash.Substring(0, 7);
            


        }


    }
}
