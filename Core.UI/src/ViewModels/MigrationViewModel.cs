/*
 * Drives a screen that lists transferable projects. The user can tick projects one at a time or
 * all at once, and the ticked ones are copied to the logged-in account's company. Rows are rebuilt
 * from DataList when the view model is constructed and whenever the database reports a change.
 * Ticks are recorded as project UUIDs in MigrationProjectsUUID, and the three selection tests
 * recompute CheckedProjectCell from that set. The bottom button runs Migrate, which either goes
 * straight on or asks for confirmation first, and NavigateToNextPage performs the copy and moves
 * to the main page.
 */
using System;
using Core.DAL.DBModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Core.Utility.Services;
using System.Windows.Input;
using Core.Utility.Messages;
using System.Linq;
using Core.UI.Models;
using Core.Utility.Extentions;
using Core.Utility.Custom;
using Core.Authentication.CloudAuthenticationServices;
using Core.UI.SyncTasks;
using Core.Authentication.Model;
using Core.Utility.Properties;
using Core.Utility;
using System.Threading.Tasks;
using Realms;

namespace Core.UI.ViewModels
{
	public sealed class MigrationViewModel : ListViewModelBase<Project, MigrationProjectCell>, IGridCellWithLeftRightImagesAndTwoTitlesItemHost
	{
		/// <summary>
		/// Cells built from the current DataList. ReloadViewData rebuilds this list from scratch,
		/// and every selection count is measured against it.
		/// </summary>
		List<MigrationProjectCell> _originalMigrationProjectCells;

		/// <summary>
		/// UUIDs of the ticked projects. Because this is a set, adding a UUID that is already
		/// ticked, or removing one that is not, changes nothing.
		/// </summary>
		internal HashSet<string> MigrationProjectsUUID;

		/// <summary>
		/// Ticked cells as last computed by IsAnyItemSelected, NoItemSelected or AllItemSelected.
		/// NavigateToNextPage copies exactly these cells, so one of those tests must run before it.
		/// </summary>
		internal IList<MigrationProjectCell> CheckedProjectCell;
		
		public ICommand _selectAllCommand;
		public ICommand SelectAllCommand
		{
			get { return _selectAllCommand; }
			set { _selectAllCommand = value; OnPropertyChanged("SelectAllCommand"); }
		}

		/// <summary>
		/// The title doubles as the select-all state: SelectAllProjects compares it with the
		/// localized select-all text to decide whether to tick or untick everything.
		/// </summary>
		public string _selectAllTitle;
		public string SelectAllTitle
		{
			get { return _selectAllTitle; }
			set { _selectAllTitle = value; OnPropertyChanged("SelectAllTitle"); }
		}

		public MigrationViewModel(ContentPage page) : base(page)
		{
			_originalMigrationProjectCells = new List<MigrationProjectCell>();
			MigrationProjectsUUID = new HashSet<string>();
			InitializeToolBar(StringService.GetLocalizedString("migratepage_title"), 
			                  isMainPage: false, 
			                  isOptionVisible: false);
			
			
			BottomButtonCommand = new Command(() => Migrate());

			SelectAllTitle = StringService.GetLocalizedString("migrate_selectalltitle");

			// DataList must be set before ReloadViewData so that the first row build has projects
			// to show.
			DataList = DalServiceManager.GetTransferProjectsResult();


			ReloadViewData();

			SelectAllCommand = new Command(() => SelectAllProjects());

		}

		protected override void LoadListAndSubscribeListUpdate()
		{
			// DataList is cast to a project query here. Each change notification on that query
			// rebuilds all rows through ReloadViewData.
			subscriptionOnListUpdateInDB = (DataList as IQueryable<Project>).SubscribeForNotifications((dbsender, changes, error) =>
			{
				ReloadViewData();
			});
		}


		protected override void ReloadViewData()
		{
			_originalMigrationProjectCells.Clear();
			// If the list is missing or empty, SetItems still receives the cleared list, so the
			// view shows no rows.
			if (DataList != null && DataList.ToList() != null && DataList.ToList().Count() > 0)
			{
				DataList.ToList().ForEach(project=>
				{
					var projectCell = new MigrationProjectCell()
					{
						DBEntity = project
					};
					projectCell.SetValues();
					_originalMigrationProjectCells.Add(projectCell);
				});
			}

			SetItems(_originalMigrationProjectCells);
		}

