/*
 * Builds the help menu as an ordered list of TextMenuItem entries. Each entry has a localized
 * title, an arrow icon and a command that pushes one tutorial page onto this page's navigation
 * stack. Every command shares the inherited AboutToLeave flag: it is set before the push and
 * cleared when the pushed page's Disappearing event fires, so further taps do nothing while a
 * tutorial page is opening or shown. The list is filled once in the constructor, and one entry
 * depends on the running app type.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Core.UI.ViewModels;
using Core.UI.ViewModels.Tutorials;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Properties;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.ViewModels.Tutorials
{
    public class TutorialListViewModel : NavigationPageBase
    {
        /// <summary>
        /// The collection is created here, so AllItems is non-null from the start and stays that
        /// way unless the setter is given null.
        /// </summary>
        private ObservableCollection<TextMenuItem> _allItems = new ObservableCollection<TextMenuItem>();
        /// <summary>
        /// Kept for the item commands, which navigate through this page's Navigation long after the
        /// constructor has returned.
        /// </summary>
        private ContentPage _page;
        private ICommand _tutorialItemSelectedCommand;

        public TutorialListViewModel(ContentPage page) : base(page)
        {
            _page = page;
            InitializeToolBar(StringService.GetLocalizedString("all_help"), false, false, null, false,
                LineBreakMode.TailTruncation, true);

            // Clear runs on the collection the field initializer just created, so the list ends up
            // holding exactly the items added below, in this order.
            AllItems.Clear();
            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("tutorial_tag_a_sensor"),
                IsImageVisible = true,
                MenuImageSource = "faq_rightarrowicon.png",
                IsBorderVisible = true,
                Command = new Command(() =>
                {
                    // A second tap before Disappearing fires finds the flag set and does nothing.
                    // The flag is raised before PushAsync, whose task is not awaited, so taps that
                    // arrive while the push is still running are ignored too.
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        // The TutorialPages value picks which slide set TutorialSwipeView builds.
                        var view = new Core.UI.Views.Tutorials.TutorialSwipeView(TutorialSwipeViewModel.TutorialPages.TagASensor);
                        _page.Navigation.PushAsync(view);
                        // Clearing the flag when this view disappears re-enables every menu entry
                        // at once, since all of them share it.
                        view.Disappearing += (sender, e) =>
                        {
                            AboutToLeave = false;
                        };
                    }
                })
            });


        
                // Only one app type gets the concrete-mix tutorial. For the others the list is one
                // entry shorter and the later entries move up.
                if(GlobleValues.App == AppType.ITS_SmartRock)
                    AllItems.Add(new TextMenuItem
                    {
                        Title = StringService.GetLocalizedString("tutorial_create_a_concrete_mix"),
                        IsImageVisible = true,
                        MenuImageSource = "faq_rightarrowicon.png",
                        IsBorderVisible = true,
                        Command = new Command(() =>
                        {
                            if (!AboutToLeave)
                            {
                                AboutToLeave = true;
                                var view = new Core.UI.Views.Tutorials.TutorialSwipeView(
                                    TutorialSwipeViewModel.TutorialPages.CreateAConcreteMix);
                                _page.Navigation.PushAsync(view);
                                view.Disappearing += (sender, e) =>
                                {
                                    AboutToLeave = false;
                                };
                            }
                        })
                    });
                // Follows the same guard, push and reset sequence as the first entry, using the
                // SetParameterThreshold slide set.
                AllItems.Add(new TextMenuItem
                {
                    Title = StringService.GetLocalizedString("tutorial_set_sensor_parameter_thresholds"),
                    IsImageVisible = true,
                    MenuImageSource = "faq_rightarrowicon.png",
                    IsBorderVisible = true,
                    Command = new Command(() =>
                    {
                        if (!AboutToLeave)
                        {
                            AboutToLeave = true;
                            var view = new Core.UI.Views.Tutorials.TutorialSwipeView(
                                TutorialSwipeViewModel.TutorialPages.SetParameterThreshold);
                            _page.Navigation.PushAsync(view);
                            view.Disappearing += (sender, e) =>
                            {
                                AboutToLeave = false;
                            };
                        }
                    })
                });


           
                // The import, share and report entries repeat that sequence; only the
                // TutorialPages value differs.
                AllItems.Add(new TextMenuItem
                {
                    Title = StringService.GetLocalizedString("tutorial_import_a_project"),
                    IsImageVisible = true,
                    MenuImageSource = "faq_rightarrowicon.png",
                    IsBorderVisible = true,
                    Command = new Command(() =>
                    {
                        if (!AboutToLeave)
                        {
                            AboutToLeave = true;
                            var view = new Core.UI.Views.Tutorials.TutorialSwipeView(TutorialSwipeViewModel.TutorialPages.ImportProject);
                            _page.Navigation.PushAsync(view);
                            view.Disappearing += (sender, e) =>
                            {
                                AboutToLeave = false;
                            };
                        }
                    })
                });             

     
                AllItems.Add(new TextMenuItem
                {
                    Title = StringService.GetLocalizedString("tutorial_share_a_project"),
                    IsImageVisible = true,
                    MenuImageSource = "faq_rightarrowicon.png",
                    IsBorderVisible = true,
                    Command = new Command(() =>
                    {
                        if (!AboutToLeave)
                        {
                            AboutToLeave = true;
                            var view = new Core.UI.Views.Tutorials.TutorialSwipeView(TutorialSwipeViewModel.TutorialPages.ShareProject);
                            _page.Navigation.PushAsync(view);
                            view.Disappearing += (sender, e) =>
                            {
                                AboutToLeave = false;
                            };
                        }
                    })
                });          

         
                AllItems.Add(new TextMenuItem
                {
                    Title = StringService.GetLocalizedString("tutorial_generate_and_send_a_report"),
                    IsImageVisible = true,
                    MenuImageSource = "faq_rightarrowicon.png",
                    IsBorderVisible = true,
                    Command = new Command(() =>
                    {
                        if (!AboutToLeave)
                        {
                            AboutToLeave = true;
                            var view = new Core.UI.Views.Tutorials.TutorialSwipeView(TutorialSwipeViewModel.TutorialPages.SendReport);
                            _page.Navigation.PushAsync(view);
                            view.Disappearing += (sender, e) =>
                            {
                                AboutToLeave = false;
                            };
                        }
                    })
                });

            // The walkthrough entry opens WalkThroughSwipeView directly rather than
            // TutorialSwipeView with the WelcomeWalkthrough value.
            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("tutorial_welcome_walkthrough"),
                IsImageVisible = true,
                MenuImageSource = "faq_rightarrowicon.png",
                IsBorderVisible = true,
                Command = new Command(() =>
                {
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        var view = new Core.UI.Views.Tutorials.WalkThroughSwipeView();
                        _page.Navigation.PushAsync(view);
                        view.Disappearing += (sender, e) =>
                        {
                            AboutToLeave = false;
                        };
                    }
                })
            });
            // The last entry opens the MoreInfo page, still guarded by the same shared flag.
            AllItems.Add(new TextMenuItem
            {
                Title = StringService.GetLocalizedString("tutorial_more_info"),
                IsImageVisible = true,
                MenuImageSource = "faq_rightarrowicon.png",
                IsBorderVisible = true,
                Command = new Command(() =>
                {
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        var view = new Core.UI.Views.Tutorials.Templates.MoreInfo();
                        _page.Navigation.PushAsync(view);
                        view.Disappearing += (sender, e) =>
                        {
                            AboutToLeave = false;
                        };
                    }
                })
            });
        }

        /// <summary>
        /// Replacing the collection raises AllItems. Adding to or clearing the existing one
        /// notifies through ObservableCollection's own events instead.
        /// </summary>
        public ObservableCollection<TextMenuItem> AllItems
        {
            get => _allItems;
            set
            {
                _allItems = value;
                OnPropertyChanged("AllItems");
            }
        }

        public ICommand TutorialItemSelectedCommand
        {
            get => _tutorialItemSelectedCommand;
            set
            {
                _tutorialItemSelectedCommand = value;
                OnPropertyChanged("TutorialItemSelectedCommand");
            }
        }
    }
}
