/*
 * Runs a sensor's calculations off the UI thread and packs the results into a plain
 * SensorCalculationTaskResult. The sensor is loaded by UUID, and ExecuteCalculation fills its
 * derived values. The result then takes the formatted strings, limit flags, maturity and strength
 * values, and copies of their data series. A missing sensor yields null.
 */
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Core.UI.SyncTasks
{
    /// <summary>
    /// Snapshot for display. Strings are preformatted, "-" stands for a missing temperature or
    /// humidity, and the list fields stay null when the sensor has no series.
    /// </summary>
    public class SensorCalculationTaskResult
    {
        public string MinimumTemperatureString;
        public string MaximumTemperatureString;
        public bool IsMinimumTemperatureLimitReached;
        public bool IsMaximumTemperatureLimitReached;
        public string MinimumHumidityString;
        public string MaximumHumidityString;
        public bool IsMinimumHumidityLimitReached;
        public string MaturityString;
        public string StrengthString;
        public float? Maturity;
        public float? Strength;
        public bool IsStrengthLimitReached;
        public List<float> DataMaturity;
        public List<float> DataStrength;
        public int? IndexPourtingAt;
    }

    public static class SensorCalculationTaskManager
    {
        public static async Task<SensorCalculationTaskResult> ExecuteCalculation(string sensorUUID)
        {
            return (await TaskManager.StartBackgroundTask(async token =>
            {
                SensorCalculationTaskResult result = new SensorCalculationTaskResult();
                Sensor sensor = new Sensor();
                var dalServiceManager = new DALServiceManager();

                sensor = dalServiceManager.GetSensorByUUID(sensorUUID);
                if (sensor == null)
                {
                    // Returning null makes the outer "as" cast yield null, so callers must handle
                    // a null result.
                    return null;
                }

                // Called before any field is read, so the copied values reflect this calculation.
                sensor.ExecuteCalculation();
                result.IndexPourtingAt = sensor.IndexPourtingAt;
                result.MinimumTemperatureString = sensor?.MinimumTemperature != null ? sensor?.LocalMinimumTemperatureString : "-";
                result.MaximumTemperatureString = sensor?.MaximumTemperature != null ? sensor?.LocalMaximumTemperatureString : "-";
                result.IsMinimumTemperatureLimitReached = sensor != null ? sensor.IsMinimumTemperatureLimitReached : false;
                result.IsMaximumTemperatureLimitReached = sensor != null ? sensor.IsMaximumTemperatureLimitReached : false;
                // Humidity uses one decimal under the invariant culture, so 45.67 becomes "45.7".
                result.MinimumHumidityString = sensor?.MinimumHumidity != null ? ((float)sensor?.MinimumHumidity).ToString("0.0", CultureInfo.InvariantCulture) : "-";
                result.IsMinimumHumidityLimitReached = sensor != null ? sensor.IsMinimumHumidityLimitReached : false;
                result.MaximumHumidityString = sensor?.MaximumHumidity != null ? ((float)sensor?.MaximumHumidity).ToString("0.0", CultureInfo.InvariantCulture) : "-";
                result.MaturityString = sensor != null ? sensor.LocalMaturityString : "";
                result.StrengthString = sensor != null ? sensor.LocalStrengthString : "";
                result.Maturity = sensor.Maturity;
                result.Strength = sensor.Strength;
                result.IsStrengthLimitReached = sensor != null ? sensor.IsStrengthLimitReached : false;

                //maturity data
                if (sensor.LocalMaturityData != null)
                    result.DataMaturity = new List<float>(sensor.LocalMaturityData);

                //strength data
                if (sensor.LocalStrengthData != null)
                    result.DataStrength = new List<float>(sensor.LocalStrengthData);

                // The maturity and strength series are copied into new lists, so the result holds
                // no reference to the sensor's collections.
                sensor = null;
                return result;
            },
            autoCanTimeSpan: 5)) as SensorCalculationTaskResult;
        }
    }
}
