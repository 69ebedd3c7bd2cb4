/*
 * In-memory sensor repository that finds a sensor by walking projects, then their sections, then
 * their sensors in MockDB<Project>.
 */
using System;
using System.Linq;
using Core.DAL.DBModel;
using Core.Utility;

namespace Core.DAL.DBServices.Mock
{
	public class ImpSensorMockRepository : ImpMockBaseRepository<Sensor>
	{
		public ImpSensorMockRepository ()
		{
			
		}
		public override Sensor FindByUUID (string uuid)
		{
			try {
				// The first SelectMany gathers all sections of all projects, the second all their
				// sensors; First throws on no match, and the catch returns null.
				return MockDB<Project>.Instance.db.
					SelectMany (c => c.Sections, (c, m) => new {
						c,
						m
					}).
					Where (x => true).
					Select (x => x.m). //equals all sections in all projects
					SelectMany (c => c.Sensors, (c, m) => new {
						c,
						m
					}).
					Where (x => x.m.UUID == uuid).
					Select (x => x.m).First ();
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			}
		}
	}
}
