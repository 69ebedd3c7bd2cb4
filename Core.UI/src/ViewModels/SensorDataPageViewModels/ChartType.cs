/*
 * Five chart kinds, including a combined temperature and humidity chart.
 */
namespace Core.UI.ViewModels.SensorDataPageViewModels
{
    public enum ChartType
    {
        Temperature,
        Maturity,
        Strength,
        Humidity,
        TemperatureHumidity,
    }
}
