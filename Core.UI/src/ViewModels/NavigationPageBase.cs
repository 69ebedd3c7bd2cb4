/*
 * Base view model for pages with a navigation bar. It holds the bar's bindable state (header text,
 * colours, menu image, sort and options visibility) and the commands behind the bar's buttons. The
 * constructor ties the view model to its page and turns the page's Appearing and Disappearing
 * events into calls to overridable hooks on the main thread. InitializeToolBar fills in the bar
 * state. Subclasses can expose a Project so that the archived, demo and read-only checks apply,
 * and the TraceEvent helpers publish tracking messages on the "message" channel of
 * MessagingCenter.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.Generic;
using Core.Utility.Custom;
using Core.Utility;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.UI.SyncTasks;
using Core.UI.Views;
using Core.Utility.Messages;
using Core.Utility.Properties;
using Core.Utility.Services;
using Core.DAL.DBModel;

namespace Core.UI.ViewModels
{
	/// <summary>
	/// Navigation page base.
	/// Any UI View with navigation bar should derived from this base
	/// </summary>
	public abstract class NavigationPageBase : ImpNotifyPropertyChangedBase
	{
		public NavigationPageOpenType PageOpenAs { get; set; }

		/// <summary>
		/// Gets the context page.
		/// </summary>
		/// <value>The context page.</value>
		protected Page ContextPage { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="NavigationPageBase" /> class.
		/// </summary>
		/// <param name="page">Page.</param>
		public NavigationPageBase(Page page)
		{
			// MenuItems starts as an empty list so that bindings never see null before a page adds
			// items.
			MenuItems = new List<ImageMenuItem>();
			ContextPage = page;
			IsMenuImageVisible = true;
			// Turns on the iOS safe area for the page, so its content is laid out inside the
			// device's safe insets.
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(ContextPage.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			//set the page subscribe to the appearing event
			ContextPage.Appearing += (sender, e) =>
			{
				// The hooks are posted to the main thread, so overrides can change bound UI state.
				// They run after the event handler has returned, not inside it.
				Device.BeginInvokeOnMainThread(() =>
				{
					OnPageAppearing();
				});
			};
			//set the page subscribe to the disappearing event
			ContextPage.Disappearing += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					OnPageDisAppearing();
				});
			};
		}

		string subtitle;
		public string Subtitle
		{
			get { return subtitle; }
			set { subtitle = value; OnPropertyChanged("Subtitle"); }
		}


		/// <summary>
		/// Derived classes set this when a navigation action starts so that repeated taps are
		/// ignored. It is cleared each time the page appears.
		/// </summary>
		protected bool AboutToLeave;
		/// <summary>
		/// Raises the page appearing event.
		/// </summary>
		public virtual void OnPageAppearing()
		{
			AboutToLeave = false;
		}

		/// <summary>
		/// Raises the page dis appearing event.
		/// </summary>
		public virtual void OnPageDisAppearing()
		{
		}

		List<ImageMenuItem> _menuItems;
		public List<ImageMenuItem> MenuItems
		{
			get { return _menuItems; }
			set { _menuItems = value; OnPropertyChanged("MenuItems"); }
		}

		public void TraceEvent(string eventName, IEntity dbEntity)
		{
			// The entity must not be null, because its UUID and name are read while the properties
			// dictionary is built.
			MessagingCenter.Send<object, Message>(this, "message", new Message()
			{
				Type = Core.Utility.Messages.MessageType.TRACK,
				Text = eventName,
				Properties = new Dictionary<string, string> {

					{ "uuid", dbEntity.UUID},
					{ "name", dbEntity.Name},
				}
			});
		}

		public void TraceEvent(string eventName, string text = null)
		{
			
			// The optional text is sent under the name key even when it is null.
			MessagingCenter.Send<object, Message>(this, "message", new Message()
			{
				Type = Core.Utility.Messages.MessageType.TRACK,
				Text = eventName,
				Properties = new Dictionary<string, string> {

					{ "name", text},
				}
			});
		}
		public Color TitleColor
		{
			get { return Color.Gray; }
		}

		/// <summary>
		/// Defaults to null, which makes the archived, demo and read-only checks below all return
		/// false. Derived view models override it to supply their project.
		/// </summary>
		protected virtual Project Project
		{
			get { return null; }
		}

		protected bool IsArchivedEntity()
		{
			return this.Project != null && this.Project.IsArchived;
		}

		protected bool IsDemoEntity()
		{
			return this.Project != null && this.Project.IsDemo;
		}

		protected bool IsReadOnlyEntity()
		{
			return this.Project != null && this.Project.IsReadOnly;
		}

		protected virtual bool IsDemoOrReadOnly()
		{
			// Demo is checked before read-only, so a project that is both gets only the view-only
			// warning. Each warning names the project, and the method returns true so the caller
			// can stop the edit; false means editing may go on.
			if (IsDemoEntity())
			{
				MessagingCenter.Send<object, Message>(this, "message", new Message
                {
					Text = string.Format(StringService.GetLocalizedString("all_template_msg_only_for_view"), this.Project?.Name),
					Code = MessageCode.TempleteOnlyForView,
                    Type = MessageType.WARNING
                });
				return true;
			}

			if (IsReadOnlyEntity())
			{
				MessagingCenter.Send<object, Message>(this, "message", new Message
				{
					Text = string.Format(StringService.GetLocalizedString("all_template_msg_project_read_only"), this.Project?.Name),
					Code = MessageCode.TempleteOnlyForRead,
					Type = MessageType.WARNING
				});
				return true;
			}

			return false;
		}

		/// <summary>
		/// Backbuttons the pressed.
		/// </summary>
		/// <param name="ob">Ob.</param>
		public virtual void BackButtonPressed(object ob)
		{
			ServiceLocator.GetService<INavigationService>().GoBack();
		}

		/// <summary>
		/// Overridable sort action wired to ToolbarRightButtonCommand. The base version only logs.
		/// </summary>
		public virtual async void SortList(object obj)
		{
			Logger.Message("Sorting Sensors");
		}

		string _headerText;
		string _sortText;

		bool _isMoreOptionsMenuVisible;
		ImageSource _menuImage;

		ICommand _sideMenuTapCommand;
		ICommand _sortTapCommand;
		ICommand _moreOptionsMenuCommand;

		Color _textColor;
		Color _backgroundColor;
		LineBreakMode _truncationMethod;
		bool _isSortVisible;
		bool _isMenuImageVisible;

		public void InitializeToolBar(string title, bool isMainPage = false, bool isOptionVisible = false, ICommand moreOptionsMenuCommand = null, bool isSortVisible = false, LineBreakMode lineBreakMode = LineBreakMode.TailTruncation, bool isMenuImageVisible = true)
		{
			// Outside production, the environment name is appended to the title, for example the
			// title followed by (Testing). Any other environment name leaves HeaderText unchanged.
			switch(AppProperties.Instance().Environment)
			{
				case "Production":
					HeaderText = title;
					break;
				case "Testing":
					HeaderText = title + "(Testing)";
					break;
				case "Development":
					HeaderText = title + "(Development)";
					break; 
				case "Local":
					HeaderText = title + "(Local)";
					break;
			}
			BackgroundColor = ThemeManager.Current.BackgroundColor;
			TextColor = ThemeManager.Current.TextColor;
			// When the menu image is hidden, MenuImage becomes null and the tap command keeps
			// whatever it held before.
			if (isMenuImageVisible)
			{
				if (isMainPage)
				{
					// On a main page, the hamburger image toggles the side menu, but only when the
					// app root is a MainPage. The command is assigned through the field, so no
					// SideMenuTapCommand change notification is raised here.
					MenuImage = ImageSource.FromFile("hamburger");
					_sideMenuTapCommand = new Command(() =>
					{
						if (GlobleValues.AppRootPage is MainPage)
						{
							((MainPage)GlobleValues.AppRootPage).OnToggleRequest();
						}
					});
				}
				else
				{
					// Other pages get a back image whose command calls the overridable
					// BackButtonPressed, which by default goes back one page.
					MenuImage = ImageSource.FromFile("all_backbtn");
					_sideMenuTapCommand = new Command<Object>(BackButtonPressed);
				}
			}
			else
			{
				MenuImage = null;
			}
			// The right toolbar button always runs SortList, whether or not the sort control is
			// visible.
			ToolbarRightButtonCommand = new Command<object>(SortList);
			_moreOptionsMenuCommand = moreOptionsMenuCommand;
			IsMoreOptionsMenuVisible = isOptionVisible;
			SortText = StringService.GetLocalizedString("scan_sensor_sort");
			IsSortVisible = isSortVisible;
			TruncationMethod = lineBreakMode;
		}

		public Color BackgroundColor
		{
			get { return _backgroundColor; }
			set { _backgroundColor = value; OnPropertyChanged("BackgroundColor"); }
		}

		public LineBreakMode TruncationMethod
		{
			get { return _truncationMethod; }
			set { _truncationMethod = value; OnPropertyChanged("TruncationMethod"); }
		}

		public Color TextColor
		{
			get { return _textColor; }
			set { _textColor = value; OnPropertyChanged("TextColor"); }
		}

		public string HeaderText
		{
			get { return _headerText; }
			set { _headerText = value; OnPropertyChanged("HeaderText"); }
		}

		public string SortText
		{
			get { return _sortText; }
			set { _sortText = value; OnPropertyChanged("SortText"); }
		}

		public ImageSource MenuImage
		{
			get { return _menuImage; }
			set { _menuImage = value; OnPropertyChanged("MenuImage"); }
		}

		/// <summary>
		/// Gets or sets the side menu tap command.
		/// </summary>
		/// <value>The menu tap command.</value>
		public ICommand SideMenuTapCommand
		{
			get { return _sideMenuTapCommand; }
			set { _sideMenuTapCommand = value; OnPropertyChanged("SideMenuTapCommand"); }
		}

		/// <summary>
		/// Gets or sets the sort tap command.
		/// </summary>
		/// <value>The menu tap command.</value>
		public ICommand ToolbarRightButtonCommand
		{
			get { return _sortTapCommand; }
			set { _sortTapCommand = value; OnPropertyChanged("ToolbarRightButtonCommand"); }
		}

		public bool IsMoreOptionsMenuVisible
		{
			get { return _isMoreOptionsMenuVisible; }
			set { _isMoreOptionsMenuVisible = value; OnPropertyChanged("IsMoreOptionsMenuVisible"); }
		}

		public bool IsSortVisible
		{
			get { return _isSortVisible; }
			set { _isSortVisible = value; OnPropertyChanged("IsSortVisible"); }
		}

		public bool IsMenuImageVisible
		{
			get { return _isMenuImageVisible; }
			set { _isMenuImageVisible = value; OnPropertyChanged("IsMenuImageVisible"); }
		}
	}
}
