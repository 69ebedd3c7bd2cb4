/*
 * Builds a CSV export for one sensor. It fills a NewCSVModel with a localized title, a set of
 * label/value description rows, and a data header chosen by pouring index, mix method and unit
 * system. It then adds one comma-joined record per temperature sample and two footer lines.
 * Finally it hands the sensor name and the model to CSVGenerator.GetCSVFileAsyncAndFilePath and
 * returns that task. The unit system and app type are read from global settings at each decision
 * point, so together they decide which labels, summary rows and columns appear.
 */
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.Utility;
using Core.Utility.CSV;
using Core.Utility.Services;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Core.UI.Utility
{
    [ExcludeFromCodeCoverage]
    public class GTCSVGenerator
    {
        public GTCSVGenerator()
        {
        }

        /// <summary>
        /// Description rows use localized labels as dictionary keys, and Dictionary.Add throws on a
        /// repeated key, so every label added here must be distinct in the active language.
        /// </summary>
        public static Task<string> GenerateCSVAndGetFilePath(Sensor selectSensor)
        {
            var model = new NewCSVModel();
            if (GlobleValues.App.Equals(AppType.EvraVel))
            {
                model.Title = StringService.GetLocalizedString("csv_evraveltitle");
            }
            else
            {
                model.Title = StringService.GetLocalizedString("csv_title");
            }

            var section = selectSensor?.Section;

            var project = section?.Project;

            // Project, section and sensor names fall back to "-" when a value, or the object that
            // holds it, is null.
            var descriptions = new Dictionary<string, string> {
                {StringService.GetLocalizedString("csv_project_name"),project?.Name == null? "-":project.Name},
                    {StringService.GetLocalizedString("csv_section_name"),section?.Name == null? "-":section.Name},
                    {StringService.GetLocalizedString("csv_sensor_name"),selectSensor?.Name == null? "-":selectSensor.Name}
            };
            // Writes the enum name of the current unit setting (for example Metric) as the unit
            // row.
            descriptions.Add(StringService.GetLocalizedString("all_units"), AppSettingValues.GetUnit().ToString());

            // The mix rows below are written only when the sensor's mix converts to a non-null
            // local concrete mix. Its MethodType later picks the maturity label and the data
            // header.
            var mix = selectSensor.Mix?.ToLocalConcreteMix();
            if (mix != null)
            {
                var plant = selectSensor.Mix?.Plant;

                // The producer row receives Plant.Producer.Name and the plant row receives
                // Plant.Name; each becomes "-" when null or empty.
                var producernaem = plant?.Name;
                var plantname = plant?.Producer?.Name;
                var mixname = mix?.Name;

                descriptions.Add(StringService.GetLocalizedString("csv_sc_readymixproducer"), string.IsNullOrEmpty(plantname) ? "-" : plantname);
                descriptions.Add(StringService.GetLocalizedString("csv_sc_plant"), string.IsNullOrEmpty(producernaem) ? "-" : producernaem);
                descriptions.Add(StringService.GetLocalizedString("csv_scmix_name"), string.IsNullOrEmpty(mixname) ? "-" : mixname);

            }
            var localStartTime = selectSensor.LocalStartTime;
            // The date part uses the invariant yyyy-MM-dd format, while the time uses the current
            // culture's short-time pattern. The comma between them puts date and time in adjacent
            // CSV cells.
            descriptions.Add(StringService.GetLocalizedString("csv_record_time"), $"{localStartTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)},{localStartTime.ToString("t")}");
            var localPouringTime = selectSensor.LocalPouringTime;
            // DateTime.MinValue marks an unset pouring time and is written as "-" instead of a
            // formatted date.
            if (localPouringTime.Equals(System.DateTime.MinValue))
            {
                descriptions.Add(StringService.GetLocalizedString("csv_pouring_time"), $"-");
            }
            else
            {
                descriptions.Add(StringService.GetLocalizedString("csv_pouring_time"), $"{localPouringTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)},{localPouringTime.ToString("t")}");
            }

            // Strength and maturity summary rows are left out for EvraVel. Otherwise the unit
            // system picks the strength label. A missing mix or the TTF method picks a
            // unit-specific maturity label, and any other method uses the generic one.
            if (!GlobleValues.App.Equals(AppType.EvraVel))
            {
                if (AppSettingValues.GetUnit() == UnitType.Metric)
                {
                    descriptions.Add(StringService.GetLocalizedString("all_strength_mpa_capital"), selectSensor.LocalStrengthString);
                }
                else
                {
                    descriptions.Add(StringService.GetLocalizedString("all_strength_psi_capital"), selectSensor.LocalStrengthString);
                }

                if (mix == null || mix.MethodType == MethodType.TTF)
                {
                    if (AppSettingValues.GetUnit() == UnitType.Metric)
                    {
                        descriptions.Add(StringService.GetLocalizedString("csv_maturity_title_metric"), selectSensor.LocalMaturityString);
                    }
                    else
                    {
                        descriptions.Add(StringService.GetLocalizedString("csv_maturity_title_imperial"), selectSensor.LocalMaturityString);
                    }
                }
                else
                {
                    descriptions.Add(StringService.GetLocalizedString("all_maturity_d_capital"), selectSensor.LocalMaturityString);
                }
            }
            // BaseUtcOffset is the zone's standard offset without daylight saving, so it matches
            // StandardName rather than the offset in effect at recording time.
            descriptions.Add(StringService.GetLocalizedString("csv_time_locale"),
                              $"{System.TimeZoneInfo.Local.StandardName} {System.TimeZoneInfo.Local.BaseUtcOffset}");
            model.Descriptions = descriptions;

            // Builds one timestamp per sample, spaced LogInterval minutes from the start: with
            // LogInterval 15, sample i = 4 is start + 60 minutes. The count comes from
            // TemperaturesData while values come from LocalTemperaturesData, so the local series
            // is indexed up to dataCount - 1.
            var dataCount = selectSensor.TemperaturesData.Count();
            var dates = new List<System.DateTime>();
            for (int i = 0; i < dataCount; i++)
            {
                dates.Add(localStartTime.AddMinutes(selectSensor.LogInterval * i));
            }
            var str = "";
            var strength = 0f;
            var maturity = 0f;

            var temperaturesData = selectSensor.LocalTemperaturesData;
            var localMaturityData = selectSensor.LocalMaturityData;
            var localStrengthData = selectSensor.LocalStrengthData;
            var pourtingAt = selectSensor.IndexPourtingAt;

            var record = "";
            model.DataRecords = new List<string>();
            // A pouring index adds a status column. The header depends on whether a mix exists and
            // on its method, not on whether maturity data is present.
            if (pourtingAt != null)
            {

                if (mix != null)
                {
                    if (mix.MethodType == MethodType.TTF)
                    {
                        model.DataHeader = AppSettingValues.GetUnit() == UnitType.Metric ? StringService.GetLocalizedString("csv_header_ttf_method_metric") : StringService.GetLocalizedString("csv_header_ttf_method_imperial");
                    }
                    else
                    {
                        model.DataHeader = AppSettingValues.GetUnit() == UnitType.Metric ? StringService.GetLocalizedString("csv_header_ea_method_metric") : StringService.GetLocalizedString("csv_header_ea_method_imperial");
                    }
                }
                else
                {
                    model.DataHeader = AppSettingValues.GetUnit() == UnitType.Metric ? StringService.GetLocalizedString("csv_header_temp_status_metirc") : StringService.GetLocalizedString("csv_header_temp_status_imperial");
                }

                for (int i = 0; i < dataCount; i++)
                {
                    // Rows up to and including the pouring index are tagged as before pouring:
                    // with pourtingAt 3, records 1 to 4 are before and record 5 onward after.
                    var beforePouting = i <= pourtingAt ? StringService.GetLocalizedString("csv_status_beforepouring") : StringService.GetLocalizedString("csv_status_afterpouring");
                    // Maturity and strength columns are written only when the maturity series
                    // covers every sample. Strength is read with the same index i.
                    if (localMaturityData != null && localMaturityData.Count() >= dataCount)
                    {
                        // Values above 100 are rounded to whole numbers and the rest to one
                        // decimal, so 123.46 becomes 123 and 45.67 becomes 45.7. Math.Round's
                        // default rounds midpoints to the even neighbour.
                        maturity = localMaturityData[i] > 100f ? (float)System.Math.Round(localMaturityData[i]) : (float)System.Math.Round(localMaturityData[i], 1);

                        strength = localStrengthData[i] > 100f ? (float)System.Math.Round(localStrengthData[i]) : (float)System.Math.Round(localStrengthData[i], 1);

                        // The record number is 1-based. The timestamp uses DateTime's
                        // current-culture ToString, while numbers use the invariant culture, with
                        // temperature fixed to two decimals (21.5 becomes 21.50).
                        record = i + 1 + "," + dates[i] + "," + ((float)temperaturesData[i]).ToString("0.00", CultureInfo.InvariantCulture) + "," + ((float)maturity).ToString(CultureInfo.InvariantCulture) + "," + ((float)strength).ToString(CultureInfo.InvariantCulture) + "," + beforePouting;
                    }
                    else
                    {
                        record = i + 1 + "," + dates[i] + "," + ((float)temperaturesData[i]).ToString("0.00", CultureInfo.InvariantCulture) + "," + beforePouting;
                    }
                    model.DataRecords.Add(record);
                }
            }
            else
            {
                // Without a pouring index, each row holds only the record number, the timestamp
                // and the temperature.
                model.DataHeader = AppSettingValues.GetUnit() == UnitType.Metric ? StringService.GetLocalizedString("csv_header_temp_only_metirc") : StringService.GetLocalizedString("csv_header_temp_only_imperial");
                for (int i = 0; i < dataCount; i++)
                {
                    record = i + 1 + "," + dates[i] + "," + ((float)temperaturesData[i]).ToString("0.00", CultureInfo.InvariantCulture);
                    model.DataRecords.Add(record);
                }
            }

            model.Footers = new List<string>();
            var version = ServiceLocator.GetService<IAppInfo>().AppVersion;

            var smartMixStr = "";

            smartMixStr = "LanviNo";

            // Commas in the device model are replaced with hyphens so the model stays in one cell.
            // The comma before the OS version then starts a new cell.
            var model1 = DeviceManager.GetModel();
            string footer1 = $"{string.Format(StringService.GetLocalizedString("csv_template_generated_by"), smartMixStr)} {version.ToString()} {string.Format(StringService.GetLocalizedString("csv_template_on_deviceInfo"), model1.Replace(",", "-"))},{DeviceManager.GetOSVersion()}-{DeviceManager.GetDeviceType()}";
            // Firmware and hardware versions get a dot after their first character, so 123 becomes
            // 1.23. A null version stays null, and string.Format renders it as empty.
            var footer2 = $"{string.Format(StringService.GetLocalizedString("csv_sensor_model"), selectSensor.ModelNumber)},{string.Format(StringService.GetLocalizedString("csv_sensor_fw"), selectSensor.FirmwareVersion?.Insert(1, "."))},{string.Format(StringService.GetLocalizedString("csv_sensor_hw"), selectSensor.HardwareVersion?.Insert(1, "."))}";

            model.Footers.Add(footer1);
            model.Footers.Add(footer2);
            // Returns the task without awaiting it, passing the sensor's Name as the first
            // argument.
            return CSVGenerator.GetCSVFileAsyncAndFilePath(selectSensor.Name, model);
        }
    }
}
