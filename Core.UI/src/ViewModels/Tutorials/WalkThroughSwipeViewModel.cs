/*
 * Drives the walkthrough carousel. The constructor fills ItemsSource with a welcome page followed
 * by one step view per tutorial stage, picking titles and descriptions by GlobleValues.App. Each
 * step is staged by adding a description/image pair to the shared walkthroughContent dictionary
 * and then calling LoadItemSource. Position drives ShowIndicators, and every Appearing of the page
 * runs the terms-and-conditions check. Commands on the pages end the walkthrough through
 * WalkThroughed, which uses AboutToLeave to keep navigation from being started twice.
 */
using Core.UI.Utility;
using Core.UI.Views.Tutorials.Templates;
using Core.Utility;
using Core.Utility.Messages;
using Core.Utility.Pages.CarouselViews;
using Core.Utility.Popup;
using Core.Utility.Properties;
using Core.Utility.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.UI.ViewModels.Tutorials
{
    [ExcludeFromCodeCoverage]
    public class WalkThroughSwipeViewModel : NavigationPageBase
    {
        private int _position;
        /// <summary>
        /// Created by ShowTermAndConditionDialog when terms are not yet accepted. CommandAccept and
        /// the popup message actions toggle its Show flag.
        /// </summary>
        private PopupDialog _popDialog;

        public int Position
        {
            get
            {
                return _position;
            }

            // Also signals ShowIndicators, because that value is computed from Position.
            set
            {
                _position = value;
                OnPropertyChanged("Position");
                OnPropertyChanged("ShowIndicators");
            }
        }

        public ObservableCollection<View> ItemsSource { get; set; }

        public ViewSelector TemplateSelector { get; set; }

        /// <summary>
        /// True only between the welcome page and the last page: with 8 items (indices 0 to 7),
        /// indicators show for positions 1 to 6. SmartRock has 8 items (welcome plus steps 01 to
        /// 07), LanviNo adds step 00 for 9, and EvraVel omits step 05 for 7.
        /// </summary>
        public bool ShowIndicators
        {
            get
            {
                if (ItemsSource != null)
                {
                    if (Position != 0 && Position <= ItemsSource.Count - 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public WalkThroughSwipeViewModel(ContentPage page) : base(page)
        {
            // The handler runs on every Appearing, not only the first, and captures page so the
            // popup can be created for it.
            page.Appearing += (sender, e) =>
            {
                this.ShowTermAndConditionDialog(page);
            };
            this.Position = 0;

            string imagename = "", appnameString = "";
            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                    appnameString = StringService.GetLocalizedString("all_app_name_smartrock");
                    imagename = "splashscreen_sensorimage.png";
                    break;
                case AppType.LanviNo:
                    appnameString = StringService.GetLocalizedString("all_app_name_lanvino");
                    imagename = "splashscreen_sensorimage.png";
                    break;
                case AppType.EvraVel:
                    appnameString = StringService.GetLocalizedString("all_app_name_evravel");
                    imagename = "splashscreen_sensorimage.png";
                    break;
            }
            ItemsSource = new ObservableCollection<View>();
            // The welcome page's TermAndCondition command leaves the walkthrough through
            // WalkThroughed.
            var firstPage = new WelcomeWalkthroughFirstPage()
            {
                BindingContext = new
                {
                    PageTitle = string.Format(StringService.GetLocalizedString("walkthrough_thank_you"), appnameString),
                    SensorImage = imagename,
                    TermAndCondition = new Command(() =>
                    {
                        WalkThroughed();
                    })
                }
            };
            ItemsSource.Add(firstPage);

            // Only LanviNo gets the extra step 00 ahead of step 01.
            if (GlobleValues.App == AppType.LanviNo)
            {
                walkthroughContent.Add(StringService.GetLocalizedString("lanvino_walkthrough00_description"), "tutorial_walkthrough00.png");
                LoadItemSource(StringService.GetLocalizedString("lanvino_walkthrough00_title"), walkthroughContent, false);
            }

            // walkthroughContent is never cleared, so each Add grows it and each LoadItemSource
            // call enumerates every pair added so far. A description text equal to an earlier one
            // would make Add throw.
            walkthroughContent.Add(StringService.GetLocalizedString("walkthrough01_description"), "tutorial_walkthrough01.png");
            LoadItemSource(StringService.GetLocalizedString("walkthrough01_title"), walkthroughContent, false);

            string desc = "", title = "";
            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                case AppType.LanviNo:
                    desc = StringService.GetLocalizedString("walkthrough02_description");
                    break;
                case AppType.EvraVel:
                    desc = StringService.GetLocalizedString("evravel_walkthrough02_description");
                    break;
            }
            walkthroughContent.Add(desc, "tutorial_walkthrough02.png");
            LoadItemSource(StringService.GetLocalizedString("walkthrough02_title"), walkthroughContent, false);

            walkthroughContent.Add(StringService.GetLocalizedString("walkthrough03_description"), "tutorial_walkthrough03.png");
            LoadItemSource(StringService.GetLocalizedString("walkthrough03_title"), walkthroughContent, false);

            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                case AppType.LanviNo:
                    desc = StringService.GetLocalizedString("walkthrough04_description");
                    break;
                case AppType.EvraVel:
                    desc = StringService.GetLocalizedString("evravel_walkthrough04_description");
                    break;
            }
            walkthroughContent.Add(desc, "tutorial_walkthrough04.png");
            LoadItemSource(StringService.GetLocalizedString("walkthrough04_title"), walkthroughContent, false);

            // Step 05 has app-specific texts, and EvraVel skips it without adding a page.
            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                    desc = StringService.GetLocalizedString("walkthrough05_description");
                    title = StringService.GetLocalizedString("walkthrough05_title");
                    walkthroughContent.Add(desc, "tutorial_walkthrough05.png");
                    LoadItemSource(title, walkthroughContent, false);
                    break;
                case AppType.LanviNo:
                    desc = StringService.GetLocalizedString("lanvino_walkthrough05_description");
                    title = StringService.GetLocalizedString("lanvino_walkthrough05_title");
                    walkthroughContent.Add(desc, "tutorial_walkthrough05.png");
                    LoadItemSource(title, walkthroughContent, false);
                    break;
                case AppType.EvraVel: break;
            }

            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                case AppType.LanviNo:
                    desc = StringService.GetLocalizedString("walkthrough06_description");
                    break;
                case AppType.EvraVel:
                    desc = StringService.GetLocalizedString("evravel_walkthrough06_description");
                    break;
            }
            walkthroughContent.Add(desc, "tutorial_walkthrough06.png");
            LoadItemSource(StringService.GetLocalizedString("walkthrough06_title"), walkthroughContent, false);

            walkthroughContent.Add(StringService.GetLocalizedString("walkthrough07_description"), "tutorial_walkthrough07.png");
            // Only the final step passes true, which shows Next and hides Skip.
            LoadItemSource(StringService.GetLocalizedString("walkthrough07_title"), walkthroughContent, true);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this dictionary already exists
        /// when the constructor starts adding to it.
        /// </summary>
        private Dictionary<string, string> walkthroughContent = new Dictionary<string, string>();

        private void LoadItemSource(string header
            , Dictionary<string, string> walkthroughContents
            , bool isNextVisible)
        {
            // The loop reassigns the view for every entry, so only the view built from the last
            // enumerated pair is added. Each call follows an Add, so the dictionary is non-empty
            // and the added view is not null.
            Views.Tutorials.Templates.WelcomeWalkthroughView WelcomeWalkthroughView = null;
            foreach (KeyValuePair<string, string> entry in walkthroughContents)
            {
                WelcomeWalkthroughView = new Views.Tutorials.Templates.WelcomeWalkthroughView
                {
                    BindingContext = new
                    {
                        PageTitle = header,
                        WalkthroughDescription = entry.Key,
                        SensorImage = entry.Value,
                        IsNextVisible = isNextVisible,
                        IsSkipVisible = !isNextVisible,
                        TermCommand = new Command(() =>
                        {
                            WalkThroughed();
                        })
                    }
                };
            }
            ItemsSource.Add(WelcomeWalkthroughView);
        }

        /// <summary>
        /// AboutToLeave stops a second tap from re-entering while navigation is being started, and
        /// it is cleared once the navigation call returns. The first completion marks the tutorial
        /// as viewed and makes Producers the root page; later runs just go back.
        /// </summary>
        private void WalkThroughed()
        {
            if (AboutToLeave)
            {
                return;
            }
            AboutToLeave = true;

            if (!AppProperties.Instance().IsTutorialViewed)
            {
                AppProperties.Instance().IsTutorialViewed = true;
                ServiceLocator.GetService<INavigationService>().PushAsyncAsRoot("Producers");
            }
            else
            {
                ServiceLocator.GetService<INavigationService>().GoBack();
            }
            AboutToLeave = false;
        }

        /// <summary>
        /// With terms accepted, an existing popup is hidden through a ShowPopup message whose
        /// ConfirmAction clears Show. With terms not accepted, the popup is created once and a
        /// message whose ConfirmAction sets Show is sent. On later appearances while still
        /// unaccepted, nothing is sent because the popup already exists.
        /// </summary>
        private void ShowTermAndConditionDialog(Page page)
        {
            if (AppProperties.Instance().IsTermAndConditionAccepted)
            {
                if (_popDialog != null)
                {
                    var args = new Message
                    {
                        Type = MessageType.ShowPopup,
                        ConfirmAction = () =>
                        {
                            _popDialog.Show = false;
                        }
                    };
                    MessagingCenter.Send<object, Message>(this, "message", args);
                }
            }
            else
            {
                if (_popDialog == null)
                {
                    _popDialog = new PopupTermCondition(page);
                    var args = new Message
                    {
                        Type = MessageType.ShowPopup,
                        ConfirmAction = () =>
                        {
                            _popDialog.Show = true;
                        }
                    };
                    MessagingCenter.Send<object, Message>(this, "message", args);
                }
            }
        }

        /// <summary>
        /// Builds a new Command on each read. It sets AboutToLeave before opening LegalInfo modally
        /// and does not clear it, so WalkThroughed and further taps return early until the flag is
        /// cleared.
        /// </summary>
        public ICommand OpenTermsAndConditions
        {
            get
            {
                return new Command(() =>
                {
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        ServiceLocator.GetService<INavigationService>().NavigateModalAsync("LegalInfo");
                    }
                });
            }
        }
        /// <summary>
        /// Persists acceptance so later Appearing events take the accepted branch of
        /// ShowTermAndConditionDialog, then hides the popup.
        /// </summary>
        public ICommand CommandAccept
        {
            get
            {
                return new Command(() =>
                {
                    AppProperties.Instance().IsTermAndConditionAccepted = true;
                    _popDialog.Show = false;
                });
            }
        }
    }
}
