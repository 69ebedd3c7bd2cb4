using System.Collections.ObjectModel;
using Core.UI.SyncTasks;
using Core.UI.Views;
using Xamarin.Forms;
using System.Windows.Input;
using Core.Utility.Services;

using Core.UI.Utility;
using Xamarin.Forms.Xaml;
using Core.Authentication.CloudAuthenticationServices;
using Core.Utility.Custom;
using Core.Utility;
using Core.Utility.Messages;

namespace Core.UI.ViewModels
{
    /// <summary>
    /// Menu List View Model
    /// </summary>
    public class MasterPageViewModel : AuthorizedViewModelBase
    {
        #region Private Variables

        /// <summary>
        /// Contact Number
        /// </summary>
        string phonenumber = "+15555550100";

        /// <summary>
        /// Email Id
        /// </summary>
        string email = "support@vendor.example";

        /// <summary>
        /// Producer name
        /// </summary>
        string producername = string.Empty;

        /// <summary>
        /// Is subtitile available
        /// </summary>
        private bool _isSubTitleAvailable = false;

        /// <summary>
        /// App background color
        /// </summary>
        private Color _appBackgroundColor;

        /// <summary>
        /// Collection of all items
        /// </summary>
        private ObservableCollection<TextMenuItem> _allItems = new ObservableCollection<TextMenuItem>();

        /// <summary>
        /// Command to login
        /// </summary>
        private ICommand _loginCommand;

        /// <summary>
        /// User Name, Company name and user type
        /// </summary>
        private string _username;
        private string _companyName;
        private string _userRole;

        /// <summary>
        /// Command to logout
        /// </summary>
        private ICommand _logoutCommand;

        /// <summary>
        /// Is logged in
        /// </summary>
        private bool _isLogoutVisible;

        /// <summary>
        /// Is logged out
        /// </summary>
        private bool _isLoginVisible;

