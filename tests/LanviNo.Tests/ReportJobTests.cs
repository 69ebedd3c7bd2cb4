using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.UI.ViewModels;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Plugin.Messaging;
using StandIns;
using StandIns.Host;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>A sensor's report (PDF and CSV) sent from its data page to the e-mail composer.</summary>
    public class ReportJobTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        // Hourly samples; the concrete is poured at the second one, so the colder first sample does not count.
        static readonly float[] Temperatures = { 5, 20, 20, 30, 30, 10 };
        /// <summary>
        /// Start time in Unix seconds; Row renders each row's time from it in the machine's local
        /// time.
        /// </summary>
        const long StartedAt = 1700000000;

        const string Northwind = "b1000000-0000-4000-8000-000000000001";
        const string TtfMix = "a1000000-0000-4000-8000-000000000001";

        /// <summary>
        /// Set by StartWithSensor and read by Sent, so each test must build its sensor first.
        /// </summary>
        string folder;

        static DALServiceManager Dal => DALServiceManager.UISingleton();

        /// <summary>Starts the app to its projects page, Northwind chosen, after Splash's producer sync has landed (it
        /// brings back the mix's name, made stale here), with a sensor tagged in Bridge/Deck that has downloaded data.</summary>
        Sensor StartWithSensor(string name)
        {
            folder = Head.NewDataFolder();
            Head.Start(null, folder);
            AppProperties.Instance().IsTutorialViewed = true;
            // Fails unless the producer sync reports success.
            Assert.True(HeadlessForms.Run(() => CloudServiceManager.Current.SyncProducerAsync(null, CloudServiceManager.SyncProducerScope.All)));
            SelectedProducerManager.SelectedProducer = Dal.GetProducerByUUID(Northwind);
            // Renames the mix with an edit stamp of 1 in one transaction, so the server's copy is
            // newer and the next start's sync puts its name back.
            Dal.StartTransaction();
            Dal.GetMixByUUID(TtfMix).Name = "stale";
            Dal.GetMixByUUID(TtfMix).EditedAt = 1;
            Dal.CommitTransaction();
            Head.Start(null, folder);
            // The restored name shows that the second start's producer sync has landed.
            Assert.True(HeadlessForms.RunUntil(() => HeadlessForms.VisiblePage is Core.UI.Views.ActiveProjectsPage && Dal.GetMixByUUID(TtfMix).Name != "stale", Wait));
            // Emptied so that Sent's Single sees only the report.
            CrossMessaging.SentEmails.Clear();

            var project = new Project { Name = "Bridge" };
            Dal.Add(project);
            var section = new Section { Name = "Deck" };
            Dal.AddSectionToProject(section, project);
            // The pouring comes one hour after the start, at the second sample, which splits the
            // rows into before and after pouring.
            var sensor = new Sensor { Name = name, MacAddress = "AA:BB", StartTimeAt = StartedAt, LogInterval = 60, PouringTimeAt = StartedAt + 3600 };
            sensor.SetTemperatures(Temperatures.ToList());
            Dal.AddSensorToSection(sensor, section);
            return sensor;
        }

        /// <summary>Opens the sensor's data page and picks "Send report" in its menu; returns the e-mail and the CSV's lines.</summary>
        IEmailMessage SendReportFromDataPage(Sensor sensor, out string[] csv)
        {
            ServiceLocator.GetService<INavigationService>().NavigateAsync("SensorData", sensor, null);
            SensorDataViewModel page = null;
            // Waits until the data page's menu command can run, as the menu is not usable before.
            Assert.True(HeadlessForms.RunUntil(() => (page = HeadlessForms.VisiblePage?.BindingContext as SensorDataViewModel) != null && page.MoreOptionsTapCommand.CanExecute(null), Wait));
            StandIn.Answer("Send report");
            page.MoreOptionsTapCommand.Execute(null);
            return Sent(out csv);
        }

        IEmailMessage Sent(out string[] csv)
        {
            Assert.True(HeadlessForms.RunUntil(() => CrossMessaging.SentEmails.Count > 0, Wait));
            var email = CrossMessaging.SentEmails.Single();
            var reports = Path.Combine(folder, "smartrock2App", "reports");
            // Every attachment is written to the reports folder inside the data folder.
            Assert.All(email.Attachments, a => Assert.Equal(reports, Path.GetDirectoryName(a.FilePath)));
            Assert.Equal(new[] { "application/csv", "application/pdf" }, email.Attachments.Select(a => a.ContentType));
            // The CSV is split at carriage returns; the exact line matches below rely on that.
            csv = File.ReadAllText(email.Attachments[0].FilePath).Split('\r');
            return email;
        }

        /// <summary>
        /// For index 2 this gives "3," then the start time plus two hours, then "20.00," then the
        /// expected values.
        /// </summary>
        static string Row(int index, string values) => $"{index + 1},{DateTimeOffset.FromUnixTimeSeconds(StartedAt).LocalDateTime.AddHours(index)},{Temperatures[index]:0.00},{values}";

        /// <summary>
        /// Each chart image the report renders leaves one record.
        /// </summary>
        static int ChartImages() => StandIn.Records.Count(r => r.StartsWith("SfChart.GetStream"));

        [Fact]
        public void TheReportOfASensorWithAMixGoesToTheComposerAsCsvAndPdf()
        {
            var sensor = StartWithSensor("Pier 1");
            Dal.LinkConcreteMixToSensor(Dal.GetMixByUUID(TtfMix), sensor);

            var email = SendReportFromDataPage(sensor, out var csv);

            Assert.Equal("LanviNo report: Pier 1 (Bridge)", email.Subject);
            Assert.Equal(new[] { "Pier 1.csv", "Pier 1.pdf" }, email.Attachments.Select(a => Path.GetFileName(a.FilePath)));
            Assert.Subset(csv.ToHashSet(), new HashSet<string> { "Project name,Bridge", "Section name,Deck", "Sensor name,Pier 1", "Mix name,NW 30 MPa (TTF)", "Ready-mix producer,Northwind Ready-Mix", "Plant,North Plant" });
            var header = Array.IndexOf(csv, "No.,Time,Temperature (°C),Maturity (°C-hrs),Strength (MPa),Status");
            // After pouring, maturity grows each hour by the mean of two samples plus 10:
            // (20+20)/2+10 gives 30, then (20+30)/2+10 takes it to 65.
            Assert.Equal(new[]
            {
                Row(0, "0,0,Before pouring"),
                Row(1, "0,0,Before pouring"),
                Row(2, "30,0.5,After pouring"),
                Row(3, "65,5.2,After pouring"),
                Row(4, "105,8.2,After pouring"),
                Row(5, "135,9.8,After pouring"),
            }, csv.Skip(header + 1).Take(Temperatures.Length));
            // Three chart images with a mix, against one in the test without a mix.
            Assert.Equal(3, ChartImages());

            var pdf = PdfText(email.Attachments[1].FilePath);
            Assert.Contains("Sensor name Pier 1", pdf);
            Assert.Contains("Max temperature 30.0 °C", pdf);
            // 10 and not 5: the sample taken before pouring is left out of the extremes.
            Assert.Contains("Min temperature 10.0 °C", pdf);
        }

        [Fact]
        public void TheReportOfASensorWithoutAMixHasNoMaturityStrengthOrTheirCharts()
        {
            var sensor = StartWithSensor("Pier 2");

            SendReportFromDataPage(sensor, out var csv);

            Assert.DoesNotContain(csv, line => line.StartsWith("Mix name") || line.StartsWith("Plant"));
            var header = Array.IndexOf(csv, "No.,Time,Temperature (°C),Status");
            Assert.Equal(Row(0, "Before pouring"), csv[header + 1]);
            Assert.Equal(Row(5, "After pouring"), csv[header + 6]);
            Assert.Equal(1, ChartImages());
        }

        [Fact]
        public void ASensorOutsideAnySectionStillGetsItsReport()
        {
            var sensor = StartWithSensor("Loose");
            Dal.StartTransaction();
            // Taking the sensor out of its section leaves it without a section or a project.
            sensor.Section.Sensors.Remove(sensor);
            Dal.CommitTransaction();

            // Its data page does not open without a project; the report is started as that page's menu starts it.
            SendReportTaskManager.SendSensorReportAsync(sensor);

            var email = Sent(out var csv);
            // The empty parentheses and the "-" stand for the missing project and section.
            Assert.Equal("LanviNo report: Loose ()", email.Subject);
            Assert.Contains("Section name,-", csv);
        }

        /// <summary>The text the PDF's Tj operators show, joined by spaces: the fonts are embedded as Identity-H (two
        /// bytes a glyph), so glyphs are mapped back to characters through the font's ToUnicode map.</summary>
        static string PdfText(string path)
        {
            var text = new StringBuilder();
            using (var document = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly))
            {
                foreach (var page in document.Pages)
                {
                    // The page's font resources, which the Tf operators name.
                    var fonts = page.Resources.Elements.GetDictionary("/Font");
                    Dictionary<int, char> glyphs = null;
                    foreach (var op in ContentReader.ReadContent(page).OfType<COperator>())
                    {
                        // Tf switches the current font, so the glyph map changes with it.
                        if (op.OpCode.Name == "Tf")
                            glyphs = ToUnicode(fonts.Elements.GetDictionary(((CName)op.Operands[0]).Name));
                        else if (op.OpCode.Name == "Tj")
                        {
                            // Each char of the string holds one byte.
                            var shown = ((CString)op.Operands[0]).Value;
                            // Two bytes make a glyph, high byte first: 0x00 0x2A gives glyph 42.
                            // An odd trailing byte is skipped.
                            for (var i = 0; i + 1 < shown.Length; i += 2)
                                text.Append(glyphs[shown[i] << 8 | shown[i + 1]]);
                            // A space after each Tj keeps words from separate operators apart, as
                            // in "Sensor name Pier 1".
                            text.Append(' ');
                        }
                    }
                }
            }
            return text.ToString();
        }

        static Dictionary<int, char> ToUnicode(PdfDictionary font)
        {
            var map = new Dictionary<int, char>();
            // The CMap stream is read decoded as ASCII text.
            var cmap = Encoding.ASCII.GetString(font.Elements.GetDictionary("/ToUnicode").Stream.UnfilteredValue);
            // Matches triples of hex codes in the form first, last and target.
            foreach (Match range in Regex.Matches(cmap, "<(\\w+)>\\s*<(\\w+)>\\s*<(\\w+)>"))
            {
                int first = Convert.ToInt32(range.Groups[1].Value, 16), last = Convert.ToInt32(range.Groups[2].Value, 16), to = Convert.ToInt32(range.Groups[3].Value, 16);
                // The range 0003 to 0005 with target 0041 maps 3 to 'A', 4 to 'B' and 5 to 'C'.
                for (var glyph = first; glyph <= last; glyph++)
                    map[glyph] = (char)(to + glyph - first);
            }
            return map;
        }
    }
}
