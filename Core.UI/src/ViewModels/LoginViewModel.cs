/*
 * Drives a login screen. The Username and Password setters call CheckLoginEnabled, which sets
 * IsLoginEnabled, and that setter refreshes the CanExecute of LoginCommand so the button follows
 * the input. Running LoginCommand builds a cloud-based Account, awaits LoginTaskManager.Login and
 * reads the logged-in flag that matches GlobleValues.App. On success it starts a project sync,
 * stops periodic sync, may sync device info, posts a success message and pushes the Splash page as
 * root. On failure it chooses a localized reason for FailureMessage and shows it. The sign-up,
 * forgot-password and skip commands only navigate.
 */
using Core.Authentication.Model;
using Core.DAL.DBModel;
using Core.UI.SyncTasks;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Messages;
using Core.Utility.Properties;
using Core.Utility.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    /// <summary>
    /// Authorized View Model Base implementation for Login Page
    /// </summary>
    public class LoginViewModel : AuthorizedViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Is login button enabled
        /// </summary>
        private bool _isLoginEnabled;

        /// <summary>
        /// User name
        /// </summary>
        private string _userName;
        /// <summary>
        /// password
        /// </summary>
        private string _password;
        /// <summary>
        /// Is failure message visible
        /// </summary>
        private bool _failureMessageVisible;
        /// <summary>
        /// Failure message
        /// </summary>
        private string _failureMessage;

        /// <summary>
        /// Command to login
        /// </summary>
        private ICommand _loginCommand;
        /// <summary>
        /// command to Open sign up page
        /// </summary>
        private ICommand _openSignUpPageCommand;
        /// <summary>
        /// command to Open forgot password page
        /// </summary>
        private ICommand _forgotPasswordPageCommand;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        /// <param name="page">The page.</param>
        public LoginViewModel(ContentPage page) : base(page)
        {
            // The handler runs on every Appearing, not just the first one, so each time the page
            // is shown a new SyncProjects(true, Cloudbased) call starts. The task it returns is
            // sent in a BusyLoadingProjects message under the "message" key.
            this.ContextPage.Appearing += (sender, e) =>
            {
                MessagingCenter.Send<object, Message>(this, "message",
                   new Message()
                   {
                       Type = MessageType.BusyLoadingProjects,
                       Text = StringService.GetLocalizedString("foreground_sync"),
                       TaskDuringLoading = SyncCloudTaskManager.SyncProjects(true, Core.Authentication.Model.AccountType.Cloudbased)
                   });
            };

            // The logo is the same for every app type, while the description text depends on
            // GlobleValues.App.
            this.ImageSource = "splashscreen_giateclogo.png";
            // Only three AppType values are handled. For any other value DescripitionText stays
            // null, and HeaderText then copies that null.
            switch (GlobleValues.App)
            {
                case AppType.EvraVel:
                    this.DescripitionText = StringService.GetLocalizedString("all_app_name_evravel");
                    break;
                case AppType.SmartRock:
                    this.DescripitionText = StringService.GetLocalizedString("all_app_name_smartrock");
                    break;
                case AppType.LanviNo:
                    this.DescripitionText = StringService.GetLocalizedString("all_app_name_lanvino");
                    break;
            }

            // Page style
            this.HeaderText = this.DescripitionText;
            // Colors come from GTColor when the page is built. A later theme change does not
            // update them here.
            this.BackgroundColor = GTColor.getLannelorBaseColor();
            this.TextColor = GTColor.getButtonTextColor();

            // initialize local field
            this.FailureMessageVisible = false;
            // The failure text starts empty rather than null and is hidden until a login attempt
            // fails.
            this.FailureMessage = "";
            // This setter calls ReEvaluateExecutionOfCommands before LoginCommand is assigned
            // below, so that method has to tolerate a null command.
            this.IsLoginEnabled = false;

            // initialize command
            this.LoginCommand = new Command(async () => await ExecuteLogin(), () => IsLoginEnabled);
            // The lambda parameter named async is only the command parameter, which is ignored.
            // The lambda itself runs synchronously.
            this.OpenSignUpPageCommand = new Command((async) => Signup());
            this.ForgotPasswordPageCommand = new Command((async) => ForgotPassword());
        }

        /// <summary>
        /// Execute Login
        /// </summary>
        private async Task ExecuteLogin()
        {
            // ExecuteLogin is reached through LoginCommand, whose CanExecute needs both fields to
            // be non-null. Only the user name is trimmed; the password is sent exactly as typed.
            Account account = new Account(Core.Authentication.Model.AccountType.Cloudbased)
            {
                // remove whitespace from email para 
                // Some eMail Client add whitespace at the end of email address
                UserName = this.Username.Trim(),
                Password = this.Password
            };
            // Both values start as failure. If Login returns null or a non-Account object, the
            // cast below yields null and the login_fail branch is taken.
            Account accountAfterValidation = null;
            bool isLoginSuccessfull = false;
            try
            {
                // The second argument to Login is true. Exceptions other than the two caught below
                // are not handled in this method.
                accountAfterValidation = await LoginTaskManager.Login(account, true) as Account;

                // Each app type checks its own logged-in flag on the returned account. For an app
                // value outside these three cases, isLoginSuccessfull stays false.
                switch (GlobleValues.App)
                {
                    case AppType.SmartRock:
                        isLoginSuccessfull = accountAfterValidation?.SmartRockLoggedIn ?? false;
                        break;
                    case AppType.EvraVel:
                        isLoginSuccessfull = accountAfterValidation?.EvraVelLoggedIn ?? false;
                        break;
                    case AppType.LanviNo:
                        isLoginSuccessfull = accountAfterValidation?.LanviNoLoggedIn ?? false;
                        break;
                }

                if (isLoginSuccessfull)
                {
                    #pragma warning disable
                    SyncCloudTaskManager.SyncProjects(false, Core.Authentication.Model.AccountType.Cloudbased);// Responsible for syncing offline data into cloud and cloud data into offline database
                    #pragma warning restore
                    // Periodic sync is stopped after the one-off sync above has been started.
                    SyncCloudTaskManager.StopPeriodicSync();
                    // Device information is synced only when the app is not in mockup mode.
                    if (!GlobleValues.IsMockup)
                    {
                        SyncDeviceInfoTaskManager.SyncDeviceInformation();
                    }

                    // The success message is posted before navigating away, using the same
                    // "message" channel as the other notices.
                    MessagingCenter.Send<object, Message>(this, "message", new Message()
                    {
                        Type = MessageType.ResponseSuccess,
                        Text = StringService.GetLocalizedString("login_success"),
                    });
                    // PushAsyncAsRoot is not awaited, so ExecuteLogin finishes as soon as the push
                    // has begun.
                    ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Splash", SplashPageOpenType.Transition);

                }
                else
                {
                    // The message is made visible first, and the text is then picked by the checks
                    // below.
                    FailureMessageVisible = true;
                    // Company grants are checked before user grants, and the permission check
                    // comes only after the app-specific grant checks. For example, a LanviNo
                    // account whose company is granted but whose user is not ends with
                    // login_user_lanvino_not_granted. The EvraVel branches read the SmartRock
                    // grant flags but set EvraVel-specific messages.
                    if (accountAfterValidation == null)
                        FailureMessage = StringService.GetLocalizedString("login_fail");
                    else
                    {
                        if (GlobleValues.App == AppType.EvraVel && !accountAfterValidation.CompanySmartRockGranted)
                            FailureMessage = StringService.GetLocalizedString("login_company_evravel_not_granted");
                        else if (GlobleValues.App == AppType.EvraVel && !accountAfterValidation.UserSmartRockGranted)
                            FailureMessage = StringService.GetLocalizedString("login_user_evravel_not_granted");
                        else if (GlobleValues.App == AppType.SmartRock && !accountAfterValidation.CompanySmartRockGranted)
                            FailureMessage = StringService.GetLocalizedString("login_company_smartrock_not_granted");
                        else if (GlobleValues.App == AppType.SmartRock && !accountAfterValidation.UserSmartRockGranted)
                            FailureMessage = StringService.GetLocalizedString("login_user_smartrock_not_granted");
                        else if (GlobleValues.App == AppType.LanviNo && !accountAfterValidation.CompanyLanviNoGranted)
                            FailureMessage = StringService.GetLocalizedString("login_company_lanvino_not_granted");
                        else if (GlobleValues.App == AppType.LanviNo && !accountAfterValidation.UserLanviNoGranted)
                            FailureMessage = StringService.GetLocalizedString("login_user_lanvino_not_granted");
                        else if (accountAfterValidation.Permissions == null || accountAfterValidation.Permissions.Count == 0)
                            FailureMessage = StringService.GetLocalizedString("login_no_permission");
                        else
                            FailureMessage = StringService.GetLocalizedString("login_fail");
                    }
                }
            }
            catch (InvalidTokenException)
            {
                // An InvalidTokenException is reported to the user as an incorrect password.
                FailureMessageVisible = true;
                FailureMessage = StringService.GetLocalizedString("login_password_incorrect");
            }
            catch (BadRequestException)
            {
                // User does not exit with given email Id
                FailureMessageVisible = true;
                // A BadRequestException gets the same generic text as a null account.
                FailureMessage = StringService.GetLocalizedString("login_fail");
            }
        }

        /// <summary>
        /// Open sign up page
        /// </summary>
        private void Signup()
        {
            // Opens the LoginWebLinks page and passes it a fixed sign-up address as the navigation
            // parameter.
            ServiceLocator.GetService<INavigationService>().NavigateAsync("LoginWebLinks", "https://www.signup.example/cloud-signup/");
        }

        /// <summary>
        /// forgot password 
        /// </summary>
        private void ForgotPassword()
        {
            // The forgot-password address is read from AppProperties each time, so it is not fixed
            // in this class.
            ServiceLocator.GetService<INavigationService>().NavigateAsync("LoginWebLinks", AppProperties.Instance().ForgotPasswordLink);
        }

        /// <summary>
        /// re-trigger the execution of commands so that click events work properly
        /// </summary>
        public void ReEvaluateExecutionOfCommands()
        {
            // LoginCommand is still null while the constructor first sets IsLoginEnabled.
            if (this.LoginCommand != null)
            {
                // ChangeCanExecute raises CanExecuteChanged, so the bound button queries
                // IsLoginEnabled again.
                var command = this.LoginCommand as Command;
                command.ChangeCanExecute();
            }
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Is login button enabled
        /// </summary>
        public bool IsLoginEnabled
        {
            get
            {
                return _isLoginEnabled;
            }

            set
            {
                // The setter always raises PropertyChanged and refreshes the command, even when
                // the value does not change.
                _isLoginEnabled = value;
                OnPropertyChanged(nameof(IsLoginEnabled));

                // re-trigger the execution of commands so that click events work properly
                ReEvaluateExecutionOfCommands();
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        public string ImageSource { get; set; }

        /// <summary>
        /// Gets or sets the descripition text.
        /// </summary>
        /// <value>
        /// The descripition text.
        /// </value>
        public string DescripitionText { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        public string Username
        {
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
                OnPropertyChanged(nameof(Username));

                // The check runs on every change to the user name, so the button state follows
                // each keystroke.
                CheckLoginEnabled();
            }
        }

        /// <summary>
        /// password
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                // The check also runs on every password change, so clearing the password disables
                // the button.
                CheckLoginEnabled();
            }
        }

        /// <summary>
        /// Checks the login enabled.
        /// </summary>
        private void CheckLoginEnabled()
        {
            // A null field disables login. The user name is trimmed but the password is not: "  "
            // with "x" gives false, while "a" with " " gives true because " " has length 1.
            if (this.Username != null && this.Password != null)
            {
                if (this.Username.Trim().Length > 0 && this.Password.Length > 0)
                {
                    this.IsLoginEnabled = true;
                    return;
                }
                this.IsLoginEnabled = false;
                return;
            }
            this.IsLoginEnabled = false;
            return;

        }

        /// <summary>
        /// Background Color for Login button
        /// </summary>
        public Color BtnBackgroundColor { get; set; }

        /// <summary>
        /// Login button text color
        /// </summary>
        public Color BtnTextColor { get; set; }

        /// <summary>
        /// Is failure message visible
        /// </summary>
        public bool FailureMessageVisible
        {
            get
            {
                return _failureMessageVisible;
            }

            set
            {
                _failureMessageVisible = value;
                OnPropertyChanged(nameof(FailureMessageVisible));
            }
        }

        /// <summary>
        /// Failure message
        /// </summary>
        public string FailureMessage
        {
            get
            {
                return _failureMessage;
            }

            set
            {
                _failureMessage = value;
                OnPropertyChanged(nameof(FailureMessage));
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
        /// Command to open sign up page
        /// </summary>
        public ICommand OpenSignUpPageCommand
        {
            get
            {
                return _openSignUpPageCommand;
            }

            set
            {
                _openSignUpPageCommand = value;
                OnPropertyChanged(nameof(OpenSignUpPageCommand));
            }
        }

        /// <summary>
        /// command to Open forgot password page
        /// </summary>
        public ICommand ForgotPasswordPageCommand
        {
            get
            {
                return _forgotPasswordPageCommand;
            }

            set
            {
                _forgotPasswordPageCommand = value;
                OnPropertyChanged(nameof(ForgotPasswordPageCommand));
            }
        }

        /// <summary>
        /// Skip Command
        /// </summary>
        public Command SkipTapCommand
        {
            get
            {
                // Each time the getter is read it builds a new Command instance.
                return new Command((async) => SkipTutorial());
            }
        }
        #endregion Public Properties
        /// <summary>
        /// Perform Skip operation
        /// </summary>
        private void SkipTutorial()
        {            
            // Skipping navigates to Main as the root page without logging in.
            ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Main");
        }
    }
}
