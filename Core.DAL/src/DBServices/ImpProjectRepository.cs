/*
 * Realm repository for projects whose one addition is FindByUUID, returning the first project with
 * the given UUID or null when none matches.
 */
using Core.DAL.DBModel;
using Realms;
using System.Linq;

namespace Core.DAL.DBServices
{
	public class ImpProjectRepository : ImpRepositoryBase<DBModel.Project>
	{
		public ImpProjectRepository (Realm realm) : base (realm)
		{
		}

		public override DBModel.Project FindByUUID(string uuid)
		{
			var result = Get (entity => entity.UUID == uuid);
			if (result is null) {
				return null;
			}
			return result.FirstOrDefault ();
		}
	}
}
