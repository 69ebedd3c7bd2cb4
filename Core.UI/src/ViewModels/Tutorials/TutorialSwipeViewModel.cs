/*
 * Turns one tutorial topic into a list of carousel slides. The constructor first sets the shared
 * colors and the finish command. The Init method for the chosen TutorialPages value then fills
 * tutorialContents with localized description to image file pairs and sets the header. After that
 * the toolbar is set and LoadItemSource wraps each pair in a TutorialImageText view. Only the last
 * slide shows a button, and its command runs GoToRootPage, which either pushes the "Producers"
 * route as root on the first completed viewing or goes back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Core.Utility;
using Core.Utility.Pages.CarouselViews;
using Core.Utility.Properties;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.ViewModels.Tutorials
{
    public class TutorialSwipeViewModel : NavigationPageBase
    {
        /// <summary>
        /// Every slide reads these colors and the command. They must be set before LoadItemSource,
        /// because each slide's anonymous binding object copies their values when it is created.
        /// </summary>
        private Color backgroundColor;
        private Color btnBackgroundColor;
        private Color btnTextColor;
        private Command bottomBtnCommand;
        /// <summary>
        /// Keys are localized descriptions and values are image file names. Add throws
        /// ArgumentException if two descriptions within one topic localize to the same text.
        /// </summary>
        private Dictionary<string, string> tutorialContents = new Dictionary<string, string>();
        private string tutorialHeader = "";
        /// <summary>
        /// Holds the app-specific description chosen in an Init method's switch before it is added.
        /// An app type that matches no case leaves the earlier value in place.
        /// </summary>
        private string description = "";

        public int Position { get; set; }
        /// <summary>
        /// WelcomeWalkthrough has no case in the constructor's switch.
        /// </summary>
        public enum TutorialPages
        {
            TagASensor,
            CreateAConcreteMix,
            SetParameterThreshold,
            ImportProject,
            ShareProject,
            SendReport,
            WelcomeWalkthrough
        }

        public TutorialSwipeViewModel(ContentPage page, TutorialPages tutorialPage) : base(page)
        {
            Position = 0;
            backgroundColor = GTColor.getTutorialBackgroundColor();
            btnBackgroundColor = GTColor.getLannelorBaseColor();
            btnTextColor = GTColor.getButtonTextColor();
            bottomBtnCommand = new Command(() =>
            {
                GoToRootPage();
            });
            // The default branch, reached by WelcomeWalkthrough, returns before InitializeToolBar
            // and LoadItemSource. That leaves no toolbar title set and ItemsSource null.
            switch (tutorialPage)
            {
                case TutorialPages.TagASensor:
                    InitForTagASensor();
                    break;
                case TutorialPages.CreateAConcreteMix:
                    InitForCreateConcrete();
                    break;
                case TutorialPages.SetParameterThreshold:
                    InitForParameterThreshold();
                    break;
                case TutorialPages.ImportProject:
                    InitForImportProject();
                    break;
                case TutorialPages.ShareProject:
                    InitForShareProject();
                    break;
                case TutorialPages.SendReport:
                    InitForSendReport();
                    break;
                default:
                    return;
            }

            // Has to follow the switch, because the Init method is what sets tutorialHeader.
            InitializeToolBar(tutorialHeader, false, false, null, false, LineBreakMode.TailTruncation, true);
            LoadItemSource(tutorialContents);
        }

        private void InitForTagASensor()
        {
            tutorialHeader = StringService.GetLocalizedString("tag_sensor01_title");
            tutorialContents.Add(StringService.GetLocalizedString("tag_sensor01_description"), "tutorial_tagging01.png");
            tutorialContents.Add(StringService.GetLocalizedString("tag_sensor02_description"), "tutorial_tagging02.png");
            tutorialContents.Add(StringService.GetLocalizedString("tag_sensor03_description"), "tutorial_tagging03.png");
            tutorialContents.Add(StringService.GetLocalizedString("tag_sensor04_description"), "tutorial_tagging04.png");
            tutorialContents.Add(StringService.GetLocalizedString("tag_sensor05_description"), "tutorial_tagging05.png");
            switch (GlobleValues.App)
            {
                case AppType.ITS_SmartRock:
                    description = StringService.GetLocalizedString("tag_sensor06_description");
                    break;
                case AppType.ITS_EvraVel:
                    description = StringService.GetLocalizedString("evravel_tag_sensor06_description");
                    break;
                case AppType.LanneLor_LanviNo:
                    description = StringService.GetLocalizedString("tag_sensor06_description");
                    break;
            }
            // This topic has six slides, and only the last one uses app-specific text.
            tutorialContents.Add(description, "tutorial_tagging06.png");
        }

        private void InitForCreateConcrete()
        {
            tutorialHeader = StringService.GetLocalizedString("tag_concrete01_title");
            tutorialContents.Add(StringService.GetLocalizedString("create_concrete01_description"), "tutorial_mix01.png");
            tutorialContents.Add(StringService.GetLocalizedString("create_concrete02_description"), "tutorial_mix02.png");
            tutorialContents.Add(StringService.GetLocalizedString("create_concrete03_description"), "tutorial_mix03.png");
            tutorialContents.Add(StringService.GetLocalizedString("create_concrete04_description"), "tutorial_mix04.png");
        }

        private void InitForParameterThreshold()
        {
            tutorialHeader = StringService.GetLocalizedString("set_parameter01_title");
            tutorialContents.Add(StringService.GetLocalizedString("set_parameter01_description"),"tutorial_thresholds01.png");
            tutorialContents.Add(StringService.GetLocalizedString("set_parameter02_description"), "tutorial_thresholds02.png");
            switch (GlobleValues.App)
            {
                case AppType.ITS_SmartRock:
                    description = StringService.GetLocalizedString("set_parameter03_description");
                    break;
                case AppType.ITS_EvraVel:
                    description = StringService.GetLocalizedString("evravel_set_parameter03_description");
                    break;
                case AppType.LanneLor_LanviNo:
                    description = StringService.GetLocalizedString("set_parameter03_description");
                    break;
            }
            // The third slide of four uses the app-specific text picked above.
            tutorialContents.Add(description, "tutorial_thresholds03.png");
            tutorialContents.Add(StringService.GetLocalizedString("set_parameter04_description"), "tutorial_thresholds04.png");
        }

        private void InitForImportProject()
        {
            tutorialHeader = StringService.GetLocalizedString("import_project01_title");
            tutorialContents.Add(StringService.GetLocalizedString("import_project01_description"), "tutorial_import01.png");

            // iOS gets three slides with images 01 to 03. Other platforms get two, pairing the
            // third description with the second image.
            if (Device.RuntimePlatform == Device.iOS)
            {
                tutorialContents.Add(StringService.GetLocalizedString("import_project02_description"), "tutorial_import02.png");
                tutorialContents.Add(StringService.GetLocalizedString("import_project03_description"), "tutorial_import03.png");
            }
            else
            {
                tutorialContents.Add(StringService.GetLocalizedString("import_project03_description"), "tutorial_import02.png");
            }
        }

        private void InitForShareProject()
        {
            tutorialHeader = StringService.GetLocalizedString("share_project01_title");
            switch (GlobleValues.App)
            {
                case AppType.ITS_EvraVel:
                    description = StringService.GetLocalizedString("evravel_share_project01_description");
                    break;
                case AppType.ITS_SmartRock:
                    description = StringService.GetLocalizedString("smartrock_share_project01_description");
                    break;
                case AppType.LanneLor_LanviNo:
                    description = StringService.GetLocalizedString("lanvino_share_project01_description");
                    break;
            }
            // The first of the three share slides uses the per-app text.
            tutorialContents.Add(description, "tutorial_share01.png");
            tutorialContents.Add(StringService.GetLocalizedString("share_project02_description"), "tutorial_share02.png");
            tutorialContents.Add(StringService.GetLocalizedString("share_project03_description"), "tutorial_share03.png");
        }

        private void InitForSendReport()
        {
            tutorialHeader = StringService.GetLocalizedString("send_report01_title");
            tutorialContents.Add(StringService.GetLocalizedString("send_report01_description"), "tutorial_report01.png");
            tutorialContents.Add(StringService.GetLocalizedString("send_report02_description"), "tutorial_report02.png");
            tutorialContents.Add(StringService.GetLocalizedString("send_report03_description"), "tutorial_report03.png");
        }

        private void LoadItemSource(Dictionary<string, string> tutorials)
        {
            // A fresh collection is assigned on every call, so a null or empty dictionary leaves
            // ItemsSource empty rather than null. Slides follow the dictionary's enumeration
            // order.
            ItemsSource = new ObservableCollection<View>();

            if (tutorials != null && tutorials.Count > 0)
            {
                int index = 0;
                foreach (var item in tutorials)
                {
                    // Anonymous type properties take the names written here, and btnTextColor and
                    // the others take their field names, so renaming one changes the path a
                    // binding must use. isDisplayButton is true only when index reaches Count - 1;
                    // with six entries, only index 5 shows the button.
                    ItemsSource.Add(new Core.UI.Views.Tutorials.TutorialImageText()
                    {
                        BindingContext = new {
                            tutorialDesc = item.Key,
                            imageSource = item.Value,
                            isDisplayButton = index >= tutorials.Count - 1 ? true : false,
                            btnTextColor,
                            btnBackgroundColor,
                            backgroundColor,
                            bottomBtnCommand,
                        }
                    });
                    index++;
                }
            }
        }

        private void GoToRootPage()
        {
            // The flag blocks a second tap while one is being handled and is cleared once the
            // navigation call returns. On the first finish IsTutorialViewed is set to true before
            // the "Producers" route is pushed as the new root, so every later finish just goes
            // back.
            if (!AboutToLeave)
            {
                AboutToLeave = true;
                if (!AppProperties.Instance().IsTutorialViewed)
                {
                    AppProperties.Instance().IsTutorialViewed = true;
                    ServiceLocator.GetService<Core.Utility.Services.INavigationService>().PushAsyncAsRoot("Producers");
                }
                else
                {
                    ServiceLocator.GetService<Core.Utility.Services.INavigationService>().GoBack();
                }
                AboutToLeave = false;
            }
        }

        /// <summary>
        /// Replacing ItemsSource raises no change notification.
        /// </summary>
        public ObservableCollection<View> ItemsSource { get; set; }

        public ViewSelector TemplateSelector { get; set; }

        public bool ShowIndicator { get; set; }

        public EventHandler PositionSelected { get; set; }
    }
}
