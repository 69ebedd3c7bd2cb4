/*
 * In-memory concrete mix repository that finds a mix by UUID in the shared MockDB<ConcreteMix>
 * list.
 */
using System;
using Core.DAL.DBModel;
using System.Collections.Generic;
using Core.Utility;

namespace Core.DAL.DBServices.Mock
{
	public class ImpConcreteMixMockRepository : ImpMockBaseRepository<ConcreteMix>
	{
		/// <summary>
		/// Same list the base class reads, since MockDB&lt;T&gt;.Instance is created once per T.
		/// </summary>
		List<ConcreteMix> MockDb;

		public ImpConcreteMixMockRepository () 
		{
			MockDb = MockDB<ConcreteMix>.Instance.db;
		}

		public override ConcreteMix FindByUUID (string uuid)
		{
			try{
				return MockDb.Find (x => x.UUID == uuid);
			}catch(Exception e) {
				Logger.Debug (e);
				return null;
			}
		}
	}
}
