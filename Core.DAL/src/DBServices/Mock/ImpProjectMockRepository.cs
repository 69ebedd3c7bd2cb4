/*
 * In-memory project repository whose FindByUUID returns the project with the given UUID from the
 * shared MockDB<Project> list, or null.
 */
using System;
using Core.DAL;
using Core.DAL.DBModel;
using System.Collections.Generic;
using Core.Utility;

namespace Core.DAL.DBServices.Mock
{
	public class ImpProjectMockRepository : ImpMockBaseRepository<Project>
	{
		List<Project> MockDb;

		public ImpProjectMockRepository () 
		{
			MockDb = MockDB<Project>.Instance.db;
		}

		public override Project FindByUUID (string uuid)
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
