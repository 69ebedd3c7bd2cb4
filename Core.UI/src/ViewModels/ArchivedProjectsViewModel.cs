/*
 * Backs the page listing archived projects, built like the active list. Each Project from the
 * archived query becomes a ProjectCell, kept in a private unfiltered list and filtered by title
 * for display. The menu for a tapped cell offers reactivation and, with edit rights, deletion,
 * both acting on the selected cell. IsListVisible tracks whether any archived project exists.
 * Opening a cell navigates to its sections, and Add does nothing here.
 */
using Core.DAL;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.UI.Utility;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Extentions;
using Core.Utility.Messages;
using Core.Utility.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public sealed class ArchivedProjectsViewModel : ListViewModelBase<Project, ProjectCell>, IGridCellWithLeftRightImagesAndTwoTitlesItemHost
    {
        List<ProjectCell> _originalProjectCellsForFilter;

        #region Constructor
        /// <summary>
        /// Builds the menu and takes the archived query before the first reload. Unlike the active
        /// list, there is no demo import, migration or login-change handling.
        /// </summary>
        public ArchivedProjectsViewModel(ContentPage page) : base(page, null)
        {
            _originalProjectCellsForFilter = new List<ProjectCell>();

            InitializeToolBar(StringService.GetLocalizedString("archived_projects_title"));

            LoadMenuItems();

            DataList = DalServiceManager.GetArchivedProjectsResult();

            ReloadViewData();
        }
        #endregion

        #region IGridCellWithLeftRightImagesAndTwoTitlesItemHost methods
        public override void Add()
        {
            
        }

		/// <summary>
		/// Subscribes to Realm notifications on the query so each change rebuilds the cells and
		/// reapplies the search. No reload happens before subscribing; the constructor's reload
		/// does the first fill.
		/// </summary>
		protected override void LoadListAndSubscribeListUpdate()
		{
			subscriptionOnListUpdateInDB = (DataList as IQueryable<Project>).SubscribeForNotifications(
				(dbsender, changes, error) =>
				{
                    ReloadViewData();
				});
		}

		/// <summary>
		/// Unlike the active list, it calls SetValues on each new cell before storing it, and it
		/// sets IsListVisible before rerunning the search. For example, two archived projects give
		/// two cells and IsListVisible true, while none gives false and an empty list.
		/// </summary>
		protected override void ReloadViewData()
		{
            _originalProjectCellsForFilter.Clear();

            if (DataList != null && DataList.ToList() != null && DataList.ToList().Count() > 0)
            {
                DataList.ToList().ForEach(
                project =>
                {
                    ProjectCell cell = new ProjectCell { DBEntity = project };
                    cell.SetValues();
                    _originalProjectCellsForFilter.Add(cell);
                });
                IsListVisible = true;
            }
            else 
            {
                IsListVisible = false;
            }
            DoSearchCommand();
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
        /// Runs once, from the constructor, with no clearing. Reactivate always appears and delete
        /// only with EditGranted. Unlike the active menu, the items carry no Code.
        /// </summary>
        private void LoadMenuItems()
        {
            MenuItems.Add(new ImageMenuItem
            {
                Image = "menu_archivedprojecticon.png",
                Title = StringService.GetLocalizedString("archived_projects_rearchive"),
                Command = new Command(
                    () =>
                    {
                        ReactivateProject();
                    }),
            });

			if (LoggedInAccount.EditGranted)
			{
				MenuItems.Add(new ImageMenuItem
				{
					Image = "all_deleteicon.png",
					Title = StringService.GetLocalizedString("all_delete"),
					Command = new Command(
						() =>
						{
							Delete();
						}),
				});
			}
        }

        /// <summary>
        /// Same as in the active list but with no share handling, since this menu does not change
        /// per cell.
        /// </summary>
        public void OnRightImageTapped(object tappedObject)
        {
            SelectedProjectCell = tappedObject as ProjectCell;
            if (SelectedProjectCell == null)
                return;

            //NOTE: As Name is global key used for identifying messages, title is used to distinguish between different cells & DBEntity Id because Name is a TEXT field that is not in any index that needs to be unique.
            MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.ActionSheet, Title = SelectedProjectCell.Title, MenuItems = MenuItems });
        }

        /// <summary>
        /// Calls DalServiceManager.Rearchive on the selected project without a confirmation prompt
        /// and reports success or failure through a long-duration message.
        /// </summary>
        void ReactivateProject()
        {
            if (SelectedProjectCell != null)
            {
                if (DalServiceManager.Rearchive(SelectedProjectCell.DBEntity))
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.LongDuration, Text = StringService.GetLocalizedString("archived_projects_rearchive_success") });
                }
                else
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message { Type = MessageType.LongDurationFailure, Text = StringService.GetLocalizedString("archived_projects_rearchive_fail") });
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then calls MarkDeleted. It reuses the active list's message keys
        /// for the result and broadcasts "i_update_data" on success.
        /// </summary>
        void Delete()
        {
            if (SelectedProjectCell != null)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Type = MessageType.AlertViewOkCancel,
                    Text = StringService.GetLocalizedString("all_delete") + "  " + SelectedProjectCell.Title,
                    ConfirmAction = () =>
                    {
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

        #endregion

        #region Search
        public string _searchText;
        private Command _searchCommand;

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // A new value runs the search at once; the same value does nothing.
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
                // Created lazily once and then reused.
                _searchCommand = _searchCommand ?? new Command(
                                            DoSearchCommand, CanExecuteSearchCommand);
                return _searchCommand;

            }
        }

        /// <summary>
        /// search command.
        /// </summary>
        public void DoSearchCommand()
        {
            // Same filter as the active list. Blank text shows all cells; otherwise it keeps
            // case-insensitive title matches, so "dam" matches "Old Dam Repair". No trace event is
            // sent here.
            IsSearchEmptyList = false;
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                if (_originalProjectCellsForFilter != null)
                    SetItems(_originalProjectCellsForFilter);
                return;
            }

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
        /// Always true, so every SearchText change runs the search.
        /// </summary>
        private bool CanExecuteSearchCommand()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Navigates to Sections with the selected item's project, guarded by AboutToLeave. An
        /// exception is logged and resets the flag so later opens are not blocked.
        /// </summary>
        public override void OpenSelectItemPage()
        {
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
}
