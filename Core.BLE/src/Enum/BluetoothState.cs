/*
 * States of the Bluetooth radio, from unknown through availability and authorisation to on and
 * off, including the transitions between them.
 */
namespace Core.BLE.Enum
{
	public enum BluetoothState
    {
		/// <summary>
		/// Indicates the overall state of Bluetooth is unknown.
		/// </summary>
		Unknown = 0,
		Unavailable = 1,
		Unauthorized = 2,
		TurningOn = 3,
        /// <summary>
        /// Bluetooth is currently powered on and available to use.
        /// </summary>
        On = 4,
		TurningOff = 5,
		/// <summary>
		/// Indicates Bluetooth on the device is turned off.
		/// </summary>
		Off = 6 
	}
}
