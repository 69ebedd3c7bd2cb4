/*
 * Request entry for a parameter threshold, holding only its UUID and edit timestamp.
 */
using Core.DAL.DBModel;
using Newtonsoft.Json;

namespace Core.DAL.JsonModel
{
    public class SyncRequestThreshold : SyncRequestEntityBase<ParameterThreshold>
    {
        public SyncRequestThreshold(ParameterThreshold entity) : base(entity)
        {
        }
    }
}
