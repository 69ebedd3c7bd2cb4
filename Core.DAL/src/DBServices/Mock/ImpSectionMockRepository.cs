/*
 * In-memory section repository whose lookup searches sections nested in projects rather than its
 * own list.
 */
using System;
using Core.DAL.DBModel;
using System.Collections.Generic;
using System.Linq;
using Core.Utility;

namespace Core.DAL.DBServices.Mock
{
	public class ImpSectionMockRepository : ImpMockBaseRepository<Section>
	{
		List<Section> MockDb;

		public ImpSectionMockRepository () 
		{
			MockDb = MockDB<Section>.Instance.db;
		}

		public override Section FindByUUID (string uuid)
		{
			try{
				// Flattens every project's Sections and takes the first with the UUID; First
				// throws when none matches, which the catch turns into null.
				return MockDB<Project>.Instance.db.SelectMany(c => c.Sections,(c,m)=> new {c,m}).
					Where(x=>x.m.UUID == uuid).
					Select(x=>x.m).First();
			}catch(Exception e) {
				Logger.Debug (e);
				return null;
			}
		}
	}
}
