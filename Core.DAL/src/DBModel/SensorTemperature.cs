/*
 * Holds one float temperature value as a plain class, not a Realm object.
 */
namespace Core.DAL.DBModel {
	public class SensorTemperature {
		public float Temperature { get; set; }
	}
}
