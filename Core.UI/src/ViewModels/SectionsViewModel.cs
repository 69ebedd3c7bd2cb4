/*
 * A view model for the list of sections that belong to one project. The constructor sets the
 * toolbar, builds the option menu and binds the project's Sections collection as the list source.
 * Tapping a row opens that section's sensors page. Tapping a cell's right image stores that cell
 * as SelectedSectionCell, updates the share entry and sends the menu to the page. Edit, Delete and
 * Share then act on SelectedSectionCell. The shared AboutToLeave flag keeps a second tap from
 * starting a second navigation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Core.BLE.Models;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.UI.Models;
using Core.UI.Utility;
using Core.UI.Views;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Extentions;
using Core.Utility.Messages;
using Core.Utility.Services;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Core.BLE;

namespace Core.UI.ViewModels
{
    /// <summary>
    /// Uses the base list model with SectionCell rows, and hosts cells with left and right images
    /// so that it receives their right-image taps.
    /// </summary>
    public sealed class SectionsViewModel :
        ListViewModelBase<Section, SectionCell>,
        IGridCellWithLeftRightImagesAndTwoTitlesItemHost
    {
        #region Private fields

        /// <summary>
        /// Set once in the constructor, then read by the menu actions, by the archive check in
        /// CanEdit and by the Project override.
        /// </summary>
        private Project _project;
        #endregion


        #region Constructor

        public SectionsViewModel(Project project, ContentPage page ) : base(page)
        {
            _project = project;

            InitializeToolBar(project.Name, false, false, null, false, LineBreakMode.TailTruncation, true);
            // The menu is built here, before any tap. InsertShareItem later puts the share entry
            // at index 1, so it relies on the edit entry added first.
            LoadMenuItems();

            // DataList points at the project's live Sections collection. ReloadViewData builds the
            // rows at once instead of waiting for the page to appear.
            DataList = _project.Sections;
            ReloadViewData();
        }
        #endregion

        public override void OnPageAppearing()
        {
            base.OnPageAppearing();
            try
            {
                // If a section is still selected when the page appears again, it is marked read.
                // An exception from that call is only logged at debug level, so the page still
                // appears.
                if (SelectedEntity != null)
                {
                    DalServiceManager.MarkRead((Core.DAL.DBModel.Section)SelectedEntity);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
        }

      
        /// <summary>
        /// Opens the sensors page of the selected section.
        /// </summary>
        public override async void OpenSelectItemPage()
        {
            if (_selectedItem != null)
            {
                TraceEvent("Sections -> Open a section", _selectedItem.DBEntity);
                try
                {
                    // AboutToLeave is set before navigating and cleared here only if the
                    // navigation call throws.
                    if (!AboutToLeave)
                    {
                        AboutToLeave = true;
                        ServiceLocator.GetService<INavigationService>().NavigateAsync("Sensors", _selectedItem.DBEntity);
                    }
                }
                catch (Exception e)
                {
                    AboutToLeave = false;
                }
            }
        }

        protected override void LoadListAndSubscribeListUpdate()
        {
            ReloadViewData();
            // The callback runs on every change to the project's sections. The reload is posted to
            // the main thread because it updates bound UI data. The token is kept in the base
            // field subscriptionOnListUpdateInDB.
            subscriptionOnListUpdateInDB = _project.Sections.SubscribeForNotifications((dbsender, changes, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReloadViewData();
                });
            });
        }

        public override bool CanEdit()
        {
            // An archived project is never editable, whatever the base class allows.
            return !_project.IsArchived && base.CanEdit();
        }

        protected override Project Project => _project;

        /// <summary>
        /// Add menu item clicked
        /// </summary>
        public async override void Add()
        {
            TraceEvent("Sections -> Create a section", "");

            // The trace above is recorded even when demo or read-only mode stops the action here.
            if (IsDemoOrReadOnly())
            {
                return;
            }

            // Avoid multiple times of clicking on Add menu item then navigation view be invoked multiple times
            if (!AboutToLeave)
            {
                AboutToLeave = true;
                ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewSection",_project);
            }
        }

        #region SelectedSection

        /// <summary>
        /// Set only by OnRightImageTapped. Edit, Delete and ShareProject do nothing while it is
        /// null.
        /// </summary>
        SectionCell _selectedSectionCell;

        public SectionCell SelectedSectionCell
        {
            get
            {
                return _selectedSectionCell;
            }
            set
            {
                _selectedSectionCell = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Section Menu Action

        public NewSectionPage sectionPage;
        /// <summary>
        /// The edit entry is always added. The delete entry is added only when the logged-in
        /// account has edit permission.
        /// </summary>
        void LoadMenuItems()
        {
            MenuItems.Add(new ImageMenuItem
            {
                Image = "all_editicon.png",
                Title = StringService.GetLocalizedString("all_edit"),
                Command = new Command(() => {
                    Edit();
                })
            });
            if (LoggedInAccount.EditGranted)
            {
                MenuItems.Add(new ImageMenuItem
                {
                    Image = "all_deleteicon.png",
                    Title = StringService.GetLocalizedString("all_delete"),
                    Command = new Command(() => {
                        Delete();
                    })
                });
            }
            

        }

        public void OnRightImageTapped(object tappedObject)
        {
            // A tapped object that is not a SectionCell is ignored.
            SelectedSectionCell = tappedObject as SectionCell;
            if (SelectedSectionCell == null)
            {
                return;
            }
            UpdateShareMenuItem();
            // Hidden cells get no menu. Otherwise a SectionOptionMenu message carries the cell
            // title and the same MenuItems list to listeners on "message".
            if (SelectedSectionCell.IsVisible)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Type = MessageType.SectionOptionMenu,
                    Title = SelectedSectionCell.Title,
                    MenuItems = MenuItems
                });
            }



            
        }

        private void UpdateShareMenuItem()
        {
            // Code 3 marks the share entry. It is inserted when it is missing and the project is
            // neither demo nor read-only. It is removed when it is present and the project is demo
            // or read-only. Repeated taps therefore never add a second copy.
            var existingMenuItem = MenuItems.FirstOrDefault(item => item.Code == 3);
            if (existingMenuItem == null)
            {
                if (!_project.IsDemo && !_project.IsReadOnly)
                {
                    InsertShareItem();

                }
            }
            else
            {
                if (_project.IsDemo || _project.IsReadOnly)
                {
                    MenuItems.Remove(existingMenuItem);
                }
            }
        }
        void InsertShareItem()
        {
            if (LoggedInAccount.ShareGranted)
            {
                // Insert at index 1 needs at least one entry already in the list. LoadMenuItems
                // always supplies the edit entry.
                if (MenuItems != null && MenuItems.Count > 0)
                {
                    MenuItems.Insert(1, new ImageMenuItem
                    {
                        Image = "all_shareicon.png",
                        Title = StringService.GetLocalizedString("all_share_project"),
                        Command = new Command(async () =>
                        {
                            await ShareProject();
                        }),
                        Code = 3
                    });
                }
            }
        }

        async Task ShareProject()
        {
            // The whole project is exported, not the tapped section. A selected cell is still
            // required.
            if (SelectedSectionCell != null && _project != null)
            {
                TraceEvent("Sections -> Share Project", _project);
                await ShareHelper.Export(_project);
            }
        }

        async void Edit()
        {
            if (SelectedSectionCell != null)
            {
                TraceEvent("Sections -> Edit a section", SelectedSectionCell.DBEntity);
                if (!AboutToLeave)
                {
                    AboutToLeave = true;
                    ServiceLocator.GetService<INavigationService>().NavigateModalAsync("NewSection", SelectedSectionCell.DBEntity);
                }
            }
        }

        void Delete()
        {
            // Deletion is confirmed first. The question carries the section's uuid and name, and
            // ConfirmAction runs only if the user agrees.
            if (SelectedSectionCell != null)
            {
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Type = MessageType.NormalQuestion,
                    Text = StringService.GetLocalizedString("all_delete") + "  " + SelectedSectionCell.Title,
                    Properties = new Dictionary<string, string> {{"uuid",SelectedSectionCell.DBEntity.UUID},{"name",SelectedSectionCell.DBEntity.Name}},
                    ConfirmAction = () =>
                    {
                        // SelectedSectionCell is read when the user confirms, not when the
                        // question is sent.
                        TraceEvent("Sections -> Delete a section", SelectedSectionCell.DBEntity);
                        // MarkDeleted returns whether the delete succeeded. On success,
                        // i_update_data is broadcast so other screens can reload, followed by an
                        // alert. On failure, only an error message is sent.
                        if (DalServiceManager.MarkDeleted(SelectedSectionCell.DBEntity))
                        {
                            MessagingCenter.Send<object, object>(this, "i_update_data", null);
                            MessagingCenter.Send<object, Message>(this, "message", new Message
                            {
                                Type = MessageType.AlertMessage,
                                Text = StringService.GetLocalizedString("sections_deleted")
                            });
                        }
                        else
                        {
                            MessagingCenter.Send<object, Message>(this, "message", new Message
                            {
                                Type = MessageType.ErrorMessage,
                                Text = StringService.GetLocalizedString("sections_deleted_failure")
                            });
                        }
                    }
                });
            }
        }


         


        #endregion
    }
}
