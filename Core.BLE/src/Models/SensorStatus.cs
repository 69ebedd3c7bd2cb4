/*
 * Byte-sized sensor status codes; Unknown is 255, and NotActivated and Logging alias Idle and
 * Active.
 */
namespace Core.BLE.Models
{
    public enum SensorStatus : byte
	{
		Idle = 0,
		Active = 1,
		Inactive = 2,
		Busy = 3,
        Ack = 4,
        Nack = 5,
        Unknown = 255,
        NotActivated = Idle,
        Logging = Active,
	}
}
