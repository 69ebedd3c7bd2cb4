/*
 * Backs the About screen. It fills in localized text, the logo, the page colour and the app
 * version, and wires three tap commands: legal info, a migration page and a PIN-gated maintenance
 * menu. The maintenance menu items are built at construction but are only shown after
 * ShowMaintenanceDialog receives the matching PIN. They switch the stored environment, reset the
 * transfer flag or throw a test exception. Switching environment writes AppProperties and restarts
 * navigation at the Splash page, and is refused unless the current account is anonymous. Every
 * prompt and warning is raised by sending a Message over MessagingCenter on the "message" key, so
 * a subscriber elsewhere must display them.
 */
using System;
using Xamarin.Forms;

using Core.Utility;
using Core.UI.Views;
using Core.DAL.DBServices;
using Core.Authentication.Services;
using Core.Utility.Services;
using Core.Authentication.Model;
using Core.Utility.Messages;
using Core.Utility.Custom;
using Core.Utility.Extentions;
using Core.Utility.Properties;

namespace Core.UI.ViewModels
{
    public class AboutViewModel : NavigationPageBase
    {
        /// <summary>
        /// The text typed into the maintenance PIN box must equal this string exactly; any other
        /// input closes the prompt without showing the menu and without a warning.
        /// </summary>
        private const string checkPin = "6767";

        public AboutViewModel (ContentPage page): base(page)
		{
            InitializeToolBar(StringService.GetLocalizedString("all_about"), false, false, lineBreakMode: LineBreakMode.TailTruncation);

            PageColor = Core.Utility.GTColor.getColorFromString("#F0EFF5");
            ImageSource = "all_giateclogo.png";
            DescripitonText = StringService.GetLocalizedString("about_smart_monitoring_description").Replace("\\n", Environment.NewLine);
            // The menu items are only built here; they appear later, as the action sheet that
            // ShowMaintenanceDialog raises after a correct PIN.
            LoadMenuItems();

            AppVersionTitle = StringService.GetLocalizedString("about_app_version");
            Version = ServiceLocator.GetService<IAppInfo>().AppVersion;;
            CopyrightText = StringService.GetLocalizedString("about_copy_rights").Replace("\\n", Environment.NewLine);

            IsTransferVisible = true;

            AppVersionTapCommand = new Command(() => 
            {
                ShowMaintenanceDialog();
            });

            LegalInfoTapCommand = new Command(() => 
            { 
                DisplayLegalInfo(); 
            });

            TransferCommand = new Command(() =>
            {
                Migrate();
            });
        }

        /// <summary>
        /// Adds six entries to the inherited MenuItems collection in display order: four
        /// environment switches, a transfer-flag reset and a crash test. Each command captures its
        /// own environment name, and RestartAppWithEnvironment stores that exact string.
        /// </summary>
        private void LoadMenuItems()
        {
            MenuItems.Add(new ImageMenuItem
                {
                    Title = "Production",
                    IsBorderVisible = true,
                    Command = new Command(() => {
                        RestartAppWithEnvironment("Production");
                    })
                });

            MenuItems.Add(new ImageMenuItem
            {
                Title = "Testing",
                IsBorderVisible = true,
                Command = new Command(() => {
                    RestartAppWithEnvironment("Testing");
                })
            });

            MenuItems.Add(new ImageMenuItem
            {
                Title = "Development",
                IsBorderVisible = true,
                Command = new Command(() => {
                    RestartAppWithEnvironment("Development");
                })
            });

            MenuItems.Add(new ImageMenuItem
            {
                Title = "Local",
                IsBorderVisible = true,
                Command = new Command(() => {
                    RestartAppWithEnvironment("Local");
                })
            });

            MenuItems.Add(new ImageMenuItem
            {
                Title = "Reset Transfer",
                IsBorderVisible = true,
                Command = new Command(() =>
                {
                    ResetTransfer();
                })
            });

            MenuItems.Add(new ImageMenuItem
            {
                Title = "Test Crash Reporting",
                IsBorderVisible = true,
                Command = new Command(() =>
                {
                    ThrowException();
                })
            });
        }

