/*
 * Realm repository for plants with lookup by UUID.
 */
using Core.DAL.DBServices.Mock;
using Core.DAL.DBModel;
using Core.Utility;
using Realms;
using System.Linq;

namespace Core.DAL.DBServices
{
	public class ImpPlantRepository : ImpRepositoryBase<Plant>
	{
		public ImpPlantRepository (Realm realm):base(realm)
		{
		}

		public override Plant FindByUUID (string uuid)
		{
			var result = Get (entity => entity.UUID == uuid);
			if (result is null) {
				return null;
			}
			// First cannot meet an empty list here, because Get returns null instead of an empty
			// list and that case returns above.
			return result.First ();
		}
	}
}
