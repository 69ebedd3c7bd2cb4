/*
 * Realm repository for parameter thresholds; its only addition is finding a threshold by UUID.
 */
using Core.DAL.DBModel;
using System.Linq;
using Realms;
using Core.Utility;
using Core.Authentication.Model;
using System.Linq.Expressions;
using Core.DAL.DBServices.Mock;

namespace Core.DAL.DBServices
{
	public class ImpParameterThresholdRepository : ImpRepositoryBase<DBModel.ParameterThreshold>
	{
		public ImpParameterThresholdRepository (Realm realm) : base (realm)
		{
		}

		public override DBModel.ParameterThreshold FindByUUID (string uuid)
		{
			// A null from Get means no realm or no match; either way the lookup yields null, else
			// the first matching threshold.
			var result = Get (entity => entity.UUID == uuid);
			if (result is null) {
				return null;
			}
			return result.FirstOrDefault ();
		}
	}
}
