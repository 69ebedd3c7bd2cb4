/*
 * Shows one producer's plants as a checklist and turns the user's choice into the app-wide
 * selection. The constructor seeds the checked set from SelectedProducerManager only when the same
 * producer is already selected, then builds the cells. Each tap toggles a plant's UUID in that
 * set. Add copies the producer and set back to the manager and restarts navigation at the splash
 * page. The list comes straight from the producer, so no database subscription is made.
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
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public class PlantsViewModel : ListViewModelBase<Plant, PlantCell>
    {
        #region Properties

        /// <summary>
        /// Page Model Data Private Varaible
        /// </summary>
        private Producer _selectedProducer;
        private string _buttonText;

        /// <summary>
        /// UUIDs of the checked plants; a set, so toggling the same plant twice cannot leave
        /// duplicates behind.
        /// </summary>
        private HashSet<string> _selectedPlantUUIDList;
        /// <summary>
        /// Reused buffer for the cells; it is cleared on every reload and then replaced by the
        /// City-sorted copy.
        /// </summary>
        private List<PlantCell> _plantList = new List<PlantCell>();

        /// <summary>
        /// ButtonText Property
        /// </summary>
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                OnPropertyChanged("ButtonText");
            }
        }

        #endregion // Properties

        #region Constructor

        public PlantsViewModel(ContentPage page, Producer producer) : base(page)
        {
            // Initialize ToolBar
            string title =
                StringService.GetLocalizedString("plantlist_selectplants");
            this.InitializeToolBar(title, false, false);

            // Button Text
            this.ButtonText =
                StringService.GetLocalizedString("all_done");

            // Setup Data Binding
            this._selectedProducer = producer;
            this.DataList = producer.Plants;

            // Keeps the earlier checks only when reopening the producer that is already selected;
            // a different producer starts with nothing checked.
            if (Equals(producer, SelectedProducerManager.SelectedProducer))
            {
                this._selectedPlantUUIDList = SelectedProducerManager.SelectedPlantUUIDList;
            }
            else
            {
                this._selectedPlantUUIDList = new HashSet<string>();
            }

            this.ReloadViewData();

            // Update Logo
            SelectedProducerManager.UpdateLogoAsync(producer);
        }

        #endregion //Contructor

        #region Override

        public override void OnPageAppearing()
        {
            base.OnPageAppearing();
        }

        #endregion //Override

        /// <summary>
        /// The selection is written to the manager before navigating, so the splash page sees the
        /// new producer and plants.
        /// </summary>
        public override void Add()
        {
            // Checked Plants and Producer are Selected
            SelectedProducerManager.SelectedProducer = this._selectedProducer;
            SelectedProducerManager.SelectedPlantUUIDList = this._selectedPlantUUIDList;

            // Open Producer Main Page
            ServiceLocator.GetService<INavigationService>().
                PushAsyncAsRoot("Splash", new object[] { SplashPageOpenType.Transition });
        }

        /// <summary>
        /// Nothing is loaded or subscribed here, because DataList is taken from producer.Plants in
        /// the constructor.
        /// </summary>
        protected override void LoadListAndSubscribeListUpdate()
        {
            return;
        }

        protected override void ReloadViewData()
        {
            _plantList.Clear();
            // With an empty or null set every cell starts unchecked, and the Contains lookup is
            // skipped.
            bool plantSelected = _selectedPlantUUIDList != null &&
                                 _selectedPlantUUIDList.Count > 0;
            if (this.DataList != null && this.DataList.Any())
            {
                // Example: checked set {A} and plants A and B give cell A checked and cell B
                // unchecked.
                _plantList.AddRange(this.DataList.Select(item =>
                {
                    return new PlantCell()
                    {
                        DBEntity = item,
                        IsChecked = plantSelected && _selectedPlantUUIDList.Contains(item.UUID)
                    };
                }));
            }

            //为了方便后面将列表分组，这里先根据City排序一次
            _plantList = _plantList.OrderBy(plant => plant.DBEntity.City).ToList();
            // OrderBy is stable, so plants in the same City keep their order from producer.Plants.
            this.SetItems(_plantList);
        }

        public override void OpenSelectItemPage()
        {
            // Tapping a row flips its check and mirrors the change in the UUID set, keeping the
            // cells and the set in agreement.
            SelectedItem.IsChecked = !SelectedItem.IsChecked;

            if (SelectedItem.IsChecked)
            {
                _selectedPlantUUIDList.Add(SelectedItem.DBEntity.UUID);
            }
            else
            {
                _selectedPlantUUIDList.Remove(SelectedItem.DBEntity.UUID);
            }

            //重新计算Add按钮Enablity
            this.ReEvaluateExecutionOfCommands();
        }

        public override bool CanEdit()
        {
            // True only when at least one plant is checked; a null set counts as none.
            return _selectedPlantUUIDList != null && _selectedPlantUUIDList.Count > 0;
        }
    }
}
