/*
 * Builds a sensor report as a PDF file and a CSV file, along with a localized subject and body,
 * and hands them to the mail composer as attachments. Work stops early if storage permission is
 * not granted. File generation and mailing run inside TaskManager.StartTask with a progress
 * message.
 */
using Core.DAL.DBModel;
using Core.UI.Utility;
using Core.Utility;
using Core.Utility.Services;

namespace Core.UI.SyncTasks
{
    public static class SendReportTaskManager
    {
        public static async void SendSensorReportAsync(Sensor sensor)
        {
            if (!await DevicePermissionManager.CheckStoragePermissions()) return;
            // Recalculated before the lambda below reads the sensor to build the PDF and CSV.
            sensor.ExecuteCalculation();
            var section = sensor?.Section;
            var project = section?.Project;
            await TaskManager.StartTask(async (token) =>
            {
                try
                {
                    var pdfFileAdrress = await GTPdfGenerator.GeneratePDFAndGetFilePath(sensor);
                    var csvFileAdrress = await GTCSVGenerator.GenerateCSVAndGetFilePath(sensor);
                    var subject = "";
                    // The subject's first placeholder is the app name; an AppType outside these
                    // cases leaves it empty.
                    switch (GlobleValues.App)
                    {
                        case AppType.SmartRock:
                            subject = StringService.GetLocalizedString("all_app_name_smartrock");
                            break;
                        case AppType.LanviNo:
                            subject = StringService.GetLocalizedString("all_app_name_lanvino");
                            break;
                        case AppType.EvraVel:
                            subject = StringService.GetLocalizedString("all_app_name_evravel");
                            break;
                    }

                    var mixSubject = string.Format(StringService.GetLocalizedString("email_templatesubject_report"), subject, sensor.Name, project?.Name);
                    var mix = sensor.Mix;
                    var plant = mix?.Plant;
                    var plantName = plant?.Name;
                    // Missing plant, producer or mix names are shown as a dash, so those fields
                    // are never blank in the body. Project and section values are passed as they
                    // are and may be null.
                    plantName = string.IsNullOrEmpty(plantName) ? "-" : plantName;
                    var producerName = plant?.Producer?.Name;
                    producerName = string.IsNullOrEmpty(producerName) ? "-" : producerName;
                    var mixName = string.IsNullOrEmpty(mix?.Name) ? "-" : mix.Name;

                    var body = string.Format(StringService.GetLocalizedString("email_template_content_part1_sensor_report"), sensor.Name) + string.Format(StringService.GetLocalizedString("email_template_content_part1_sensor_report_body_sc"), sensor.LastUpdateString, project?.LocationAddress, project?.Name, section?.Name, sensor.Name, sensor.LocalPouringTimeString, mixName, plantName, producerName);

                    Mail.Send(mixSubject, body, null, null, null, new[] { csvFileAdrress, pdfFileAdrress });
                }
                catch (System.Exception e)
                {
                    Logger.Debug(e, nameof(SendSensorReportAsync));
                    return false;
                }

                return true;
            }, StringService.GetLocalizedString("all_report_generating"), 200);
        }
    }
}
