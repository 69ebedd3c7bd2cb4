/*
 * Backs the page listing the signed-in account's active projects. It builds one ProjectCell per
 * Project from the query that DalServiceManager returns, keeps that full set in a private list,
 * and filters it by title for display through SetItems. Tapping a cell's right image selects it
 * and sends an action-sheet message. Its menu items (archive, edit, share, delete, depending on
 * the account's grants) act on that selection. Creating, editing and opening go through the
 * navigation service, guarded by AboutToLeave so a repeated tap does not start a second
 * navigation. A database notification subscription and a handler on the account's login state
 * rebuild the list when data or login change.
 */
using Core.DAL;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Extentions;
using Core.Utility.Messages;
using Core.Utility.Services;
using PCLStorage;
using Realms;
using Realms.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Core.UI.ViewModels
{
    public sealed class ActiveProjectsViewModel : ListViewModelBase<Project, ProjectCell>, IGridCellWithLeftRightImagesAndTwoTitlesItemHost
    {
        /// <summary>
        /// Unfiltered cells rebuilt by ReloadViewData. DoSearchCommand always filters from this
        /// list, and a blank search restores it whole.
        /// </summary>
        List<ProjectCell> _originalProjectCellsForFilter;
        public NewProjectPage projectPage;
        #region Public Methods
        /// <summary>
        /// Runs each time the page shows. It refreshes command enablement and hooks the account's
        /// PropertyChanged; the Disappearing handler in the constructor removes that hook, so the
        /// two stay paired. It then marks the current selection as read. A failure there is only
        /// logged so the page still appears.
        /// </summary>
        public override void OnPageAppearing()
        {
            base.OnPageAppearing();
            ReEvaluateExecutionOfCommands();
            LoggedInAccount.PropertyChanged += OnLoginAccountInfoChanged;
            try
            {
                if (SelectedEntity != null)
                {
                    DalServiceManager.MarkRead(SelectedEntity as Project, true);
                }
            }
            catch (Exception e)
            {
               Logger.Debug(e);
            }
		}
		#endregion


		#region Constructor
		public ActiveProjectsViewModel(ContentPage page) : base(page, null)
        {
            _originalProjectCellsForFilter = new List<ProjectCell>();

            // Anonymous sessions get demo data imported before the project query below is taken.
            if (LoggedInAccount.IsAnonymous)
            {
                ImportTaskManager.ImportDemoData();
            }

            DBMigrationTaskManager.MigrateDBV1ToV2(this);

            // Unhooks the handler added in OnPageAppearing so the account stops calling this view
            // model once the page is gone.
            ContextPage.Disappearing += (sender, e) =>
            {
                LoggedInAccount.PropertyChanged -= OnLoginAccountInfoChanged;
            };

            InitializeToolBar(StringService.GetLocalizedString("active_projects_title"));

            // Builds the fixed menu. OnLoginAccountInfoChanged rebuilds it when login state
            // changes, and UpdateShareMenuItem adds or removes the share item per selected cell.
            LoadMenuItems();

            DataList = DalServiceManager.GetActiveProjectsResult();

            // Fills the cell list and the shown items right away. The database change subscription
            // is made only in LoadListAndSubscribeListUpdate.
            ReloadViewData();
        }

		#endregion

		#region IGridCellWithLeftRightImagesAndTwoTitlesItemHost methods
		/// <summary>
		/// Opens NewProject modally with no entity, for creating. Setting AboutToLeave first blocks
		/// a second tap from opening another.
		/// </summary>
		public override void Add()
		{
            TraceEvent("Active Projects -> Create a project");
            if (!AboutToLeave)
            {
                AboutToLeave = true;
                ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewProject");
            }
		}

        /// <summary>
        /// Opens the same NewProject page as Add but passes the selected project. If navigation
        /// throws, the flag is reset so later taps still work.
        /// </summary>
        void Edit()
		{
            if (SelectedProjectCell != null)
            {
                TraceEvent("Active Projects -> Edit a project", SelectedProjectCell.DBEntity);
                try
                {
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewProject", SelectedProjectCell.DBEntity);
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    AboutToLeave = false;
                }
            }
		}

		/// <summary>
		/// Records the tapped cell as the target of every menu command, adjusts the share item for
		/// it, and then sends a "message" asking for an action sheet. The sheet shows the shared
		/// MenuItems and is titled with the cell's title. An argument that is not a ProjectCell
		/// leaves the selection null and shows nothing.
		/// </summary>
		public void OnRightImageTapped(object tappedObject)
		{
            SelectedProjectCell = tappedObject as ProjectCell;
            if (SelectedProjectCell == null)
                return;

            UpdateShareMenuItem();

			//NOTE: As Name is global key used for identifying messages, title is used to distinguish between different cells & DBEntity Id because Name is a TEXT field that is not in any index that needs to be unique.
			MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.ActionSheet, Title = SelectedProjectCell.Title, MenuItems = MenuItems });
		}

        /// <summary>
        /// Keeps at most one share item, and only for projects that are neither demo nor read-only.
        /// For example, tapping a normal project inserts it, tapping a demo project next removes
        /// it, and tapping a normal one again re-inserts it.
        /// </summary>
        private void UpdateShareMenuItem()
        {
            var imageMenuItem = (from item in MenuItems where item.Code == (int)ProjectMenuCode.Share select item).FirstOrDefault();

            if (imageMenuItem == null && !SelectedProjectCell.DBEntity.IsDemo && !SelectedProjectCell.DBEntity.IsReadOnly)
            {
                InsertShareItem();
            }
            else if (imageMenuItem != null)
            {
                if(SelectedProjectCell.DBEntity.IsDemo || SelectedProjectCell.DBEntity.IsReadOnly)
                {
                    MenuItems.Remove(imageMenuItem);
                }
            }
        }

        /// <summary>
        /// Adds share only with ShareGranted. It goes at index 1, right after the first item
        /// (archive when granted, otherwise edit). The non-empty check matters because Insert(1) on
        /// an empty list throws.
        /// </summary>
        private void InsertShareItem()
        {
            if (LoggedInAccount.ShareGranted)
            {
				if (MenuItems != null && MenuItems.Count > 0)
				{
					MenuItems.Insert(1, new ImageMenuItem
					{
						Image = "all_shareicon.png",
						Title = StringService.GetLocalizedString("all_share_project"),
						Command = new Command(
							async () =>
							{
								await ShareProject();
							}),
						Code = (int)ProjectMenuCode.Share
					});
				}
            }
        }

        /// <summary>
        /// Rebuilds the menu from scratch in this order: archive (if ArchiveProjectGranted), edit
        /// (always), then delete (if EditGranted). Share is not added here. Clearing first lets the
        /// method run again after a login change without duplicating entries.
        /// </summary>
        public void LoadMenuItems()
        {
            if (MenuItems.Count > 0)
            {
                MenuItems.Clear();
            }
			if (LoggedInAccount.ArchiveProjectGranted)
			{
				MenuItems.Add(new ImageMenuItem
				{
					Image = "menu_archivedprojecticon.png",
					Title = StringService.GetLocalizedString("active_projects_archive"),
					Command = new Command(
						() =>
						{
							ArchiveProjects();
						}),
					Code = (int)ProjectMenuCode.Archive
				});
			}

            MenuItems.Add(new ImageMenuItem
            {
                Image = "all_editicongrey.png",
                Title = StringService.GetLocalizedString("all_edit"),
                Command = new Command(
                    () =>
                    {
                        Edit();
                    }),
                Code = (int)ProjectMenuCode.Edit
            });

			if (LoggedInAccount.EditGranted)
			{
				MenuItems.Add(new ImageMenuItem
				{
					Image = "all_deletegreyicon.png",
					Title = StringService.GetLocalizedString("all_delete"),
					Command = new Command(
						() =>
						{
							DeleteProject();
						}),
					Code = (int)ProjectMenuCode.Delete
				});
			}
		}

        /// <summary>
        /// Only ConfirmAction does the work, after the user agrees. On success it broadcasts
        /// "i_update_data" and a long-duration success message; on failure it sends a failure
        /// message. It reads whichever cell is selected at the moment of confirming.
        /// </summary>
        private void DeleteProject()
        {
            if (SelectedProjectCell != null)
            {
				MessagingCenter.Send<object, Message>(this, "message", new Message
				{
					Type = MessageType.AlertViewOkCancel,
					Text = StringService.GetLocalizedString("all_delete") + "  " + SelectedProjectCell.Title,
					ConfirmAction = () =>
					{
                        TraceEvent("Active Projects -> Delete a project", SelectedProjectCell.DBEntity);
                        if (DalServiceManager.MarkDeleted(SelectedProjectCell.DBEntity, true))
						{
							MessagingCenter.Send<object, object>(this, "i_update_data", null);
							MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.LongDuration, Text = StringService.GetLocalizedString("active_projects_deleted") });
						}
						else
						{
							MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.LongDurationFailure, Text = StringService.GetLocalizedString("active_projects_deleted_failure") });
						}
					}
				});
			}
		}

        /// <summary>
        /// Works like DeleteProject, but the prompt comes from a localized format string filled
        /// with the project name, and success sends no "i_update_data" broadcast.
        /// </summary>
        private void ArchiveProjects()
		{
            if (SelectedProjectCell != null)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message
				{
					Type = MessageType.AlertViewOkCancel,
                    Text = string.Format(StringService.GetLocalizedString("active_projects_template_archive"), SelectedProjectCell.DBEntity.Name),
					ConfirmAction = () =>
					{
                        TraceEvent("Active Projects -> Archive a project", SelectedProjectCell.DBEntity);
                        if (DalServiceManager.Archive(SelectedProjectCell.DBEntity))
						{
							MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.LongDuration, Text = StringService.GetLocalizedString("active_projects_achive_success") });
						}
						else
						{
							MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.LongDurationFailure, Text = StringService.GetLocalizedString("active_projects_achive_fail") });
						}
					}
				});
			}
		}

		/// <summary>
		/// Exports the selected project through ShareHelper. Nothing happens when no cell is
		/// selected.
		/// </summary>
		async Task ShareProject()
		{
            if (SelectedProjectCell != null)
            {
                TraceEvent("Active Projects -> Share a project", SelectedProjectCell.DBEntity);
                await ShareHelper.Export(SelectedProjectCell.DBEntity);
            }
		}
		#endregion

		#region Search
		public string _searchText;
		private Command _searchCommand;

		/// <summary>
		/// A new value runs the search at once, so the list filters as the user types. Setting the
		/// same value does nothing.
		/// </summary>
		public string SearchText
		{
			get
			{
				return _searchText;
			}
			set
			{
				if (_searchText != value)
				{
					_searchText = value;
					OnPropertyChanged("SearchText");
					if (SearchCommand.CanExecute(null))
						SearchCommand.Execute(null);
				}
			}
		}

		/// <summary>
		/// Executes search command.
		/// </summary>
		public ICommand SearchCommand
		{
			get
			{
				// Created lazily once and then reused, so bindings always see the same instance.
				_searchCommand = _searchCommand ?? new Command(
											DoSearchCommand, CanExecuteSearchCommand);
				return _searchCommand;

			}
		}

		/// <summary>
		/// Returns a new command on each get that asks the IKeyboardHelper service to hide the
		/// keyboard.
		/// </summary>
		public ICommand HideKeyboard
		{
			get
			{
				return new Command(() =>
				{
					var keyboardHelper = ServiceLocator.GetService<IKeyboardHelper>();
					keyboardHelper.HideKeyboard();
				});
			}
		}


		/// <summary>
		/// search command.
		/// </summary>
		public void DoSearchCommand()
		{
			// Resets the no-results flag first so an earlier empty search does not stick. Blank or
			// whitespace text shows every cell. Otherwise it keeps cells whose Title contains the
			// text, ignoring case; for example, "bridge" matches "North Bridge". When nothing
			// matches, IsSearchEmptyList is set and IsEmptyList cleared, so only the search-empty
			// state is flagged.
			IsSearchEmptyList = false;
			if (string.IsNullOrWhiteSpace(SearchText))
			{
				if (_originalProjectCellsForFilter != null)
					SetItems(_originalProjectCellsForFilter);
				return;
			}

            TraceEvent("Active Projects -> Search", SearchText);

            List<ProjectCell> results = _originalProjectCellsForFilter.Where(p =>
						p.Title.Contains(SearchText, StringComparison.OrdinalIgnoreCase)).ToList();


			SetItems(results);
			if (results.Count == 0)
			{
				IsSearchEmptyList = true;
				IsEmptyList = false;
			}
		}

		private bool _isSearchEmptyList;
		public bool IsSearchEmptyList
		{
			get
			{
				return _isSearchEmptyList;
			}
			set
			{
				_isSearchEmptyList = value;
				OnPropertyChanged("IsSearchEmptyList");
			}
		}

		/// <summary>
		/// Always true, so the SearchText setter runs the search on every change.
		/// </summary>
		private bool CanExecuteSearchCommand()
		{
			return true;
		}
		#endregion

		/// <summary>
		/// Navigates non-modally to Sections with the selected project, unlike the modal Add and
		/// Edit. It is skipped when no item is selected.
		/// </summary>
		public override void OpenSelectItemPage()
		{
			if (_selectedItem != null)
			{
                TraceEvent("Active Projects -> Open a project", _selectedItem.DBEntity);
                try
                {
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        ServiceLocator.GetService<INavigationService>().NavigateAsync("Sections", _selectedItem.DBEntity);
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    AboutToLeave = false;
                }
			}
		}

		private ProjectCell _selectedProjectCell;

		public ProjectCell SelectedProjectCell
		{
			get
			{
				return _selectedProjectCell;
			}
			set
			{
				_selectedProjectCell = value;
				OnPropertyChanged("SelectedProjectCell");
			}
		}

		/// <summary>
		/// Reacts only when SmartRockLoggedIn turns false. It then rebuilds the menu, re-queries
		/// active projects, reloads and resubscribes, and refreshes commands. These steps run on
		/// the main thread since they change bound UI state.
		/// </summary>
		void OnLoginAccountInfoChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("SmartRockLoggedIn"))
			{
				if (!LoggedInAccount.SmartRockLoggedIn)
				{
					Device.BeginInvokeOnMainThread(() => {
						LoadMenuItems();
						DataList = DalServiceManager.GetActiveProjectsResult();
						LoadListAndSubscribeListUpdate();
						ReEvaluateExecutionOfCommands();
					});

				}
			}
		}

		/// <summary>
		/// Reloads now, then subscribes to Realm change notifications on the query so each change
		/// rebuilds the cells and reapplies the current search. If DataList is not an
		/// IQueryable&lt;Project&gt;, the ?. leaves the subscription null and only the one reload
		/// happens.
		/// </summary>
		protected override void LoadListAndSubscribeListUpdate()
		{
			ReloadViewData();
			subscriptionOnListUpdateInDB = (DataList as IQueryable<Project>)?.SubscribeForNotifications(
				(dbsender, changes, error) =>
				{
					ReloadViewData();
				});
		}

		/// <summary>
		/// Rebuilds the unfiltered list from DataList with a new ProjectCell per project, then
		/// reruns the current search so the shown items reflect both fresh data and the search
		/// text. A null or empty DataList leaves the list empty.
		/// </summary>
		protected override void ReloadViewData()
		{
			_originalProjectCellsForFilter.Clear();

            if (DataList != null && DataList.Any())
			{
				_originalProjectCellsForFilter.AddRange(DataList.Select(item => new ProjectCell { DBEntity = item }));
			}

			DoSearchCommand();
		}
	}
}