        /// <summary>
        /// Login profile
        /// </summary>
        private ImageSource _profileLogo;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MasterPageViewModel"/> class.
        /// </summary>
        /// <param name="page">The page.</param>
        public MasterPageViewModel(Page page) : base(page)
        {
            this.AppBackgroundColor = ThemeManager.Current.BackgroundColor;
            IsSubTitleAvailable = false;
            this.SetUpLogin();
            this.SetUpLogout();
            this.TextColor = ThemeManager.Current.TextColor;
            LoadSideMenuItems();            
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the all items.
        /// </summary>
        /// <value>
        /// All items.
        /// </value>
        public ObservableCollection<TextMenuItem> AllItems
        {
            get
            {
                return _allItems;
            }

            set
            {
                _allItems = value;
                OnPropertyChanged("AllItems");
            }
        }

        /// <summary>
        /// Gets or sets the side bar title.
        /// </summary>
        /// <value>
        /// The side bar title.
        /// </value>
        public string SidebarTitle { get; set; }
        /// <summary>
        /// Gets or sets the side bar sub title.
        /// </summary>
        /// <value>
        /// The side bar sub title.
        /// </value>
        public string SidebarSubTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sub title available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is sub title available; otherwise, <c>false</c>.
        /// </value>
        public bool IsSubTitleAvailable
        {
            get
            {
                return _isSubTitleAvailable;
            }
            set
            {
                _isSubTitleAvailable = value;
                IsLoginLogoutAvailable = !IsSubTitleAvailable;
                OnPropertyChanged("IsSubTitleAvailable");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is login logout available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is login logout available; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoginLogoutAvailable { get; set; }

        /// <summary>
        /// Gets or sets the color of the app background.
        /// </summary>
        /// <value>
        /// The color of the app background.
        /// </value>
        public Color AppBackgroundColor
        {
            get
            {
                return _appBackgroundColor;
            }

            set
            {
                _appBackgroundColor = value;
                OnPropertyChanged("AppBackgroundColor");
            }
        }

        /// <summary>
        /// Command to login
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                return _loginCommand;
            }

            set
            {
                _loginCommand = value;
                OnPropertyChanged(nameof(LoginCommand));
            }
        }

        /// <summary>
        /// User Name
        /// </summary>
        public string UserName
        {
            get
            {
                return _username;
            }

            set
            {
                _username = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Company Name
        /// </summary>
        public string CompanyName
        {
            get
            {
                return _companyName;
            }

            set
            {
                _companyName = value;
                OnPropertyChanged(nameof(CompanyName));
            }
        }

        /// <summary>
        /// User Role
        /// </summary>
        public string UserRole
        {
            get
            {
                return _userRole;
            }

            set
            {
                _userRole = value;
                OnPropertyChanged(nameof(UserRole));
            }
        }

        /// <summary>
        /// Command to logout
        /// </summary>
        public ICommand LogoutCommand
        {
            get
            {
                return _logoutCommand;
            }

            set
            {
                _logoutCommand = value;
                OnPropertyChanged(nameof(LogoutCommand));
            }
        }

        /// <summary>
        /// Is logout visible
        /// </summary>
        public bool IsLogoutVisible
        {
            get
            {
                return _isLogoutVisible;
            }

            set
            {
                _isLogoutVisible = value;
                OnPropertyChanged(nameof(IsLogoutVisible));
                this.IsLoginVisible = !this.IsLogoutVisible;
            }
        }

        /// <summary>
        /// Is Login Visible
        /// </summary>
        public bool IsLoginVisible
        {
            get
            {
                return _isLoginVisible;
            }

            set
            {
                _isLoginVisible = value;
                OnPropertyChanged(nameof(IsLoginVisible));
            }
        }

        /// <summary>
        /// Login Profile Image
        /// </summary>
        public ImageSource ProfileLogo
        {
            get
            {
                return _profileLogo;
            }

            set
            {
                _profileLogo = value;
                OnPropertyChanged(nameof(ProfileLogo));
            }
        }
        #endregion

        #region Login and Logout
        /// <summary>
        /// Sets up login.
        /// </summary>
        private void SetUpLogin()
        {
            this.ProfileLogo = "profileicon.png";
            this.IsLogoutVisible = false;
            this.LoginCommand = new Command((param) => this.Login());
            this.LoggedInAccount = Core.Authentication.Model.Account.Current;
        }

        /// <summary>
        /// Logins this instance.
        /// </summary>
        private void Login()
        {
            if (ServiceLocator.GetService<INavigationService>().GetRootPage() is MainPage)
            {
                ((MainPage)ServiceLocator.GetService<INavigationService>().GetRootPage()).OnToggleRequest();
            }
            ServiceLocator.GetService<INavigationService>().NavigateAsync("Login");
        }

        /// <summary>
        /// Sets up logout.
        /// </summary>
        private void SetUpLogout()
        {
            if (this.LoggedInAccount != null && this.LoggedInAccount.UserName != null && this.LoggedInAccount.LanviNoLoggedIn)
            {
                this.IsLogoutVisible = true;
                this.UserName = this.LoggedInAccount.UserName;
                this.CompanyName = this.LoggedInAccount.CompanyName;
                this.UserRole = this.LoggedInAccount.Role;
                this.ProfileLogo = this.LoggedInAccount.GetAvatarImageSource();
                this.LogoutCommand = new Command((param) => this.Logout());
            }
        }

        /// <summary>
        /// Logouts this instance.
        /// </summary>
        private void Logout()
        {
            MessagingCenter.Send<object, Message>(this, "message",
                   new Message()
                   {
                       Type = MessageType.ResponseSuccess,
                       Text = StringService.GetLocalizedString("logout_success")
                   });

            var cloudService = ServiceLocator.GetService<ICloudAuthenticationServiceManager>();
            #pragma warning disable
            cloudService.LogoutSmartRockAsync();
            #pragma warning restore
            this.IsLogoutVisible = false;
            this.ProfileLogo = "profileicon.png";
            LoadSideMenuItems();
            SyncDeviceInfoTaskManager.SyncDeviceInformation();
            SyncCloudTaskManager.InitialPeriodicSync();
        }
        #endregion

        #region Menu Item
        /// <summary>
        /// Load all side menu item list
        /// </summary>
        private void LoadSideMenuItems()
        {
            AllItems.Clear();

            Core.DAL.DBModel.Producer seletedProducer =  null;
                seletedProducer =  SelectedProducerManager.SelectedProducer;
           
            string ProducerTitle = seletedProducer?.Name ??   StringService.GetLocalizedString("all_app_name_lanvino");
            SidebarTitle = ProducerTitle;
            SidebarSubTitle = ProducerTitle;
            OnPropertyChanged("SidebarTitle");
            OnPropertyChanged("SidebarSubTitle");
            if (seletedProducer != null)
            {
                phonenumber = seletedProducer.PhoneNumber;
                email = seletedProducer.Email;
                producername = seletedProducer.Name;
            }

            if (this.LoggedInAccount == null || this.LoggedInAccount.ArchiveProjectGranted)
            {
                AllItems.Add(new TextMenuItem
                {
                    Title = StringService.GetLocalizedString("all_archived_project"),
                    IsBorderVisible = true,
                    Command = new Command(OpenArchivedProjects)
                });
            }

            if (GlobleValues.App != AppType.EvraVel)
            {
                AllItems.Add(new TextMenuItem
                {
                    Title = GlobleValues.App == AppType.SmartRock ? StringService.GetLocalizedString("side_bar_mix") : StringService.GetLocalizedString("side_bar_sc_mix"),
                    IsBorderVisible = GlobleValues.App == AppType.SmartRock,
                    Command = new Command(OpenMixPage)
                });
            }

            if (GlobleValues.App == AppType.LanviNo)
            {
                AllItems.Add(new TextMenuItem
                {
                    Title = StringService.GetLocalizedString("side_bar_changeproducer"),
                    IsBorderVisible = true,
                    Command = new Command(ChangeProducer)
                });
            }

            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("all_settings"),
                IsBorderVisible = true,
                Command = new Command(OpenSettings)
            });

            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("side_bar_find_sensors"),
                IsBorderVisible = true,
                Command = new Command(OpenScanning)
            });
            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("all_help"),
                Command = new Command(OpenHelp)
            });
            
            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("all_contact_us"),
                IsBorderVisible = true,
                Command = new Command(OpenContactUsDialog)
            });

            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("all_about"),
                Value = ServiceLocator.GetService<IAppInfo>().AppVersion,
                IsBorderVisible = true,
                Command = new Command(OpenAboutPage)
            });

            OnPropertyChanged("AllItems");
        }

        /// <summary>
        /// Open about Page
        /// </summary>
        private void OpenAboutPage()
        {
            ServiceLocator.GetService<INavigationService>().NavigateAsync("About");

        }
        /// <summary>
        /// Open Archived project
        /// </summary>
        private void OpenArchivedProjects()
        {
            ServiceLocator.GetService<INavigationService>().NavigateAsync("ArchivedProjects");
        }

        /// <summary>
        /// Open mix page
        /// </summary>
        private void OpenMixPage()
        {
            ServiceLocator.GetService<INavigationService>().NavigateAsync("SCMixes", SCMixesPageOpenType.View);
        }

        /// <summary>
        /// Open Producers
        /// </summary>
        private void ChangeProducer()
        {
            ServiceLocator.GetService<INavigationService>().NavigateAsync("Producers");
        }

        /// <summary>
        /// Open Setting
        /// </summary>
        private void OpenSettings()
        {
            ServiceLocator.GetService<INavigationService>().NavigateAsync("Settings");
        }
        /// <summary>
        /// Open Sensor Page
        /// </summary>
        private void OpenScanning()
        {
            ServiceLocator.GetService<INavigationService>().NavigateAsync("SensorsScanning");
        }

        /// <summary>
        /// Open Tutorial List
        /// </summary>
        private void OpenHelp()
        {
                Core.Utility.ServiceLocator.GetService<Core.Utility.Services.INavigationService>().NavigateAsync("TutorialsListView");
        }

        /// <summary>
        /// Opens the contact us.
        /// </summary>
        private void OpenContactUsDialog()
        {
            MessagingCenter.Send<object, Message>(this, "message", new Message()
            {
                Type = MessageType.YesNoQuestion,
                Text = StringService.GetLocalizedString("side_bar_contact_us_confirmation"),
                ConfirmAction = () =>
                {
                    System.Collections.Generic.List<string> contactlist = new System.Collections.Generic.List<string>();
                    contactlist.Add(phonenumber);
                    contactlist.Add(email);
                    contactlist.Add(producername);
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Type = MessageType.OpenContactPopUp,
                        ReferenceContentPage=(ContentPage)ContextPage,
                        ContactDetails= contactlist

                    });
                    
                }
            });
        }
        #endregion
    }
}
