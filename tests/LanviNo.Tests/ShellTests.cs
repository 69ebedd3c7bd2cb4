/*
 * Checks which screen the app shows once its splash page is gone, for three states of one data
 * folder: a fresh folder, then the tutorial marked viewed, then a saved producer that is also
 * selected.
 */
using System;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.Utility;
using Core.UI.Views;
using Core.UI.Views.Tutorials;
using Core.Utility.Properties;
using StandIns.Host;
using Xamarin.Forms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>The LanviNo app as the head starts it: Splash routes to the first screen.</summary>
    public class ShellTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        static Page RootAfterSplash(string dataFolder)
        {
            var app = Head.Start(null, dataFolder);
            // MainPage may be a NavigationPage, so its root page is what gets compared; the wait
            // ends as soon as that root is no longer the splash page.
            Func<Page> root = () => app.MainPage is NavigationPage navigation ? navigation.RootPage : app.MainPage;
            Assert.True(HeadlessForms.RunUntil(() => !(root() is SplashPage), Wait));
            return root();
        }

        [Fact]
        public void SplashRoutesToWalkthroughProducersOrMain()
        {
            var folder = Head.NewDataFolder();
            Assert.IsType<WalkThroughSwipeView>(RootAfterSplash(folder));

            // All three starts share the same folder, so each step builds on the state left by the
            // one before.
            AppProperties.Instance().IsTutorialViewed = true;
            Assert.IsType<ProducerPage>(RootAfterSplash(folder));

            var producer = new Producer { Name = "Ready-Mix" };
            DALServiceManager.UISingleton().Add(producer);
            SelectedProducerManager.SelectedProducer = producer;
            var main = Assert.IsType<MainPage>(RootAfterSplash(folder));
            Assert.IsType<ActiveProjectsPage>(((NavigationPage)main.Detail).RootPage);
        }
    }
}
