/*
 * Realm repository for producers; finds a producer by UUID, returning null when Get has no realm
 * or finds no match.
 */
using System.Linq;
using Core.DAL.DBModel;
using Realms;

namespace Core.DAL.DBServices
{
	public class ImpProducerRepository : ImpRepositoryBase<Producer>
	{
		public ImpProducerRepository (Realm realm) : base (realm)
		{
		}

		public override Producer FindByUUID (string uuid)
		{
			var result = Get (entity => entity.UUID == uuid);
			if (result is null) {
				return null;
			}
			return result.FirstOrDefault ();
		}
	}
}
