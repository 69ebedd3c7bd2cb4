/*
 * Smaller tests of Core.Utility pieces: the maturity and strength equations, CSV report writing,
 * routing of messages to dialogs, toasts and traces, localized strings, and settings that persist
 * across restarts. All but the equation test start the app with Head; StandIn records what each
 * dialog or trace call received, so the tests can check it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Utility;
using Core.Utility.CSV;
using Core.Utility.Messages;
using Core.Utility.Properties;
using Core.Utility.Services;
using StandIns;
using StandIns.Host;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void MaturityAndStrengthByBothMethods()
        {
            var temperatures = new List<float> { 20, 20, 30, 30 };
            var maturity = new List<float>();
            var strength = new List<float>();

            // Nurse-Saul (TTF), datum -10 °C, poured at the first sample, 1 h residue, 60 min interval.
            Equation.CalculateMaturityDataTTF(maturity, temperatures, 0, 3600, 60, -10);
            // Each step adds the average of two neighbouring readings above the datum times the
            // hours: (20+20)/2+10 = 30, then (20+30)/2+10 = 35 giving 65, then 40 giving 105; the
            // first sample stays 0.
            Assert.Equal(new[] { 0f, 30f, 65f, 105f }, maturity);
            Equation.CalculateStrengthData(strength, new List<float> { 0, 20, 45, 75 }, 0, 10, 5);
            // Strength is 10 + 5·log10(maturity): log10(20) = 1.301 gives 16.505, and a maturity
            // of 0 gives 0.
            Assert.Equal(new[] { 0, 16.505, 18.266, 19.375 }, strength.Select(s => Math.Round(s, 3)));

            // Arrhenius equivalent age (EA), Q 5000 K, reference 20 °C: days at 20 °C.
            Equation.CalculateMaturityDataEA(maturity, temperatures, 0, 3600, 60, 5000, 20);
            // The first hour at 20 °C adds 1/24 = 0.04167 days; the next averages 25 °C, a factor
            // exp(5000·(1/293.15 − 1/298.15)) ≈ 1.331, adding 0.05547.
            Assert.Equal(new[] { 0, 0.04167, 0.09715, 0.17032 }, maturity.Select(m => Math.Round(m, 5)));
            // A residue of 90 s counts one and a half minutes.
            Equation.CalculateMaturityDataEA(maturity, temperatures, 0, 90, 60, 5000, 20);
            // 1.5 minutes at the reference temperature is 1.5/1440 days, about 0.00104.
            Assert.Equal(0.00104, Math.Round(maturity[1], 5));

            // Not poured: all zero.
            Equation.CalculateMaturityDataTTF(maturity, temperatures, int.MaxValue, 3600, 60, -10);
            Assert.All(maturity, m => Assert.Equal(0, m));
        }

        [Fact]
        public void CsvFileHoldsTitleDescriptionsHeaderRecordsAndFooters()
        {
            Head.Start("Core.Utility.App");
            var model = new NewCSVModel
            {
                Title = "Report",
                Descriptions = new Dictionary<string, string> { { "Sensor", "S1" }, { "Mix", "M1" } },
                DataHeader = "Time,Temperature",
                DataRecords = new List<string> { "10:00,20.5", "11:00,21" },
                Footers = new List<string> { "Generated" }
            };

            // Run waits for the async write and returns the file's path.
            var path = HeadlessForms.Run(() => CSVGenerator.GetCSVFileAsyncAndFilePath("S1/report", model));

            // The slash in the name becomes an underscore, and the file is written under the app's
            // reports folder.
            Assert.Equal(Path.Combine(GlobleValues.RootPath, "smartrock2App", "reports", "S1_report.csv"), path);
            // Lines end with a carriage return: the title, then each description as key and value,
            // the header, the records, the footers, and one extra empty line at the end.
            Assert.Equal("Report\rSensor,S1\rMix,M1\rTime,Temperature\r10:00,20.5\r11:00,21\rGenerated\r\r", File.ReadAllText(path));
        }

        [Fact]
        public void EachRoutedMessageReachesItsDialogToastOrTrace()
        {
            Head.Start("Core.Utility.App");
            // Subscribing routes messages sent on "message" to the handlers checked below.
            MessagingManager.Instance().SubscribeSendMessageEvent();
            var page = (ContentPage)((TabbedPage)Application.Current.MainPage).Children[0];
            var ran = new List<string>();
            var cases = new (MessageType type, string expected, Message message)[]
            {
                (MessageType.Alert, "UserDialogs.Alert: T | X", new Message { Title = "T", Text = "X", ConfirmAction = () => ran.Add("alert ok") }),
                (MessageType.Confirmation, "UserDialogs.Confirm: T | X", new Message { Title = "T", Text = "X", CancelAction = () => ran.Add("confirm cancel") }),
                (MessageType.Warning, "UserDialogs.Toast: X(7)", new Message { Text = "X", Code = 7 }),
                (MessageType.Error, "UserDialogs.Toast: X(8)", new Message { Text = "X", Code = 8 }),
                (MessageType.Undefine, "UserDialogs.Toast: X(9)", new Message { Text = "X", Code = 9 }),
                (MessageType.ActionSheet, "UserDialogs.ActionSheet: T", new Message { Title = "T", MenuItems = new List<Core.Utility.Custom.ImageMenuItem>() }),
                (MessageType.ShowSuccessShort, "UserDialogs.ShowImage: X", new Message { Text = "X" }),
                (MessageType.ShowErrorShort, "UserDialogs.ShowImage: X", new Message { Text = "X" }),
                (MessageType.ErrorTrace, "Crashes.TrackError: InvalidOperationException: X", new Message { Attachment = new InvalidOperationException("X") }),
                (MessageType.EventTrace, "Analytics.TrackEvent: X", new Message { Text = "X" }),
                (MessageType.DateTimePrompt, "UserDialogs.DatePrompt", new Message { MinimumDateTime = DateTime.Today }),
                (MessageType.DialogAction, null, new Message { ConfirmAction = () => ran.Add("dialog action") }),
                (MessageType.InputPrompt, "UserDialogs.Prompt: T", new Message { Title = "T", Text = "X", InputType = "" }),
                (MessageType.ContactSheet, "UserDialogs.ActionSheet: ", new Message { ReferenceContentPage = page, ContactDetails = new List<string> { "123", "a@b.c", "P" } }),
                (MessageType.LoadingDialog, "UserDialogs.Loading: X", new Message { Text = "X" }),
            };

            foreach (var (type, expected, message) in cases)
            {
                // Clearing the log for each case means a match can only come from this message.
                StandIn.Reset();
                message.Type = type;
                MessagingCenter.Send<object, Message>(this, "message", message);
                HeadlessForms.RunPending();
                // DialogAction logs nothing; its effect is seen only through the actions recorded
                // in ran.
                if (expected != null)
                    Assert.Contains(StandIn.Records, line => line.StartsWith(expected));
            }
            Assert.Equal(new[] { "alert ok", "confirm cancel", "dialog action" }, ran);
        }

        [Fact]
        public void StringServiceReadsTheResourceText()
        {
            Head.Start("Core.Utility.App");

            Assert.Equal("Camera", StringService.GetLocalizedString("all_camera"));
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            var folder = Head.NewDataFolder();
            Head.Start("Core.Utility.App", folder);
            AppProperties.Instance().IsTutorialViewed = true;
            AppSettingValues.SetUnit(UnitType.Imperial);
            Assert.True(AppProperties.Instance().IsTutorialViewed);

            // A restart on the same folder reads back both the tutorial flag and the unit.
            Head.Start("Core.Utility.App", folder);
            Assert.True(AppProperties.Instance().IsTutorialViewed);
            Assert.Equal(UnitType.Imperial, AppSettingValues.GetUnit());

            // A start without a folder gets a new one, where the tutorial flag is back to false.
            Head.Start("Core.Utility.App");
            Assert.False(AppProperties.Instance().IsTutorialViewed);
        }
    }
}