		/// <summary>
		/// Stores the chosen environment and makes Splash the new navigation root, so the app flow
		/// starts over under the new setting. For "Local" the change waits for an IP address: the
		/// method returns right after raising the input box, and only the callback writes the
		/// settings.
		/// </summary>
		private void RestartAppWithEnvironment(string environment)
		{
            if (!Account.Current.IsAnonymous)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message { Text = "Please Logout before changing environment!", Code = 12, Type = MessageType.Warning });
                return;
            }

            if(environment.Equals("Local"))
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Type = MessageType.InputBox,
                    Title = "Enter Your IP",
                    ActionWithResultString = (input) =>
					{
                        // Only input that passes the IPv4 check is accepted. LocalApiBaseUrl is
                        // written before Environment, so both are set by the time Splash starts.
                        // Input that fails the check gets an Invalid IP warning and leaves both
                        // settings unchanged.
                        if (input.IsValidIPv4())
                        {
                            AppProperties.Instance().LocalApiBaseUrl = input;
                            AppProperties.Instance().Environment = environment;
                            ServiceLocator.GetService<Core.Utility.Services.INavigationService>().PushAsyncAsRoot("Splash", SplashPageOpenType.Transition);
                        }
                        else
                        {
                            MessagingCenter.Send<object, Message>(this, "message", new Message { Text = "Invalid IP", Code = 12, Type = MessageType.Warning });
                        }
                    }
                });
                return;
            }

            AppProperties.Instance().Environment = environment;
			ServiceLocator.GetService<Core.Utility.Services.INavigationService>().PushAsyncAsRoot("Splash", SplashPageOpenType.Transition);
		}

        /// <summary>
        /// Only clears the stored IsLoginTransferred flag; no restart or navigation follows.
        /// </summary>
        private void ResetTransfer()
        {
            AppProperties.Instance().IsLoginTransferred = false;
        }

        /// <summary>
        /// Throws from inside the menu command with nothing here to catch it, so the exception
        /// escapes the command as an unhandled crash.
        /// </summary>
        private void ThrowException()
        {
            throw new Exception("Crash reporting test");
        }

        /// <summary>
        /// Two-step gate: an input box asks for the PIN, and its callback opens the maintenance
        /// action sheet with MenuItems. A null result returns early, and a wrong PIN does nothing.
        /// </summary>
        private void ShowMaintenanceDialog()
        {
            MessagingCenter.Send<object, Message>(this, "message", new Message
            {
                Type = MessageType.InputBox,
                Title = StringService.GetLocalizedString("all_checkpin"),
                ActionWithResultString = (obj) =>
				{
                    if (obj == null)
                    {
                        return;
                    }

                    if (obj.Equals(checkPin))
                    {
                        MessagingCenter.Send<object, Message>(this, "message", new Message
                        {
                            Type = MessageType.ActionSheet,
                            Title = StringService.GetLocalizedString("about_title_maintenance"),
                            MenuItems = MenuItems
                        });
                    }
                }

            });
        }

        private void DisplayLegalInfo()
        {
            // AboutToLeave is set before navigating, so repeated taps while the modal opens do not
            // push LegalInfo twice; this class never clears the flag.
            if (!AboutToLeave)
            {
                AboutToLeave = true;

                ServiceLocator.GetService<Core.Utility.Services.INavigationService>().NavigateModalAsync("LegalInfo");
            }
        }

        /// <summary>
        /// Unlike DisplayLegalInfo, this has no AboutToLeave guard, so each tap starts a new modal
        /// navigation.
        /// </summary>
        private void Migrate()
        {
            ServiceLocator.GetService<Core.Utility.Services.INavigationService>().NavigateModalAsync("Migration");
        }

        #region PROPERTIES
        public string ImageSource { get; set; }
        public string DescripitonText { get; set; }
        public Command AppVersionTapCommand { get; set; }
        public Command LegalInfoTapCommand { get; set; }
        public string AppVersionTitle { get; set; }
        public string Version { get; set; }
        public string CopyrightText { get; set; }
        public Color PageColor { get; set; }

        public bool IsTransferVisible { get; set; }
        public Command TransferCommand { get; set; }
        #endregion
    }
}