		public async Task Logout()
		{
			// AboutToLeave turns repeated taps into no-ops. The base class clears it again when
			// the page next appears.
			if (!AboutToLeave)
			{
				AboutToLeave = true;
				MessagingCenter.Send<object, Message>(this, "message", new Message()
				{
					Type = MessageType.INFO,
					Text = StringService.GetLocalizedString("logout_success"),
				});

				ServiceLocator.GetService<ICloudAuthenticationServiceManager>().LogoutSmartRockAsync();
				ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Main");

				SyncDeviceInfoTaskManager.SyncDeviceInformation();
			}
			
		}

		internal void SelectAllProjects()
		{
			// Everything is ticked only when the title currently reads select-all and there are
			// projects. In every other case, including an empty list, everything is unticked and
			// the title is reset. Both loops pair AllItems[i] with the i-th project of DataList,
			// so the rows must be in DataList order.
			if (SelectAllTitle.Equals(StringService.GetLocalizedString("migrate_selectalltitle")) && DataList.Count() > 0)
			{
				SelectAllTitle = StringService.GetLocalizedString("migrate_unselectalltitle");
				var projectList = DataList.ToList();
				for (int i = 0; i < DataList.Count(); i++)
				{
					AllItems[i].IsChecked = true;
					MigrationProjectsUUID.Add(projectList[i].UUID);
				}
			}
			else
			{
				SelectAllTitle = StringService.GetLocalizedString("migrate_selectalltitle");
				var projectList = DataList.ToList();
				for (int i = 0; i < DataList.Count(); i++)
				{
					AllItems[i].IsChecked = false;
					MigrationProjectsUUID.Remove(projectList[i].UUID);
				}
			}
		}

		internal async Task Migrate()
		{
			try
			{
				// The flag is set before any prompt so that a second tap is ignored. It is cleared
				// again when the user chooses to go back, when the copy fails, or in the catch
				// below.
				if (!AboutToLeave)
				{
					AboutToLeave = true;
					string message = string.Empty;

					// Example with 5 rows: 2 ticked gives the some-selected warning, and 0 ticked
					// gives the none-selected warning. With 5 ticked the message stays empty,
					// because the copy runs without asking. IsAnyItemSelected always runs at this
					// point, so CheckedProjectCell is current before NavigateToNextPage.
					if (IsAnyItemSelected())
					{
						message = StringService.GetLocalizedString("migrationpage_warningsomeitemsselected");
					}
					else if (NoItemSelected())
					{
						message = StringService.GetLocalizedString("migrationpage_warningnoitemsselected");
					}

					// An empty list or a full selection skips the prompt entirely.
					if (IsListEmpty() || AllItemSelected())
					{
						await NavigateToNextPage();
					}
					else
					{
						// The OK button is labelled go back and only clears the flag. The cancel
						// button is labelled proceed and performs the copy with whatever is
						// ticked.
						MessagingCenter.Send<object, Message>(this, "message", new Message()
						{
							Type = MessageType.CONFIRMATION,
							Title = StringService.GetLocalizedString("migrationpage_warningtitle"),
							Text = message,
							OkText = StringService.GetLocalizedString("migrationpage_warninggoback"),
							CancelText = StringService.GetLocalizedString("migrationpage_warningproceed"),
							ConfirmAction = () => AboutToLeave = false,
							CancelAction = async () => await NavigateToNextPage()
						});
					}

				}
				else
				{
					return;
				}
			}
			catch (Exception ex)
			{
				Logger.Debug(ex);
				AboutToLeave = false;
			}
		}

