/*
 * Drives a screen that either creates a section inside a project or edits an existing one. One
 * constructor starts a blank section for the given project. The other edits a copy of an existing
 * section and keeps the passed-in one as the baseline. SaveAsync calls SaveData under the shared
 * database lock; on success it broadcasts a data-update message, uploads any attached image, shows
 * a localized result message and navigates. Property setters write straight into the working
 * entity and re-evaluate commands, so their availability follows each edit.
 */
using System;
using System.Threading.Tasks;
using Core.DAL.DBModel;
using Core.UI.SyncTasks;
using Core.Utility;
using Core.Utility.Custom.ImagePicker;
using Core.Utility.Messages;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public class NewSectionViewModel : DetailViewModelBase<Section>
    {
        public NewSectionViewModel(Page page, ImagePickerView imagePickerView, Project project) : base(page)
        {
            ImagePickerView = imagePickerView;
            _project = project;

            Entity = new Section();

            // The original is a bare section carrying only the new entity's UUID, so the pair
            // refers to the same record; SaveData does not read it in create mode.
            OriginalEntity = new Section
            {
                UUID = Entity.UUID
            };

            OpenPageFor = DetailPageOpenType.Create;

            InitializeToolBar(StringService.GetLocalizedString("new_section_title_new"));
            ButtonText = StringService.GetLocalizedString("all_done");
            TextAddImage = StringService.GetLocalizedString("new_section_set_photo");
        }

        public NewSectionViewModel(Page page, ImagePickerView imagePickerView, Section section) : base(page)
        {
            ImagePickerView = imagePickerView;
            OriginalEntity = section;
            _project = section.Project;
            // Edits go to the copy, leaving the passed-in section as the baseline that SaveData
            // hands to DalServiceManager.Update together with the edited copy.
            Entity = section.Copy();
            TextAddImage = StringService.GetLocalizedString("new_section_set_photo");
            OpenPageFor = DetailPageOpenType.Edit;
            IsOptionalSettingsVisible = true;


            InitializeToolBar(StringService.GetLocalizedString("new_section_title_edit"));
            ButtonText = StringService.GetLocalizedString("all_update");
            // Not awaited, because a constructor cannot await, so the constructor returns before
            // the image has loaded.
            LoadImageAsync();
        }

        protected override Project Project
        {
            get { return _project; }
        }
        #region Private Fields

        Project _project;
        #endregion

        #region Public Methods

        public bool SaveData()
        {

            bool sucess = false;
            // Both the add and the update run while holding DBLocker, so this write never overlaps
            // other code that locks the same object.
            lock (ThreadResourceManager.DBLocker)
            {
                if (OpenPageFor == DetailPageOpenType.Create)
                {
                    sucess = DalServiceManager.AddSectionToProject(Entity, _project, true);
                }
                else
                {
                    sucess = DalServiceManager.Update(Entity, OriginalEntity);
                }
            }
            return sucess;
        }

        #endregion

        #region Override Methods

        public async override Task SaveAsync()
        {
            // SaveData runs synchronously on the calling thread before the first await.
            IsDataSaved = SaveData();
            if (IsDataSaved)
            {
                MessagingCenter.Send<object, object>(this, "i_update_data", null);
                if (Entity.Image != null)
                {
                    // The upload runs only after a successful save and only when an image is
                    // attached; clearing the photo sets Image to null, so nothing is uploaded.
                    await AzureImageUpladingTaskManager.UploadImage(Entity.Image, true);
                }
                if (OpenPageFor == DetailPageOpenType.Create)
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message
                    {
                        Type = MessageType.Information,
                        Text = StringService.GetLocalizedString("new_section_add_success")
                    });
                    // In create mode the page goes back and then opens "Sensors" for the new
                    // section; neither navigation call is awaited.
                    ServiceLocator.GetService<INavigationService>().GoBack();
                    ServiceLocator.GetService<INavigationService>().NavigateAsync("Sensors", Entity);
                }
                else
                {
                    MessagingCenter.Send<object, Message>(this, "message", new Message
                    {
                        Type = MessageType.Information,
                        Text = StringService.GetLocalizedString("new_section_update_success")
                    });
                    ServiceLocator.GetService<INavigationService>().GoBack();
                }
            }
            else
            {
                // On failure there is no navigation, so the page stays open showing the error
                // message.
                MessagingCenter.Send<object, Message>(this, "message", new Message
                {
                    Type = MessageType.Error,
                    Text = StringService.GetLocalizedString("all_save_fail")
                });
            }
        }

        #endregion

        #region Public Properties
        #region add section fields

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public string Comment
        {
            get
            {
                return Entity.Comment;
            }
            set
            {
                // Empty input is stored as null, so clearing the text box leaves Comment null
                // rather than "".
                if (string.IsNullOrEmpty(value))
                {
                    Entity.Comment = null;
                }
                else
                {
                    Entity.Comment = value;
                }
                OnPropertyChanged("Comment");
                ReEvaluateExecutionOfCommands();
            }
        }

        public override byte[] PickedImageBytes
        {
            get
            {
                return base.PickedImageBytes;
            }

            set
            {
                // New bytes are wrapped in a new LocalImage; null removes the image and also
                // blanks ImageLink, so the stored link is dropped too. The base setter runs
                // afterwards, so the getter returns the same value.
                if (value != null)
                {
                    Entity.Image = new LocalImage
                    {
                        ImageBytes = value,
                    };
                }
                else
                {
                    Entity.ImageLink = string.Empty;
                    Entity.Image = null;
                }
                base.PickedImageBytes = value;
                ReEvaluateExecutionOfCommands();
            }
        }

        #endregion
        #region button

        string _buttonText;
        /// <summary>
        /// Bound label for the save button: "all_done" when creating and "all_update" when editing.
        /// </summary>
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                OnPropertyChanged("ButtonText");
            }
        }


        #endregion

        #endregion
    }
}
