/*
 * In-memory parameter threshold repository that looks thresholds up by UUID in the shared
 * MockDB<ParameterThreshold> list.
 */
using System;
using Core.DAL.DBModel;
using System.Collections.Generic;
using Core.Utility;

namespace Core.DAL.DBServices.Mock
{
	public class ImpParameterThresholdMockRepository: ImpMockBaseRepository<ParameterThreshold>
	{
		List<ParameterThreshold> MockDb;

		public ImpParameterThresholdMockRepository ()
		{
			MockDb = MockDB<ParameterThreshold>.Instance.db;
		}

		public override ParameterThreshold FindByUUID (string uuid)
		{
			try{
				// List.Find already yields null when nothing matches; any exception is logged and
				// also turns into null.
				return MockDb.Find (x => x.UUID == uuid);
			}catch(Exception e) {
				Logger.Debug (e);
				return null;
			}
		}
	}
}
