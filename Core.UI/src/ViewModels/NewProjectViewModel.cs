/*
 * View model for a page that either creates a new project or edits an existing one, depending on
 * whether a project is passed in. Changes go to a separate Entity. SaveAsync writes it through
 * SaveData under the database lock, then reports the outcome and navigates.
 */
using System;

using Xamarin.Forms;
using Core.DAL.DBModel;
using Core.Utility.Services;
using Core.Utility.Messages;
using Core.UI.SyncTasks;
using Core.Utility;
using System.Threading.Tasks;

namespace Core.UI.ViewModels
{
	public class NewProjectViewModel : DetailViewModelBase<Project>
	{
		public NewProjectViewModel(Project project, ContentPage page) : base(page)
		{
			if (project != null)
			{
				// In edit mode the passed project is kept as OriginalEntity, and a fresh Project
				// receives copies of its primitive fields. Edits on Entity therefore reach storage
				// only when Update is called with both objects.
				OriginalEntity = project;
				Entity = new Project();
				VersusTool<Project, Project>.CopyPrimitiveFields(project, Entity);
				OpenPageFor = DetailPageOpenType.Edit;
				InitializeToolBar(StringService.GetLocalizedString("new_project_title_edit"), false, false, isMenuImageVisible: true);
				IsOptionalSettingsVisible = true;
				ButtonText = StringService.GetLocalizedString("all_update");
			}
			else
			{
				Entity = new Project();
				// In create mode, OriginalEntity is a blank project that shares the new entity's
				// UUID.
				OriginalEntity = new Project()
				{
					UUID = Entity.UUID
				};
				OpenPageFor = DetailPageOpenType.Create;
				InitializeToolBar(StringService.GetLocalizedString("new_project_title_new"), false, false, isMenuImageVisible: true);
				
				ButtonText = StringService.GetLocalizedString("all_done");
			}
		}

		protected override Project Project
		{
			get
			{
				// Only a project being edited is exposed, so the base class's demo and read-only
				// checks never apply while creating.
				if (OpenPageFor == DetailPageOpenType.Edit)
				{
					return this.Entity;
				}
				return null;
			}
		}

		public bool SaveData()
		{
			bool success = false;
			// Add and Update both run while holding the shared database lock.
			lock (ThreadResourceManager.DBLocker)
			{
				if (OpenPageFor == DetailPageOpenType.Create)
				{
					success = DalServiceManager.Add(Entity);
				}
				else
				{
					success = DalServiceManager.Update(Entity, OriginalEntity);
				}
			}
			return success;
		}

		public override async Task SaveAsync()
		{
			var isSuccess = SaveData();
			if (isSuccess)
			{
				// Listeners on i_update_data are told to refresh before any navigation. After a
				// create, the form closes and the Sections page opens for the new project.
				MessagingCenter.Send<object, object>(this, "i_update_data", null);
				if (OpenPageFor == DetailPageOpenType.Create)
				{
					MessagingCenter.Send<object, Message>(this, "message", new Message()
					{
						Type = MessageType.INFO,
						Text = StringService.GetLocalizedString("new_project_add_success"),
					});
					ServiceLocator.GetService<INavigationService>().GoBack();
					await ServiceLocator.GetService<INavigationService>().NavigateAsync("Sections", this.Entity);
				}
				else
				{
					MessagingCenter.Send<object, Message>(this, "message", new Message()
					{
						Type = MessageType.INFO,
						Text = StringService.GetLocalizedString("new_project_update_success"),
					});
					ServiceLocator.GetService<INavigationService>().GoBack();
				}
			}
			else
			{
				MessagingCenter.Send<object, Message>(this, "message", new Message()
				{
					Type = MessageType.ErrorMessage,
					Text = StringService.GetLocalizedString("all_save_fail"),
				});
			}
		}

		public string Address
		{
			get
			{
				return Entity.LocationAddress;
			}
			set
			{
				// An empty address is stored as null. Commands then re-evaluate whether they can
				// run.
				if (string.IsNullOrEmpty(value))
				{
					Entity.LocationAddress = null;
				}
				else
				{
					Entity.LocationAddress = value;
				}
				OnPropertyChanged ("Address");
				ReEvaluateExecutionOfCommands();
			}
		}

		string _buttonText;
		public string ButtonText
		{
			get { return _buttonText; }
			set { _buttonText = value; OnPropertyChanged("ButtonText"); }
		}
	}
}