		private async Task NavigateToNextPage()
		{
			// The ticked projects, the company UUID of the logged-in account and this view model
			// are all handed to the copy task, which reports success as a bool.
			bool success = DBMigrationTaskManager.CopyDataToCompany(CheckedProjectCell.Select(cell=>cell.DBEntity).ToList(), LoggedInAccount.CompanyUUID, this);
			if (success)
			{
				// The info message appears only when there were rows: projects-transferred if at
				// least one row was ticked, otherwise no-projects-transferred. With an empty list
				// the page moves on without a message.
				if (!IsListEmpty())
				{
					if (_originalMigrationProjectCells.Count > 0 && !NoItemSelected())
					{
						await Task.Run(() => MessagingCenter.Send<object, Message>(this, "message", new Message
						{
							Type = MessageType.INFO,
							Text = StringService.GetLocalizedString("migration_projectstransferred")
						}));
					}
					else
					{
						await Task.Run(()=>MessagingCenter.Send<object, Message>(this, "message", new Message()
						{
							Type = MessageType.INFO,
							Text = StringService.GetLocalizedString("migration_noprojectstransferred"),
						}));
					}
				}
				// After a successful copy, the login is marked as transferred, the main page
				// becomes the navigation root and a project sync starts.
				AppProperties.Instance().IsLoginTransferred = true;
				ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Main");
				SyncCloudTaskManager.SyncProjects(false, AccountType.FaceBook);
			}
			else
			{
				// On failure the flag is cleared so the user can retry. The stored transferred
				// state is set to false, and an important message with the migration-failed code
				// is sent.
				AboutToLeave = false;
				AppProperties.Instance().IsLoginTransferred = false;
				MessagingCenter.Send<object, Message>(this, "message", new Message()
				{
					Code = MessageCode.MigrationFailed,
					Type = MessageType.IMPORTANT,
				});
			}
		}

		internal bool IsListEmpty()
		{
			return _originalMigrationProjectCells.Count == 0;
		}

		internal bool IsAnyItemSelected()
		{
			CheckedProjectCell = _originalMigrationProjectCells.Where(p => MigrationProjectsUUID.Contains(p.DBEntity.UUID)).ToList();

			// True only for a partial selection: 2 of 5 ticked is true, while 0 of 5 and 5 of 5
			// are both false.
			return CheckedProjectCell != null && CheckedProjectCell.Count > 0 &&
				CheckedProjectCell.Count < _originalMigrationProjectCells.ToList().Count;
		}

		internal bool NoItemSelected()
		{
			CheckedProjectCell = _originalMigrationProjectCells.Where(p => MigrationProjectsUUID.Contains(p.DBEntity.UUID)).ToList();

			// Returns false for an empty list, so an empty list counts as neither none-selected
			// nor all-selected.
			return CheckedProjectCell != null && CheckedProjectCell.Count == 0
				&& _originalMigrationProjectCells.Count > 0;
		}

		internal bool AllItemSelected()
		{
			CheckedProjectCell = _originalMigrationProjectCells.Where(p => MigrationProjectsUUID.Contains(p.DBEntity.UUID)).ToList();
			
			// True when every row is ticked. For an empty list, the Count > 0 check makes it
			// false.
			return CheckedProjectCell != null && CheckedProjectCell.Count > 0 &&
				CheckedProjectCell.Count == _originalMigrationProjectCells.ToList().Count;
		}

		public void OnRightImageTapped(object tappedObject)
		{
			if (tappedObject == null)
			{
				return;
			}

			var migrationProjectItem = tappedObject as MigrationProjectCell;

			if (migrationProjectItem == null)
			{
				return;
			}

			// Toggles the row and mirrors the change into the UUID set. The select-all title is
			// then set from the new state, so ticking the last row by hand switches it to
			// unselect-all.
			migrationProjectItem.IsChecked = !migrationProjectItem.IsChecked;

			if (migrationProjectItem.IsChecked)
			{
				MigrationProjectsUUID.Add(migrationProjectItem.DBEntity.UUID);

			}
			else
			{
				MigrationProjectsUUID.Remove(migrationProjectItem.DBEntity.UUID);
			}
			if (AllItemSelected())
			{
				SelectAllTitle = StringService.GetLocalizedString("migrate_unselectalltitle");
			}
			else
			{
				SelectAllTitle = StringService.GetLocalizedString("migrate_selectalltitle");
			}

			((Command)BottomButtonCommand).ChangeCanExecute();
		}

		public override void OpenSelectItemPage()
		{
			// Selecting a row behaves like tapping its right image, so both paths toggle the tick
			// in the same way.
			OnRightImageTapped(_selectedItem);
		}

		public override void Add()
		{
		}
	}
}
