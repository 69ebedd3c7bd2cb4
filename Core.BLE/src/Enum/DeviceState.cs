/*
 * Connection and session states of a sensor link.
 */
namespace Core.BLE.Enum
{
    public enum DeviceState
    {
        /// <summary>
        /// This and Limited are both treated as not connected by the shown checks.
        /// </summary>
        Disconnected,
        Connecting,
        Connected,
        Locked,
        Unlocked,
        Unlocking,
        BufferTimeTick,
        ReadingLogData,
        Limited,
        Updating = Unlocking,
        Updated = Unlocked
    }
}
