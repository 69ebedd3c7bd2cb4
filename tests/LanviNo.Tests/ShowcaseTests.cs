/*
 * Drives the tabs of the showcase app without a device. Each test starts the app, selects one tab
 * by index and runs a command, then waits on the headless loop. It then checks view-model state
 * and the lines collected in StandIn.Records. Where a command opens a dialog or picker, the answer
 * is supplied beforehand with StandIn.Answer.
 */
using System;
using System.Linq;
using Core.Utility.Pages;
using Core.Utility.ViewModels;
using StandIns;
using StandIns.Host;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>The Core.Utility showcase app, started by the head with its Application class.</summary>
    public class ShowcaseTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Starts the app on each call, selects the tab at index and runs pending work so anything
        /// queued by the switch has finished before the page is returned. Index 0 is the dialog
        /// page and 5 the chart page.
        /// </summary>
        static T Tab<T>(int index) where T : Page
        {
            var tabs = (TabbedPage)Head.Start("Core.Utility.App").MainPage;
            tabs.CurrentPage = tabs.Children[index];
            HeadlessForms.RunPending();
            return (T)tabs.Children[index];
        }

        /// <summary>
        /// Reads the Commands list from the binding context through dynamic and picks the entry by
        /// its display text; Single throws if no entry or several entries match. Pending work is
        /// run so the command's effects can be checked right after.
        /// </summary>
        static void Run(Page page, string command)
        {
            var commands = ((dynamic)page.BindingContext).Commands as System.Collections.Generic.IList<CommandViewModel>;
            commands.Single(c => c.Text == command).Command.Execute(null);
            HeadlessForms.RunPending();
        }

        [Fact]
        public void DialogPageShowsADialogAndTakesTheAnswer()
        {
            var page = Tab<DialogPage>(0);
            StandIn.Answer(true);
            Run(page, "Confirm");

            Assert.Equal("True", ((DialogPageViewModel)page.BindingContext).Result);
            Assert.Contains("UserDialogs.Confirm: Confirm | Are you sure? | -> OK", StandIn.Records);

            // No answer is supplied for this prompt, and the page's Result ends up null.
            Run(page, "Input prompt");
            Assert.Null(((DialogPageViewModel)page.BindingContext).Result);
        }

        [Fact]
        public void ImageCreatorPageCreatesAnImageOfThePlot()
        {
            var vm = (ImageCreatorViewModel)Tab<ImageCreatorPage>(1).BindingContext;
            vm.CreateImageCommand.Execute(null);

            Assert.True(HeadlessForms.RunUntil(() => vm.CreatedImage != null, Wait));
            Assert.Contains("ImageCreator: PlotView 500x300", StandIn.Records);
        }

        [Fact]
        public void MediaPagePicksAPhotoThenDeletesIt()
        {
            var vm = (MediaPageViewModel)Tab<MediaPage>(2).BindingContext;
            StandIn.Answer("Camera");
            vm.AddImageCommand.Execute(null);
            Assert.True(HeadlessForms.RunUntil(() => vm.PickedImageBytes != null, Wait));
            Assert.True(vm.IsEditingImage);

            // The edit takes two answers, the menu choice and then the confirmation, and both are
            // supplied before the command runs.
            StandIn.Answer("Delete photo", true);
            vm.EditImageCommand.Execute(null);
            Assert.True(HeadlessForms.RunUntil(() => vm.PickedImageBytes == null, Wait));
            Assert.True(vm.IsAddingImage);
        }

        [Fact]
        public void OthersPageSharesPushesPagesAndContacts()
        {
            var navigation = Tab<NavigationPage>(3);
            var page = navigation.RootPage;

            Run(page, "Share");
            Assert.Contains(StandIn.Records, line => line.StartsWith("Share: Plugins for Xamarin"));

            StandIn.Answer("Email");
            Run(page, "Contact");
            Assert.Contains(StandIn.Records, line => line.StartsWith("Messaging.SendEmail"));

            Run(page, "Image Creator");
            Assert.IsType<ImageCreatorPage>(((NavigationPage)navigation.CurrentPage).RootPage);
        }

        [Fact]
        public void ProgressBarPageAnimatesItsBar()
        {
            // Animations normally complete at once here; with that turned off, advancing 500 ms
            // must leave the bar part-way, strictly between 0.01 and 0.99. The finally block
            // restores the flag so later tests get instant animations again.
            HeadlessForms.InstantAnimations = false;
            try
            {
                var page = Tab<ProgressBarPage>(4);
                HeadlessForms.AdvanceTime(TimeSpan.FromMilliseconds(500));
                var progress = page.FindByName<ProgressBar>("progress").Progress;
                Assert.InRange(progress, 0.01, 0.99);
            }
            finally
            {
                HeadlessForms.InstantAnimations = true;
            }
        }

        [Fact]
        public void ChartPageBindsTheSixPoints()
        {
            var chart = Tab<SyncFusionChartPage>(5).FindByName<SfChart>("myChart");

            var points = ((LineSeries)chart.Series[0]).ItemsSource.Cast<Core.Utility.Chart.ChartDataModel>().ToList();
            Assert.Equal(new float[] { 30, 60, 90, 120, 150, 180 }, points.Select(p => p.YValue));
            Assert.Equal(((SyncFusionChartViewModel)chart.BindingContext).YAxisTitle, ((NumericalAxis)chart.SecondaryAxis).Title.Text);
        }
    }
}
