/*
 * Two unit systems, Metric (0, the default value) and Imperial (1), with the temperature-scale
 * names and the other names below being aliases of them.
 */
namespace Core.Utility
{
    public enum UnitType
    {
        Metric,
        Imperial,
        C = Metric,
        Celcius = Metric,
        Celsius = Metric,
        CELSIUS = Metric,
        MetricUnit = Metric,
        F = Imperial,
        Fahrenheit = Imperial,
        FAHRENHEIT = Imperial,
        UsUnit = Imperial,
    }
}
