/*
 * Base view model for screens that show one picked image. Its commands open the shared picker
 * menu, and a handler on the picker's ImagePicked event stores the returned bytes and copies them
 * to the parent host. PickedImageBytes and PickedImage set the mode flags: with neither bytes nor
 * an image the host is in adding mode, else in editing mode. IsAddingImage always sets
 * IsEditingImage to its opposite. PickedImage returns an explicitly set source when there is one
 * and otherwise builds a source from the bytes.
 */
using System.IO;
using System.Windows.Input;
using Core.Utility.DialogUtil;
using Xamarin.Forms;

namespace Core.Utility.Custom.ImagePicker
{
    public class ImpImagePickerHostBase : ImpNotifyPropertyChangedBase
    {
        public IImagePickerHost ParentImagePickerHostVM { get; protected set; }

        private string _textAddImage;
        private bool _isAddingImage;
        private bool _isEditingImage;

        private byte[] _pickedImageBytes;
        private bool _isAwaitingPick;
        public ContentPage hostPage { get; private set; }
        public ICommand AddImageCommand { get; private set; }
        public ICommand EditImageCommand { get; private set; }
        public ICommand ViewImageCommand { get; private set; }
        /// <summary>
        /// The picker is a single shared instance, so a host subscribes to its event only when it
        /// opens the menu and unsubscribes when it takes the pick; the picker then no longer holds it.
        /// </summary>
        private ImagePicker imagePickerInstance = ImagePicker.Instance();
        private System.EventHandler<EventArgs.ImagePickedEventArgs> _onImagePicked;

        public ImpImagePickerHostBase(ContentPage page)
        {
            this.hostPage = page;
            IsAddingImage = true;
            AddImageCommand = new Command(() =>
            {
                UpdateImageAsync(false);
            });
            EditImageCommand = new Command(() =>
            {
                // The current editing flag is passed as hasDelete, so the delete choice appears in
                // the menu only while an image is shown.
                UpdateImageAsync(IsEditingImage);
            });

            ViewImageCommand = new Command(() =>
            {
                ViewImage();
            });

            _onImagePicked = (imagePicker, pickerArgs) =>
            {
                if (!_isAwaitingPick)
                {
                    return;
                }
                _isAwaitingPick = false;
                imagePickerInstance.ImagePicked -= _onImagePicked;
                byte[] imageBytes = pickerArgs.ImageBytes;
                // Null bytes mean a cancelled or refused pick, or a confirmed delete. A cancel
                // returns and leaves the stored image as it was; a delete falls through and stores
                // null, which switches back to adding mode.
                if (imageBytes == null)
                {
                    if (!pickerArgs.IsToDelete)
                    {
                        return;
                    }
                    IsEditingImage = false;
                }
                PickedImageBytes = imageBytes;
                ParentImagePickerHostVM?.PickedImageBytes = PickedImageBytes;
            };

            TextAddImage = Resx.AppStringResources.new_sensor_set_photo;
        }

        private void ViewImage()
        {
        }

        public string TextAddImage
        {
            get { return _textAddImage; }
            set
            {
                _textAddImage = value;
                OnPropertyChanged("TextAddImage");
            }
        }

        public bool IsAddingImage
        {
            get { return _isAddingImage; }
            set
            {
                _isAddingImage = value;
                OnPropertyChanged("IsAddingImage");
                IsEditingImage = !_isAddingImage;
            }
        }

        public bool IsEditingImage
        {
            get { return _isEditingImage; }
            set
            {
                _isEditingImage = value;
                OnPropertyChanged("IsEditingImage");
            }
        }

        public byte[] PickedImageBytes
        {
            get => _pickedImageBytes;
            set
            {
                // The explicit source is cleared first, so PickedImage falls back to the new bytes
                // and the change notification shows the new picture.
                _pickedImage = null;
                _pickedImageBytes = value;
                IsAddingImage = (value == null);
                OnPropertyChanged("PickedImage");
            }
        }

        private ImageSource _pickedImage=null;
        public ImageSource PickedImage
        {
            get
            {
                if (_pickedImage != null)
                {
                    return _pickedImage;
                }
                else if (PickedImageBytes != null)
                {
                    return ImageSource.FromStream(() => new MemoryStream(PickedImageBytes));
                }

                return null;
            }
            set
            {
                _pickedImage = value;
                IsAddingImage = value == null && _pickedImageBytes == null;
                OnPropertyChanged("PickedImage");
            }
        }

        private void UpdateImageAsync(bool hasDelete)
        {
            // Returns at once. The picked bytes arrive later through the ImagePicked handler.
            if (!_isAwaitingPick) imagePickerInstance.ImagePicked += _onImagePicked;
            _isAwaitingPick = true;
            imagePickerInstance.showImagePickerDialogAsync(hostPage,hasDelete);
        }
    }
}
