/*
 * In-memory plant repository; finds a plant by UUID in the shared MockDB<Plant> list, which the
 * base class also uses, returning null on no match or error.
 */
using System;
using Core.DAL;
using Core.DAL.DBModel;
using System.Collections.Generic;
using Core.Utility;

namespace Core.DAL.DBServices.Mock
{
	public class ImpPlantMockRepository : ImpMockBaseRepository<Plant>
	{
		
		List<Plant> MockDb;

		public ImpPlantMockRepository () 
		{
			MockDb = MockDB<Plant>.Instance.db;
		}

		public override Plant FindByUUID (string uuid)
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
