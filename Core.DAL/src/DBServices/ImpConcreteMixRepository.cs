/*
 * Realm repository for concrete mixes that adds only lookup by UUID on top of the shared base
 * repository.
 */
using Core.DAL.DBModel;
using System.Linq;
using Realms;
using Core.Utility;
using Core.Authentication.Model;
using System.Linq.Expressions;
using Core.DAL.DBServices.Mock;
using Realms.Sync;

namespace Core.DAL.DBServices
{
	public class ImpConcreteMixRepository : ImpRepositoryBase<ConcreteMix>
	{
		public ImpConcreteMixRepository (Realm realm) : base (realm)
		{
		}

		public override ConcreteMix FindByUUID(string uuid)
		{
			// Get returns null rather than an empty list when nothing matches, hence the null
			// check; otherwise the first match is returned.
			var result = Get (entity => entity.UUID == uuid);
			if (result is null) {
				return null;
			}
			return result.FirstOrDefault ();
		}
	}
}
