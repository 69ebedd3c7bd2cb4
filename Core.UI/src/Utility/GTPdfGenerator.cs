/*
 * Builds a PDF report for one sensor and returns whatever PdfGenerator.GeneratePDFAsync returns
 * for the sensor's name. It first runs the sensor calculation and gives up with null if that
 * yields nothing. The calculated maturity and strength series are fed into chart view models, and
 * each chart is rendered to an image stream at a platform-specific size. Label-to-value
 * dictionaries for the description and test results are then built from localized strings. These,
 * the chart streams and a profile image go into a PdfModel. A small helper supplies an embedded
 * default picture when the sensor has no image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.UI.SyncTasks;
using Core.UI.ViewModels.SensorDataPageViewModels;
using Core.Utility;
using Core.Utility.Chart;
using Core.Utility.PDF;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.Utility
{
    public static class GTPdfGenerator
    {
        public static async Task<string> GeneratePDFAndGetFilePath(Sensor selectSensor)
        {
            double paraWidthMain, paraHeightMain, paraWidthTemperature, paraHeightTemperature;
            double paraWidthMaturity, paraHeightMaturity, paraWidthStrength, paraHeightStrength;
            Stream temperatureImageStream, maturityImageStream, strengthImageStream;

            // The calculation result holds the maturity and strength series and the pouring index
            // that the maturity and strength view models need before their OnDataSet calls.
            var data = await SensorCalculationTaskManager.ExecuteCalculation(selectSensor.UUID);
            if (data == null)
                return null;
            var temperatureVM = new SensorGraphViewModel(selectSensor, ChartType.Temperature);
            SensorGraphViewModel secondaryVM = null, maturityVM = null, strengthVM = null;
            maturityVM = new SensorGraphViewModel(selectSensor, ChartType.Maturity);
            strengthVM = new SensorGraphViewModel(selectSensor, ChartType.Strength);
            // The temperature model gets no extra data from the calculation; its OnDataSet is
            // called straight away.
            temperatureVM.OnDataSet();
            if (maturityVM != null)
            {
                maturityVM.Maturity = data.Maturity;
                string yAxisTitle = maturityVM.YAxisTitleMaturity;
                // On iOS the axis title is split so the localized "thousand" word starts a new
                // line. If that word is found at index 9, a newline plus six spaces is inserted at
                // index 9. A match at index 0 or no match (-1) leaves the title unchanged.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    int location = yAxisTitle.IndexOf(StringService.GetLocalizedString("sensorgraphview_thousand"), 0, StringComparison.CurrentCulture);
                    if (location > 0)
                        yAxisTitle = yAxisTitle.Insert(location, Environment.NewLine + "      ");
                }
                maturityVM.YAxisTitleMain = yAxisTitle;

                maturityVM.MainFloatPoints = data.DataMaturity;
                maturityVM.IndexPourtingAt = data.IndexPourtingAt;
                // OnDataSet is called only after the series, title and pouring index are assigned,
                // so it sees the complete data.
                maturityVM.OnDataSet();
            }
            if (strengthVM != null)
            {
                strengthVM.Strength = data.Strength;
                string yAxisTitle = strengthVM.YAxisTitleStrength;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    int location = yAxisTitle.IndexOf(StringService.GetLocalizedString("sensorgraphview_thousand"), 0, StringComparison.CurrentCulture);
                    if (location > 0)
                        yAxisTitle = yAxisTitle.Insert(location, Environment.NewLine + "      ");
                }
                strengthVM.YAxisTitleMain = yAxisTitle;
                strengthVM.MainFloatPoints = data.DataStrength;
                strengthVM.IndexPourtingAt = data.IndexPourtingAt;
                strengthVM.OnDataSet();
            }
            var section = selectSensor?.Section;
            var project = section?.Project;
            paraWidthMain = 0;
            paraHeightMain = 0;
            // Only Android and iOS get sizes. Any other platform keeps 0 by 0, and that size is
            // what GenerateChart receives.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    paraWidthMain = 1010;
                    paraHeightMain = 2500;
                    break;
                case Device.iOS:
                    paraWidthMain = 300;
                    paraHeightMain = 742;
                    break;
            }

            // A null chart leaves the temperature stream null, and that null is passed on to the
            // PDF model.
            var temperatureChartView = ChartGenerator.GenerateChart(paraWidthMain, paraHeightMain, temperatureVM);
            if (temperatureChartView != null)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the chart service adjusts the strip lines before the chart is turned
                    // into a stream, so the image includes that change.
                    ServiceLocator.GetService<IChartService>().UpdateStripLines(temperatureChartView);
                }
                temperatureImageStream = temperatureChartView.GetStream();
            }
            else
            {
                temperatureImageStream = null;
            }


            maturityImageStream = null;
            strengthImageStream = null;
            // Only these two app types get separate maturity and strength charts. All other app
            // types take the else branch and render a humidity chart into the strength slot
            // instead.
            if (GlobleValues.App == AppType.SmartRock || GlobleValues.App == AppType.LanviNo)
            {
                paraWidthMaturity = 0;
                paraHeightMaturity = 0;
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        paraWidthMaturity = 974;
                        paraHeightMaturity = 1500;
                        break;
                    case Device.iOS:
                        paraWidthMaturity = 300;
                        paraHeightMaturity = 459;
                        break;
                }
                // The maturity chart is drawn only when its view model has a selected mix and a
                // pouring index. Otherwise maturityImageStream stays null from the reset above.
                if (maturityVM.SelectedMix != null && maturityVM.IndexPourtingAt != null)
                {
                    var maturityChartView = ChartGenerator.GenerateChart(paraWidthMaturity, paraHeightMaturity, maturityVM);
                    if (maturityChartView != null)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            ServiceLocator.GetService<IChartService>().UpdateStripLines(maturityChartView);
                        }
                        maturityImageStream = maturityChartView.GetStream();
                    }
                }

                paraWidthStrength = 0;
                paraHeightStrength = 0;
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        paraWidthStrength = 974;
                        paraHeightStrength = 1500;
                        break;
                    case Device.iOS:
                        paraWidthStrength = 300;
                        paraHeightStrength = 459;
                        break;
                }
                if (maturityVM.SelectedMix != null && maturityVM.IndexPourtingAt != null)
                {
                    var strengthChartView = ChartGenerator.GenerateChart(paraWidthStrength, paraHeightStrength, strengthVM);
                    if (strengthChartView != null)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            ServiceLocator.GetService<IChartService>().UpdateStripLines(strengthChartView);
                        }
                        strengthImageStream = strengthChartView.GetStream();
                    }
                }
            }
            else
            {
                paraWidthStrength = 0;
                paraHeightStrength = 0;
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        paraWidthStrength = 1010;
                        paraHeightStrength = 1262;
                        break;
                    case Device.iOS:
                        paraWidthStrength = 400;
                        paraHeightStrength = 500;
                        break;
                }

                // This view model is built and filled here, because the humidity chart is needed
                // only for app types outside SmartRock and LanviNo.
                secondaryVM = new SensorGraphViewModel(selectSensor, ChartType.Humidity);
                secondaryVM.OnDataSet();
                var strengthChartView = ChartGenerator.GenerateChart(paraWidthStrength, paraHeightStrength, secondaryVM);
                if (strengthChartView != null)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ServiceLocator.GetService<IChartService>().UpdateStripLines(strengthChartView);
                    }
                    strengthImageStream = strengthChartView.GetStream();
                }
            }

            var conrecetMix = selectSensor.Mix;
            // The mix is converted to its localized form so the report shows values in the user's
            // units. A sensor with no mix gives null, which the branches below check.
            var mix = conrecetMix?.ToLocalConcreteMix();

            var tail_c = "";
            var maturityUnitString = "";
            var tail_pa = "";
            // The temperature and strength unit suffixes follow the same setting. Celcius pairs
            // with MPa, and the other setting pairs with Fahrenheit and psi.
            if (AppSettingValues.GetUnit() == UnitType.Celcius)
            {
                tail_c = " " + StringService.GetLocalizedString("all_c_uppercase");
                tail_pa = " " + StringService.GetLocalizedString("all_mpa_uppercase");
            }
            else
            {
                tail_c = " " + StringService.GetLocalizedString("all_f_uppercase");
                tail_pa = " " + StringService.GetLocalizedString("all_psi_uppercase");
            }

            // Each missing value is shown as "-". Dictionary initializers and Add throw
            // ArgumentException on a repeated key, so the localized labels used here and below
            // must all be different.
            var description = new Dictionary<string, string>
            {
                {
                                StringService.GetLocalizedString("pdf_project_name"),

                                project?.Name == null ? "-" : project.Name
                },
                {
                    StringService.GetLocalizedString("pdf_section_name"),
                        section?.Name==null ? "-" : section.Name
                },
                {
                    StringService.GetLocalizedString("pdf_sensor_name"),
                                 selectSensor?.Name==null ? "-" : selectSensor.Name
                },
                {
                        StringService.GetLocalizedString("pdf_location"),
                                string.IsNullOrEmpty(project?.LocationAddress) ? "-" : project.LocationAddress
                },
                {
                        StringService.GetLocalizedString("pdf_tagged_by"),
                                 selectSensor?.CreatedBy == null ? "-" : selectSensor.CreatedBy
                },
                {
                        StringService.GetLocalizedString("pdf_pouring_time"),
                                selectSensor?.LocalPouringTimeString == null ? "-" : selectSensor.LocalPouringTimeString
                }
            };


            // For EvraVel no mix rows are added and maturityUnitString stays empty.
            if (!GlobleValues.App.Equals(AppType.EvraVel))
            {
                if (mix != null)
                {
                    // The maturity method reports degree-based units chosen by the temperature
                    // setting. Any other method reports the value in days.
                    if (mix.MethodType == MethodType.Maturity)
                    {
                        if (AppSettingValues.GetUnit() == UnitType.Celcius)
                        {
                            maturityUnitString = " " + StringService.GetLocalizedString("pdf_maturity_unit_c");
                        }
                        else
                        {
                            maturityUnitString = " " + StringService.GetLocalizedString("pdf_maturity_unit_f");
                        }
                    }
                    else
                    {
                        maturityUnitString = " " + StringService.GetLocalizedString("pdf_maturity_days");
                    }

                    var producer = selectSensor.Mix?.Plant;
                    var plantName = producer?.Name;
                    var producerName = producer?.Producer?.Name;
                    // "-" is used only when both the mix name and the plant name are empty. Mix
                    // "C30" with no plant gives "C30 - ".
                    var mix_id = string.IsNullOrEmpty(mix.Name) && string.IsNullOrEmpty(plantName) ? "-" : $"{mix.Name} - {plantName}";
                    description.Add(StringService.GetLocalizedString("sc_pdf_mix_id"), mix_id == null ? "-" : mix_id);
                    description.Add(StringService.GetLocalizedString("sc_pdf_readymixproducer"), string.IsNullOrEmpty(producerName) ? "-" : producerName);
                }
                else
                {
                    if (AppSettingValues.GetUnit() == UnitType.Celcius)
                    {
                        maturityUnitString = " " + StringService.GetLocalizedString("pdf_maturity_unit_c");
                    }
                    else
                    {
                        maturityUnitString = " " + StringService.GetLocalizedString("pdf_maturity_unit_f");
                    }
                    // Without a mix, the report still lists mix id and method rows, each with "-".
                    // The maturity unit falls back to the degree-based one.
                    description.Add(StringService.GetLocalizedString("pdf_mix_id"), "-");
                    description.Add(StringService.GetLocalizedString("pdf_method"), "-");
                }
            }

            description.Add(StringService.GetLocalizedString("pdf_comments"), selectSensor?.Comment == null ? "-" : selectSensor.Comment);

            // A stored "-" marks a missing reading, so no unit is appended to it. Otherwise the
            // localized reading gets the temperature suffix, e.g. 42 becomes "42" plus " °C"-style
            // text.
            var maximums = selectSensor.MaximumTemperature != null && !selectSensor.MaximumTemperature.Equals("-") ? selectSensor.LocalMaximumTemperatureString + tail_c : "-";
            var minimums = selectSensor.MinimumTemperature != null && !selectSensor.MinimumTemperature.Equals("-") ? selectSensor.LocalMinimumTemperatureString + tail_c : "-";
            var testResult = new Dictionary<string, string>
            {
                {
                    StringService.GetLocalizedString("pdf_max_temperature"),

                                maximums
                },
                {
                    StringService.GetLocalizedString("pdf_min_temperature"),
                                minimums
                }
            };

            // The same "-" rule applies to maturity and strength. A real value gets its unit
            // suffix, and "-" passes through unchanged.
            var maturity = selectSensor == null ? "-" : (!selectSensor.LocalMaturityString.Equals("-") ? selectSensor?.LocalMaturityString + maturityUnitString : selectSensor?.LocalMaturityString);
            var strength = selectSensor == null ? "-" : (!selectSensor.LocalStrengthString.Equals("-") ? selectSensor?.LocalStrengthString + tail_pa : selectSensor?.LocalStrengthString);
            testResult.Add(StringService.GetLocalizedString("pdf_maturity"), maturity);
            testResult.Add(StringService.GetLocalizedString("pdf_strength"), strength);


            // The sensor name becomes the file name handed to the PDF generator.
            var filename = selectSensor.Name;
            var model = new PdfModel
            {
                Title = StringService.GetLocalizedString("pdf_report_title"),
                AppName = "LanviNo™",
                Description = description,
                TestResult = testResult,
            };
            var profileImageStream = await selectSensor.GetImageStream();
            // The sensor's own picture is used when available. Otherwise the embedded default is
            // used, which can itself be null if the resource is missing.
            model.ProfileImageStream = profileImageStream == null ? GenerateDefaultProfileImageStreamAsync() : profileImageStream;
            model.TemperatureImageStream = temperatureImageStream;
            model.MaturityImageStream = maturityImageStream;
            model.StrengthImageStream = strengthImageStream;

            // The three chart streams may each be null, depending on the app type, mix and
            // platform handled above.
            return await PdfGenerator.GeneratePDFAsync(filename, model);
        }

        /// <summary>
        /// Copies the embedded report placeholder picture into a new memory stream. Returns null
        /// when the assembly has no resource under that name.
        /// </summary>
        public static Stream GenerateDefaultProfileImageStreamAsync()
        {
            var resource = "LanviNo.Resources.reportfiller.png";
            var assembly = typeof(GTPdfGenerator).GetTypeInfo().Assembly;
            byte[] imgData;
            var memoryStream = new MemoryStream();
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    return null;
                }
                // The buffer is the full resource length, so one Read usually copies everything.
                // The loop keeps reading until Read returns 0, in case a read returns fewer bytes.
                imgData = new byte[stream.Length];
                int bytesRead;
                while ((bytesRead = stream.Read(imgData, 0, imgData.Length)) > 0)
                {
                    memoryStream.Write(imgData, 0, bytesRead);
                }
            }
            return memoryStream;
        }
    }
}
