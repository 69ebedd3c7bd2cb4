/*
 * Shows the splash screen with no navigation bar and decides where the app starts. The first time
 * the page appears it refreshes the current account and its HTTP clients, starts background
 * services, begins a database backup, prepares the selected producer and then calls NextPage.
 * NextPage picks the root page: the walkthrough, the migration page, Main for a selected producer,
 * or the producer list, and in the last two cases starts a producer sync. The IsMoveToNext flag
 * keeps this from running again if the page reappears.
 */
using System;
using System.Threading.Tasks;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.DAL;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.UI.Utility;
using Core.UI.ViewModels;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.Views
{
	public partial class SplashPage : ContentPage
	{
		public SplashPageOpenType OpenPageFor { get; set; }

		int checkedVersion;

		#region ctor
		public SplashPage()
		{
			// init page
			InitializeComponent();

			// remove nav bar form splash screen
			NavigationPage.SetHasNavigationBar(this, false);

			// init model
			BindingContext = new SplashPageViewModel();
            // Started without waiting, so the constructor returns before the logo update
            // completes.
            SelectedProducerManager.UpdateLogoAsync();
		}
		public SplashPage(SplashPageOpenType openType)
		{
			// init page
			InitializeComponent();

			// remove nav bar form splash screen
			NavigationPage.SetHasNavigationBar(this, false);

         OpenPageFor = openType;

			// init model
			BindingContext = new SplashPageViewModel();
         SelectedProducerManager.UpdateLogoAsync();
		}
		#endregion

		#region OnAppearing
      /// <summary>
      /// Set once the startup sequence has run; later appearances of the page return immediately.
      /// </summary>
      bool IsMoveToNext = false;

      protected override void OnAppearing()
		{

			base.OnAppearing();

         if (IsMoveToNext)
         {
            return;
         }
         else
         {
            // re init Http client with current user
            Account.Current.Update();
            CloudServiceManager.Current.UpdateHttpClientServices(); 

            // init TrendLogBackgroundService
            App.InitBackgroundServices();

            DBResourceManager.BackupRealmAsync();

            SelectedProducerManager.Init();

            // NextPage is async void, so it runs until its first await and returns; the flag is
            // then set while navigation may still be pending.
            NextPage();
            IsMoveToNext = true;
         }
		}
      #endregion

		#region Events to move to next page

      private async void NextPage()
      {
         var loggedInAccount = Account.Current;

         // An anonymous account starts the periodic cloud sync before any routing choice.
         if (loggedInAccount.IsAnonymous)
         {
            Core.UI.SyncTasks.SyncCloudTaskManager.InitialPeriodicSync();
         }

         // Only the Transition open type waits three seconds; other open types route at once.
         if (OpenPageFor == SplashPageOpenType.Transition)
         {
            await Task.Delay(TimeSpan.FromSeconds(3));
         }

         // Order matters: an unseen tutorial wins over migration, and migration is chosen only for
         // a signed-in, non-anonymous account with transfer granted whose login has not yet been
         // transferred.
         if (!AppProperties.Instance().IsTutorialViewed)
         {
            await ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("WalkthroughSwipeView");
         }
         else if (!AppProperties.Instance().IsLoginTransferred && loggedInAccount != null && !loggedInAccount.IsAnonymous && loggedInAccount.TransferGranted)
         {
            await ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Migration");
         }
         else
         {
            Producer selectedProducer = SelectedProducerManager.SelectedProducer;
            if (selectedProducer != null)
            {
               // The chosen producer's UUID is stored globally before the Main page is pushed.
               GlobleValues.SelectedProducerUUID = selectedProducer.UUID;
               ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Main");
            }
            else
            {
               ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Producers");
            }

            // Runs in both the Main and Producers branches, but not after the walkthrough or
            // migration.
            SyncTasks.SyncCloudTaskManager.SyncProducers();
         }
      }

		#endregion
	}
}
