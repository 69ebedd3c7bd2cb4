/*
 * Two sensor data kinds: offline or online readings.
 */
namespace Core.UI.ViewModels
{
    public enum SensorDataType
    {
        OffLine,
        Online,
        OnLine = Online,
    }
}
