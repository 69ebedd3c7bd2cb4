/*
 * Shows the parameter thresholds that are not marked deleted and lets the user open, create, edit
 * or delete them, or pick one for a sensor. The constructor builds the toolbar and the popup menu,
 * loads thresholds from the data service and builds one cell per threshold.
 * LoadListAndSubscribeListUpdate rebuilds the cells when the Realm query results change. In Edit
 * mode, tapping a row opens the "NewThreshold" modal page. In Selection mode it hands the
 * threshold to SensorViewModel and goes back. The navigation paths share the base class
 * AboutToLeave flag so that repeated taps start no second navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Messages;
using Core.Utility.Services;
using Realms;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    /// <summary>
    /// The grid cell host interface brings in OnRightImageTapped, which opens the per-row option
    /// menu.
    /// </summary>
    public class ThresholdsViewModel : ListViewModelBase<ParameterThreshold, ParameterThresholdCell>, IGridCellWithLeftRightImagesAndTwoTitlesItemHost
    {
        /// <summary>
        /// This is the row chosen through its right image. Edit and Delete act on it, not on the
        /// list's _selectedItem.
        /// </summary>
        private ParameterThresholdCell _selectedThresholdCell;
		private bool _isVisibleBottomButton;

		/// <summary>
		/// This is fixed at construction. It decides whether a row tap edits the threshold or
		/// selects it, and whether cells are built with IsVisible set.
		/// </summary>
		public ThresholdsPageOpenType OpenPageFor { get; private set; }
        public ParameterThreshold SelectedThreshold { get; set; }
        /// <summary>
        /// This must be set before a row is tapped in Selection mode, because
        /// ApplyThresholdToSensor writes into it without a null check.
        /// </summary>
        public NewSensorViewModel SensorViewModel { get; set; }

		/// <summary>
		/// Order matters here: OpenPageFor must be assigned before ReloadViewData runs, because the
		/// cells copy their IsVisible value from it.
		/// </summary>
		public ThresholdsViewModel(ContentPage page, ThresholdsPageOpenType openPageFor = ThresholdsPageOpenType.Edit) : base(page)
		{
			_isVisibleBottomButton = true;
			InitializeToolBar(StringService.GetLocalizedString("thresholds_title"), false);
			LoadMenuItems();

			OpenPageFor = openPageFor;
			if (openPageFor == ThresholdsPageOpenType.Selection)
			{
				// The field is already true, so in both modes the button ends up visible. Only
				// this path also raises a change notification.
				IsVisibleBottomButton = true;
			}
			DataList = DalServiceManager.GetActiveThresholdsResult();
			ReloadViewData();
		}

		protected override void ReloadViewData()
		{
			// Soft-deleted entries are skipped. IsVisible is true only in Edit mode, so in
			// Selection mode every cell is built with IsVisible false.
			List<ParameterThresholdCell> thresholdCells = DataList.Where(entity => entity.IsDeleted == false).Select(item => new ParameterThresholdCell
			{
				DBEntity = item,
				IsVisible = (this.OpenPageFor == ThresholdsPageOpenType.Edit)
			}).ToList();

			SetItems(thresholdCells);
		}

		public override void OpenSelectItemPage()
		{
			// _selectedItem comes from the base list selection, unlike the menu actions, which use
			// SelectedThresholdCell.
			if (_selectedItem != null)
			{
                TraceEvent("Thresholds -> Open a threshold", _selectedItem.DBEntity);
                try
                {
                    // While AboutToLeave is true, further taps are ignored. Only the catch block
                    // below clears it here.
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        if (OpenPageFor == ThresholdsPageOpenType.Edit)
                        {
                            ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewThreshold", this, _selectedItem.DBEntity);
                        }
                        else
                        {
                            // In Selection mode the flag stays set, since the page is being
                            // closed.
                            ApplyThresholdToSensor(_selectedItem.DBEntity);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Message(e.Message);
                    // Clearing the flag after a failure lets the user try again.
                    AboutToLeave = false;
                }
            }
		}

		/// <summary>
		/// This does nothing unless the page was opened for selection. It copies the threshold to
		/// the sensor's view model before navigating back.
		/// </summary>
		public void ApplyThresholdToSensor(ParameterThreshold threshold)
		{
			if(OpenPageFor == ThresholdsPageOpenType.Selection)
			{
				SelectedThreshold = threshold;
				SensorViewModel.SelectedThreshold = SelectedThreshold;
				ServiceLocator.GetService<INavigationService>().GoBack();
			}
		}

		protected override void LoadListAndSubscribeListUpdate()
		{
            // DataList is cast to a Realm query, so the callback rebuilds the cells from the live
            // results on each change.
            subscriptionOnListUpdateInDB = (DataList as IQueryable<ParameterThreshold>).SubscribeForNotifications(delegate {
				ReloadViewData();
			});
		}

        public override void Add()
        {
            TraceEvent("Thresholds -> Create a threshold", string.Empty);
            try
            {
                if (!AboutToLeave)
                {
                    AboutToLeave = true;

                    // Passing null as the entity marks this as a new threshold, while the edit
                    // paths pass the chosen one.
                    ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewThreshold", this, null);
                }
            }
            catch (Exception e)
            {
                Logger.Message(e.Message);
                AboutToLeave = false;
            }
        }

        /// <summary>
        /// This is reached only from the option menu. It returns early when no row has been picked
        /// through its right image.
        /// </summary>
        private void Edit()
        {
            if (SelectedThresholdCell != null)
            {
                TraceEvent("Thresholds -> Edit a threshold", SelectedThresholdCell.DBEntity);
                try
                {
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;

                        ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewThreshold", this, SelectedThresholdCell.DBEntity);
                    }
                }
                catch (Exception e)
                {
                    Logger.Message(e.Message);
                    AboutToLeave = false;
                }
            }
        }

        #region GridCell
        public ParameterThresholdCell SelectedThresholdCell
        {
            get
            {
                return _selectedThresholdCell;
            }
            set
            {
                _selectedThresholdCell = value;
                OnPropertyChanged("SelectedThresholdCell");
            }
        }

        private void LoadMenuItems()
        {
            MenuItems.Add(new ImageMenuItem
            {
                Image = "all_editicon.png",
                Title = StringService.GetLocalizedString("all_edit"),
                Command = new Command(() =>
                    {
                        Edit();
					})
            });

            // The delete entry is added only for accounts with edit rights. This is checked once,
            // when the menu is built.
            if (LoggedInAccount.EditGranted)
            {
                MenuItems.Add(new ImageMenuItem
                {
                    Image = "all_deleteicon.png",
                    Title = StringService.GetLocalizedString("all_delete"),
                    Command = new Command(() =>
                        {
                            Delete();
                        })
                });
            }
        }

        /// <summary>
        /// Sending a Confirm message defers the deletion. ConfirmAction runs only if the user
        /// accepts.
        /// </summary>
        private void Delete()
        {
            if (SelectedThresholdCell != null)
            {
                var message = new Message
                {
                    Type = MessageType.Confirm,
                    Text = StringService.GetLocalizedString("all_delete") + "  " + SelectedThresholdCell.Title,
                    Properties = new Dictionary<string, string>
                    {
                        { "uuid", SelectedThresholdCell.DBEntity.UUID },
                        { "name", SelectedThresholdCell.DBEntity.Name }
                    },
                    ConfirmAction = () =>
                    {
                        // SelectedThresholdCell is read when the user confirms, not when the
                        // dialog is built.
                        TraceEvent("Thresholds -> Delete a threshold", SelectedThresholdCell.DBEntity);
                        // On success, the "i_update_data" broadcast and a completion message
                        // follow. On failure, only an error message is sent.
                        if (DalServiceManager.MarkDeleted(SelectedThresholdCell.DBEntity, true))
                        {
                            MessagingCenter.Send<object, object>(this, "i_update_data", null);
                            MessagingCenter.Send<object, Message>(this, "message", new Message
                            {
                                Type = MessageType.Completion,
                                Text = StringService.GetLocalizedString("thresholds_deleted")
                            });
                        }
                        else
                        {
                            MessagingCenter.Send<object, Message>(this, "message", new Message
                            {
                                Type = MessageType.Error,
                                Text = StringService.GetLocalizedString("thresholds_deleted_failure")
                            });
                        }
                    }
                };
                MessagingCenter.Send<object, Message>(this, "message", message);
            }
        }

        public void OnRightImageTapped(object tappedObject)
        {
            // If the tapped object is not a ParameterThresholdCell, the selection is cleared to
            // null and no menu is shown.
            SelectedThresholdCell = tappedObject as ParameterThresholdCell;
            if (SelectedThresholdCell == null)
            {
                return;
            }
            var message = new Message
            {
                Type = MessageType.MenuOption,
                Title = SelectedThresholdCell.Title,
                MenuItems = MenuItems
            };
            MessagingCenter.Send<object, Message>(this, "message", message);
        }
        #endregion
		public bool IsVisibleBottomButton
		{
			get
			{
				return _isVisibleBottomButton;
			}
			set
			{
				_isVisibleBottomButton = value;
				OnPropertyChanged("IsVisibleBottomButton");
			}
		}
    }
}
