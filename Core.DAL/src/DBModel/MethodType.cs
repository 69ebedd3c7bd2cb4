/*
 * Lists two method kinds, TTF and EA, with several alias names that map to each value.
 */
using System.Xml.Serialization;

namespace Core.DAL.DBModel
{
    public enum MethodType
    {
        TTF, EA,
        TimeTemperatureFactor = TTF,
        TemperatureTimeFactor = TTF,
        Maturity = TTF,
        EquivalentAge = EA,
        EquivilentAge = EA,
        Arrhenius = EA,
    }
}
