/*
 * Looks up a stored Section by UUID through the base repository's predicate query and returns the
 * first match or null.
 */
using Core.DAL.DBModel;
using Realms;
using System.Linq;

namespace Core.DAL.DBServices
{
	public class ImpSectionRepository : ImpRepositoryBase<DBModel.Section>
	{
		public ImpSectionRepository (Realm realm) : base (realm)
		{
		}

		public override DBModel.Section FindByUUID(string uuid)
		{
			var result = Get (entity => entity.UUID == uuid);
			if (result is null) {
				return null;
			}
			// With duplicate UUIDs, whichever match comes first wins.
			return result.FirstOrDefault ();
		}
	}
}
