/*
 * Request entry for a concrete mix, holding only its UUID and edit timestamp.
 */
using Core.DAL.DBModel;
using Newtonsoft.Json;

namespace Core.DAL.JsonModel
{
    public class SyncRequestMix : SyncRequestEntityBase<IConcreteMix>
    {
        public SyncRequestMix(IConcreteMix entity) : base(entity)
        {
        }
    }
}
