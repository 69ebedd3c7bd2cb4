/*
 * In-memory producer repository that searches the shared MockDB<Producer> list by UUID.
 */
using System;
using Core.DAL;
using Core.DAL.DBModel;
using System.Collections.Generic;
using Realms;
using System.Linq.Expressions;
using Core.Utility;
using Realms.Sync;

namespace Core.DAL.DBServices.Mock
{
	public class ImpProducerMockRepository :ImpMockBaseRepository<Producer>
	{
		List<Producer> MockDb;

		public ImpProducerMockRepository () 
		{
			MockDb = MockDB<Producer>.Instance.db;
		}

		public override Producer FindByUUID (string uuid)
		{
			try{
				// Yields null when no producer matches; exceptions are logged and also turned into
				// null.
				return MockDb.Find (x => x.UUID == uuid);
			}catch(Exception e) {
				Logger.Debug (e);
				return null;
			}
		}
	}
}
