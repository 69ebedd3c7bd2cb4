/*
 * Finds a Sensor by UUID the same way.
 */
using System.Linq;
using Core.DAL.DBModel;
using Realms;

namespace Core.DAL.DBServices
{
	public class ImpSensorRepository : ImpRepositoryBase<Sensor>
	{
		public ImpSensorRepository (Realm realm) : base (realm)
		{
			
		}

		public override Sensor FindByUUID (string uuid)
		{
			var result = Get (entity => entity.UUID == uuid);
			// A null query result and an empty one both return null.
			if (result is null) {
				return null;
			}
			return result.FirstOrDefault ();
		}
	}
}
