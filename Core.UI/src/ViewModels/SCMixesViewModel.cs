/*
 * Lists the selected producer's mix designs, grouped by plant, and can act as a picker for another
 * view model. The constructor starts a mix-only cloud sync for the current producer, and Realm
 * subscriptions on active mixes and plants rebuild the groups whenever those results change. In
 * Selection mode a tap records the mix and goes back. When the page disappears, the chosen mix is
 * handed to whichever of DataViewModel or SensorViewModel the caller set.
 */
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public class SCMixesViewModel : ListViewModelBase<ConcreteMix, LanviNoMixCell>
    {
        #region Properties

        //Open Page For
        public SCMixesPageOpenType OpenPageFor { get; private set; }

        // If Main Page open selection page, we need the viewmodel to refresh once open the selection page
        public SensorDataViewModel DataViewModel { get; set; }

        /// <summary>
        /// Set by the opener when a sensor being created needs the chosen mix; it is used in
        /// OnPageDisAppearing.
        /// </summary>
        public NewSensorViewModel SensorViewModel { get; set; }

        // If is selecting page, mark useful page
        public ConcreteMix SelectedMix { get; private set; }

        // Normal Mix List
        private IList<ConcreteMixList> _allMixListItems;
        public IList<ConcreteMixList> AllMixListItems
        {
            get { return _allMixListItems; }
            set
            {
                _allMixListItems = value;
                OnPropertyChanged("AllMixListItems");
            }
        }

        // Subscriptions
        private IDisposable subscriptionOnAllPlantListUpdateInDB;
        /// <summary>
        /// Both subscriptions are disposed in the page's Disappearing handler, so no reloads run
        /// after the page leaves.
        /// </summary>
        private IDisposable subscriptionOnAllMixListUpdateInDB;

        #endregion

        #region Contructor

        /// <summary>
        /// OpenPageFor defaults to View, where taps do nothing. RefreshData is called without
        /// await, so the constructor returns before the sync finishes.
        /// </summary>
        public SCMixesViewModel(ContentPage page, SCMixesPageOpenType openPageFor = SCMixesPageOpenType.View) : base(page)
        {
            // Open for?
            OpenPageFor = openPageFor;

            // Initialize ToolBar
            string title = StringService.GetLocalizedString("sc_mixes_title");
            this.InitializeToolBar(title, false, false);

            // Start
            this.RefreshData();

            // Subscribe to Dispose Event
            this.ContextPage.Disappearing += delegate
            {
                // The null-conditional calls cover the case where the subscriptions were never
                // created.
                this.subscriptionOnAllMixListUpdateInDB?.Dispose();
                this.subscriptionOnAllPlantListUpdateInDB?.Dispose();
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// 加载本地数据库数据，并且添加数据库的监听
        /// </summary>
        protected override void LoadListAndSubscribeListUpdate()
        {
            // Mix Change
            subscriptionOnAllMixListUpdateInDB =
                DalServiceManager.GetActiveMixesResult().SubscribeForNotifications(delegate (IRealmCollection<ConcreteMix> dbsender, ChangeSet changes, Exception error)
            {
                // Any notification, including one that carries an error, triggers a full rebuild
                // rather than applying the ChangeSet.
                this.ReloadViewData();
            });

            //Plant Change
            subscriptionOnAllPlantListUpdateInDB =
                DalServiceManager.GetActivePlantsResult().SubscribeForNotifications(delegate (IRealmCollection<Plant> dbsender, ChangeSet changes, Exception error)
            {
                this.ReloadViewData();
            });
        }

        /// <summary>
        /// 重新加载ViewModel的数据，刷新列表
        /// </summary>
        protected override void ReloadViewData()
        {
            // Load Plants
            IEnumerable<Plant> ItemsToShowInList = DalServiceManager.GetActivePlants(SelectedProducerManager.SelectedPlantUUIDList);

            // Load Mixes
            List<ConcreteMixList> ItemsToShow = new List<ConcreteMixList>();
            // One group per active plant within the manager's selected UUIDs; with no plants,
            // AllMixListItems becomes an empty list rather than null.
            if (ItemsToShowInList != null && ItemsToShowInList.Any())
            {
                foreach (Plant item in ItemsToShowInList)
                    ItemsToShow.Add(new ConcreteMixList()
                    {
                        DBEntity = item
                    });
            }

            // The property setter raises AllMixListItems change, so the bound list redraws.
            AllMixListItems = ItemsToShow;
        }

        /// <summary>
        /// 页面离开，返回之前选择的SCMix
        /// </summary>
        public override void OnPageDisAppearing()
        {
            // If both target view models are set, each receives the same mix; without a selection
            // neither is called.
            base.OnPageDisAppearing();

            // Case 1 Return Selected Mix for View Model Part
            if (SelectedMix != null && DataViewModel != null)
                DataViewModel.ApplyMix(SelectedMix);

            // Case 2 Return Selected Mix for Sensor Part
            if (SelectedMix != null && SensorViewModel != null)
                SensorViewModel.ApplyMix(SelectedMix);
        }

        /// <summary>
        /// Mixes are not created from this page, so Add does nothing.
        /// </summary>
        public override void Add()
        {
            return;
        }

        public override void OpenSelectItemPage()
        {
            try
            {
                // AboutToLeave blocks a second tap from recording another mix or navigating back
                // twice while the first GoBack is running.
                if (!AboutToLeave)
                {
                    // Case 1: LanviNo Mix即用于在Create SmartConcerte 选择Mix Design的，故为Selected Only
                    if (OpenPageFor == SCMixesPageOpenType.Selection)
                    {
                        AboutToLeave = true;
                        // SelectedMix is set before GoBack so that OnPageDisAppearing can pass it
                        // on.
                        SelectedMix = _selectedItem.DBEntity;
                        ServiceLocator.GetService<INavigationService>().GoBack();
                    }
                }
            }
            catch (Exception)
            {
                // Clearing the flag after a failure lets the user tap again.
                AboutToLeave = false;
            }
        }

        //Refresh Button
        public async override Task RefreshData()
        {
            // Producer
            Producer selectedProducer = SelectedProducerManager.SelectedProducer;
            // With no selected producer there is nothing to sync, and the list shows whatever the
            // database already holds.
            if (selectedProducer != null)
                await SyncCloudTaskManager.SyncProducers(false, selectedProducer, CloudServiceManager.SyncProducerScope.MixOnly);
        }

        #endregion
    }
}
