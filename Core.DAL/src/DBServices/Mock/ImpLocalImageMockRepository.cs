/*
 * In-memory local image repository; FindByUUID returns the first image with a matching UUID from
 * the shared MockDB<LocalImage> list, or null when none matches.
 */
using System;
using System.Collections.Generic;
using Core.DAL.DBModel;
using Core.Utility;
using Realms;
using Realms.Sync;

namespace Core.DAL.DBServices.Mock
{
	public class ImpLocalImageMockRepository : ImpMockBaseRepository<LocalImage>
	{
		List<LocalImage> MockDb;

		public ImpLocalImageMockRepository ()
		{
			MockDb = MockDB<LocalImage>.Instance.db;
		}


		public override LocalImage FindByUUID (string uuid)
		{
			try {
				return MockDb.Find (x => x.UUID == uuid);
			} catch (Exception) {
				return null;
			}
		}
	}
}
