/*
 * Base view model for a detail page that edits one entity of type T and its image. Edits to Entity
 * are compared with the OriginalEntity snapshot; a change, a non-blank name and CanEdit together
 * enable the bottom button, whose command runs the subclass's SaveAsync. While the page is shown,
 * results from the shared ImagePicker flow into PickedImageBytes, and PickedImage turns those
 * bytes or the entity's image link into a displayable source. Leaving with unsaved changes first
 * asks for confirmation.
 */
using System;
using Core.BLE;
using Xamarin.Forms;
using Core.DAL.DBModel;
using Plugin.Geolocator;
using System.Windows.Input;
using Core.Utility.Services;
using Core.DAL.DBServices;
using Core.Utility.Popup;
using System.Collections.Generic;
using Core.Utility.Properties;
using Core.Utility.Custom.ImagePicker;
using Core.Utility;
using Core.Utility.EventArgs;
using Plugin.Geolocator.Abstractions;
using Core.Utility.Messages;
using System.Threading.Tasks;
using Core.Utility.Custom;

namespace Core.UI.ViewModels
{
	public abstract class DetailViewModelBase<T> :  OptionalSettingHostViewModelBase, IImagePickerHost
				  where T : IEntity, IEntityWithImage, new()
	{
		public bool IsDataSaved = false;
		protected DALServiceManager DalServiceManager{ get; private set;} = DALServiceManager.UISingleton();
		private ICommand _bottomButtonCommand;
		public T OriginalEntity { get; protected set;}
		/// <summary>
		/// Compares snapshot and working copy through T's Equals. While OriginalEntity is null the
		/// call throws and the catch reports no change, which also covers construction, when
		/// CanUpdate is already read.
		/// </summary>
		protected virtual bool IsEntityValuesChanged ()
		{
			try{
				var originalEntity = OriginalEntity;
				return !originalEntity.Equals (Entity);
			}
			catch(Exception ex)
			{
				Logger.Debug(ex);
				return false;
			}
		}

        public DetailPageOpenType OpenPageFor { get; set; }
        protected ImagePicker imagePickerInstance = ImagePicker.Instance();
        ImagePage fullImageViewPage = null;
        DetailPageOpenType openPageForBeforeViewFullImage;

		/// <summary>
		/// Needs a name with at least one non-space character and a changed entity; a name of "  "
		/// trims to length 0 and keeps saving disabled.
		/// </summary>
		public virtual bool CanUpdate 
		{
			get {
				return (
					(this.Entity.Name != null) &&
					(this.Entity.Name.Trim().Length > 0) &&
					(IsEntityValuesChanged())
				);
			}
		}

        public T Entity {get ; protected set;} =new T(); 

		/// <summary>
		/// ImagePicked is hooked on every Appearing and unhooked on Disappearing, so a page that
		/// has disappeared stops receiving results from the shared picker.
		/// </summary>
		public DetailViewModelBase (Page page) : base (page)
		{
			SetExecutableCommands();
			InitImpImagePicker();
            page.Appearing += (sender, e) => {
				imagePickerInstance.ImagePicked += OnImagePicked;
				IsDemoOrReadOnly();
            };
            page.Disappearing += (sender, e) => {
                imagePickerInstance.ImagePicked -= OnImagePicked;
            };
		}
		public override bool CanEdit ()
		{
			return !IsArchivedEntity () && !IsDemoEntity () && !IsReadOnlyEntity () && base.CanEdit ();
		}

		/// <summary>
		/// Null bytes without the delete flag are ignored. With the flag, ImageLink is cleared
		/// first, so storing the null bytes finds neither bytes nor link and returns to the
		/// add-image state; non-null bytes replace the shown image.
		/// </summary>
		private void OnImagePicked(object imagePicker, ImagePickedEventArgs pickerArgs)
		{
            byte[] imageBytes = pickerArgs.ImageBytes;
			if (imageBytes == null)
			{
				if (pickerArgs.IsToDelete == false)
				{
                    return;
				}
				Entity.ImageLink = string.Empty;
			}
            PickedImageBytes = imageBytes;
		}
		public ICommand BottomButtonCommand {
			get {
				return _bottomButtonCommand;
			}
			// Also tints the background: the theme background when saving is possible, the
			// disabled text color otherwise.
			set {
				_bottomButtonCommand = value;
				OnPropertyChanged ("BottomButtonCommand");

				if (CanEdit () && CanUpdate) {
					this.BackgroundColor = ThemeManager.Current.BackgroundColor;
				} else {
					this.BackgroundColor = ThemeManager.Current.TextColorDisabled;
				}
                
			}
		}
		public bool Executable ()
		{
			return CanEdit () && CanUpdate;
		}

		/// <summary>
		/// ChangeCanExecute makes bound buttons query Executable again, and the tint is recomputed
		/// to match; BottomButtonCommand must be a Command for the cast.
		/// </summary>
		public void ReEvaluateExecutionOfCommands()
		{
			((Command)BottomButtonCommand).ChangeCanExecute ();
			this.BackgroundColor = Executable () ? ThemeManager.Current.BackgroundColor : ThemeManager.Current.TextColorDisabled;
		}
		public void SetExecutableCommands ()
		{
			BottomButtonCommand = new Command (() => SaveAsync (), Executable);
		}
        /// <summary>
        /// AboutToLeave ignores repeated presses while a leave is in progress. Unsaved editable
        /// changes trigger a confirmation: confirming resets OpenPageFor to View and goes back,
        /// cancelling clears the flag. An exception also clears it so later presses still work.
        /// </summary>
        public override async void BackButtonPressed(object obj)
		{
			try{
				if (!AboutToLeave) {
					AboutToLeave = true;
					ServiceLocator.GetService<IKeyboardHelper> ().HideKeyboard ();	
					if (CanEdit () && IsEntityValuesChanged ()) {
                        MessagingCenter.Send<object, Message> (this, "message", new Message {
							Type = MessageType.ConfirmAction,
							Text = StringService.GetLocalizedString ("all_msg_unsaved"),
							ConfirmAction = () => {
                                OpenPageFor = DetailPageOpenType.View;
                                base.BackButtonPressed(obj);
                            },
                            CancelAction = () => {
								AboutToLeave = false;
							}
						});
					} else {
                        OpenPageFor = DetailPageOpenType.View;
						base.BackButtonPressed(obj);
                    }
                }
			}catch (Exception ex) {
				AboutToLeave = false;
			}
		}

		public string Name {
			get {
				return this.Entity.Name;
			}
			set {
				// Empty input is stored as null, which makes CanUpdate false; every change
				// re-evaluates the bottom button.
				if (string.IsNullOrEmpty (value) == true)
					Entity.Name = null;
				else
					Entity.Name = value;
				
				OnPropertyChanged ("Name");
				ReEvaluateExecutionOfCommands ();
			}
		}

		/// <summary>
		/// The iOS check length &gt; 7 and the Android check length &gt;= 8 are the same bound; one
		/// trailing character is cut, so "12345678" becomes "1234567". Other platforms flag
		/// nothing.
		/// </summary>
		public void HandleValueChangedOnEntryNumericTextBoxKeep7Digits (object sender, TextChangedEventArgs e)
		{
            if (sender is Entry == false)
            {
                return;
            }
            Entry entry = (Entry)sender;
            string text = entry.Text;
            bool isOutOfRange = false;
            if (text != null)
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        {
                            isOutOfRange = text.Length > 7;
                            break;
                        }
                    case Device.Android:
                        {
                            isOutOfRange = text.Length >= 8;
                            break;
                        }
                }
                if (isOutOfRange)
                    text = text.Remove(text.Length - 1);
                entry.Text = text;
            }
		}
		/// <summary>
		/// Bound of 4, plus a minus rule: if the last "-" sits past index 0 the final character is
		/// dropped, so "12-" gives "12" while "-12" stays.
		/// </summary>
		public void HandleValueChangedOnEntryNumericTextBoxKeep4Digits (object sender, TextChangedEventArgs e)
		{
			if (sender is Entry == false) {
				return;
			}
			Entry entry = (Entry)sender;
			string text = entry.Text;

			Boolean isOutOfRange = false;

			if (text != null) {
				switch (Device.RuntimePlatform) {
				case Device.iOS:
					{
						isOutOfRange = (text.Length > 4);
						break;
					}
				case Device.Android:
					{
						isOutOfRange = (text.Length >= 5);
						break;
					}
				}
                if (text.Contains("-"))
                {
                    if (text.LastIndexOf("-") > 0)
                        text = text.Remove(text.Length - 1);
                }
                // isOutOfRange was computed before the minus check, so one change can lose two
                // characters: "-1234-" becomes "-1234" and then "-123".
                if (isOutOfRange)
					text = text.Remove (text.Length - 1);
				entry.Text = text;
			}
		}
        /// <summary>
        /// Same rules as the 4-digit handler with a bound of 6.
        /// </summary>
        public void HandleValueChangedOnEntryNumericTextBoxKeep6Digits(object sender, TextChangedEventArgs e)
        {
            if (sender is Entry == false)
            {
                return;
            }
            Entry entry = (Entry)sender;
            string text = entry.Text;

            Boolean isOutOfRange = false;

            if (text != null)
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        {
                            isOutOfRange = (text.Length > 6);
                            break;
                        }
                    case Device.Android:
                        {
                            isOutOfRange = (text.Length >= 7);
                            break;
                        }
                }
                if (text.Contains("-"))
                {
                    if (text.LastIndexOf("-") > 0)
                        text = text.Remove(text.Length - 1);
                }
                if (isOutOfRange)
                    text = text.Remove(text.Length - 1);
                entry.Text = text;
            }
        }

        /// <summary>
        /// Shows the attached image's bytes, or with none falls back to ImageLink or the add state;
        /// nothing is awaited, so it finishes synchronously.
        /// </summary>
        protected async Task LoadImageAsync()
        {
            if (Entity.Image != null)
            {
                UpdatePickImageBytes(Entity.Image.ImageBytes);
            }
            else
            {
                UpdatePickImageBytes(null);
            }
        }

        // IMPLEMENT FOR IImagePickerHost

        public ImagePickerView ImagePickerView { get; protected set; }

        public Xamarin.Forms.ContentPage hostPage { get; set; }

        public ICommand AddImageCommand { get; private set; }

        public ICommand EditImageCommand { get; private set; }

        public ICommand ViewImageCommand { get; private set; }

        /// <summary>
        /// ContextPage must be a ContentPage or the cast throws. Add and edit open the same dialog,
        /// only edit offering deletion; the view starts in the add state.
        /// </summary>
        public void InitImpImagePicker()
        {
            hostPage = (Xamarin.Forms.ContentPage)ContextPage; 

            AddImageCommand = new Command(() => UpdateImageAsync(false));
            EditImageCommand = new Command(() => UpdateImageAsync(true));
            ViewImageCommand = new Command(() => ViewImage());

            IsAddingImage = true;
        }

        /// <summary>
        /// Shares the AboutToLeave guard with the back button, so repeated taps are ignored; the
        /// view model itself is the navigation parameter of the "Image" page.
        /// </summary>
        private void ViewImage()
        {
            if (AboutToLeave == true) {
                return;
            }
            AboutToLeave = true;
            var open = ServiceLocator.GetService<INavigationService>();
            open.NavigateAsync ("Image", this) ;
        }
        private string _textAddImage;
        public string TextAddImage
        {
            get
            {
                return _textAddImage;
            }
            set
            {
                _textAddImage = value;
                OnPropertyChanged("TextAddImage");
            }
        }

        private bool _isAddingImage;
        public bool IsAddingImage
        {
            get
            {
                return _isAddingImage;
            }
            set
            {
                _isAddingImage = value;
                OnPropertyChanged("IsAddingImage");
                OnPropertyChanged("IsEditingImage");
            }
        }
        public bool IsEditingImage { get {
                return !_isAddingImage;
            } }

        private byte[] _pickedImageBytes;

        public virtual byte[] PickedImageBytes
        {
            get
            {
                return _pickedImageBytes;
            }

            set
            {
                UpdatePickImageBytes(value);
            }
        }

        /// <summary>
        /// Clears any explicitly set PickedImage so the new bytes take precedence. The add state
        /// with height 50 applies only with no bytes and no image link, otherwise the edit state
        /// with height 200.
        /// </summary>
        void UpdatePickImageBytes(byte[] value)
        {
            _pickedImage = null;
            _pickedImageBytes = value;

            if (value == null && (Entity.ImageLink == null || Entity.ImageLink == string.Empty))
            {
                IsAddingImage = true;
                if (ImagePickerView != null) {
                    ImagePickerView.HeightRequest = 50;
                }
            }
            else
            {
                IsAddingImage = false;
                if (ImagePickerView != null) {
					ImagePickerView.HeightRequest = 200;
                }
            }

            NotifyPropertyChanged("PickedImage");
        }

        private ImageSource _pickedImage;
        /// <summary>
        /// Resolution order: a source set through the setter, then PickedImageBytes in a fresh
        /// MemoryStream, then ImageLink as a cached URI from PropertyGenerator.GetAzureImageURI,
        /// else null.
        /// </summary>
        public ImageSource PickedImage
        {
            get
            {
                // Could be new picked image
                if (_pickedImage != null)
                {
                    return _pickedImage;
                }
                else if (PickedImageBytes != null)
                {
                    return ImageSource.FromStream(() => new System.IO.MemoryStream(this.PickedImageBytes));
                }
                else if (!string.IsNullOrEmpty(Entity.ImageLink))
                {
                  return new UriImageSource {
                        CachingEnabled = true,
						Uri = new System.Uri(PropertyGenerator.GetAzureImageURI(Entity.ImageLink))
                        
                    };
                }
                else
                {
                    return null;
                }
            }
            set
            {
                _pickedImage = value;
                this.NotifyPropertyChanged("PickedImage");
            }
        }
        /**
         * Show image picker popup dialog
         */
        void UpdateImageAsync(bool hasDelete)
        {
            // Opens only when editing is allowed; hasDelete controls whether removal of the
            // current image is offered.
            if (CanEdit())
            {
                imagePickerInstance.showImagePickerDialogAsync(hostPage, hasDelete);
            }
        }
        
        public abstract Task SaveAsync();
    }
}
