/*
 * Single shared picker that offers camera, gallery and, when asked, delete choices in a popup
 * menu, and reports the outcome through the ImagePicked event. The photo helpers check device
 * permissions and media support, then have the plugin capture or choose an image whose longer side
 * is at most 1024. They pass the image to ImageManipulator.SquareImageAsync with size 1024 and
 * return the bytes. A refusal, missing support or cancel returns null instead of throwing. The
 * menu still raises the event with that null, so subscribers must treat null bytes with IsToDelete
 * false as no change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Core.Utility.EventArgs;
using Splat;
using Core.Utility.DialogUtil;
using Core.Utility.Extentions;

namespace Core.Utility.Custom.ImagePicker
{
    public class ImagePicker
    {
        /*Singleton*/
        private ImagePicker() { }
        private static volatile ImagePicker _instance;
        private static readonly System.Object _lockObj = new Object();

        /// <summary>
        /// Double-checked locking. The outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static ImagePicker Instance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                        _instance = new ImagePicker();
                }
            }
            return _instance;
        }
        public async Task showCamera(ContentPage page, bool hasDelete)
        {
            _instance.ImagePicked?.Invoke(_instance, new ImagePickedEventArgs() { ImageBytes = await takePhoto(), IsToDelete=false});        
        }
        /// <summary>
        /// Returns before the user chooses. Each menu item's command raises ImagePicked when its
        /// work finishes, so callers learn the result only through the event.
        /// </summary>
        public void showImagePickerDialogAsync(ContentPage page, bool hasDelete)
        {
            List<ImageMenuItem> popupImageMenuItems = new List<ImageMenuItem>();
            popupImageMenuItems.Add(new ImageMenuItem { Title = Resx.AppStringResources.all_camera, IsBorderVisible = true, Command = new Command(async () => { _instance.ImagePicked?.Invoke(_instance, new ImagePickedEventArgs() { ImageBytes = await takePhoto(), IsToDelete = false }); }) });
            popupImageMenuItems.Add(new ImageMenuItem { Title = Resx.AppStringResources.all_photo, IsBorderVisible = true, Command = new Command(async () => { _instance.ImagePicked?.Invoke(_instance, new ImagePickedEventArgs() { ImageBytes = await pickPhoto(), IsToDelete = false }); }) });
            // The delete choice is added only when the caller asks for it. After the user
            // confirms, it raises the event with null bytes and IsToDelete set.
            if (hasDelete) { 
                popupImageMenuItems.Add(new ImageMenuItem { Title = Resx.AppStringResources.all_photo_delete, IsBorderVisible = true,
                    Command = new Command(async () =>
                    {
                        var result = await Dialog.ConfirmAsync(Resx.AppStringResources.delete_image, "", Resx.AppStringResources.all_ok_capital, Resx.AppStringResources.all_cancel_capital);
                        // Cancelling the confirmation raises nothing, so the current image stays.
                        if (result)
                        {
                            _instance.ImagePicked?.Invoke(_instance, new ImagePickedEventArgs() { ImageBytes = null, IsToDelete = true });
                        }

                    }) });
            }
            Dialog.ShowPopupMenu(Resx.AppStringResources.all_chooseaction, popupImageMenuItems, true);

        }
        /// <summary>
        /// Builds an action sheet with camera and gallery choices, using an icon loaded by blocking
        /// on the load task. If loading throws, a toast is shown and the items have no icon.
        /// Returns the disposable from ShowActionSheet.
        /// </summary>
        public IDisposable showImagePickerDialog()
        {

            IBitmap texture = null;
            try
            {
                texture = BitmapLoader.Current.LoadFromResource("all_projectimage.png", null, null).Result;
            }
            catch
            {
                Dialog.ShowShortToast(false, "Could not load image", Color.Gray.ToHex());
            }

            var ai = new List<ActionSheetItem>
            {
                new ActionSheetItem
                {
                    Text = "Take Photo",
                    Icon = texture,
                    Action = async () =>
                    {

                        _instance.ImagePicked?.Invoke(_instance, new ImagePickedEventArgs() { ImageBytes = await takePhoto(), IsToDelete = false });
                    }
                },
                new ActionSheetItem{
                    Text = "Pick Photo",
                    Icon = texture,
                    Action = async () =>
                     {

                        _instance.ImagePicked?.Invoke(_instance, new ImagePickedEventArgs() { ImageBytes = await pickPhoto(), IsToDelete = false });

                     }

                }
            };

            return Dialog.ShowActionSheet(true, true, null, null, ai);



        }
        public static async Task<byte[]> takePhoto()
        {
            // Permission is checked before availability, so a refusal returns null without the
            // camera being touched.
            if (!await DevicePermissionManager.CheckCameraPermissions())
            {
                return null;
            }
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {

                Logger.Debug("No Camera", ":( No camera avaialble.", "OK");

                return null;
            }

            // Asks the plugin to limit the longer side to 1024 and to allow cropping before the
            // stream is read.
            var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.MaxWidthHeight,
                Directory = "Images/Temp",
                Name = "test.jpg",
                AllowCropping = true,
                MaxWidthHeight = 1024
            });
            if (file == null)
                return null;

           
            
            using (file)
            using (var resizedImageStream = file.GetStream())
            {
                if (resizedImageStream == null)
                {
                    return null;
                }

                // Unlike pickPhoto, this passes the plain file stream rather than the stream rotated
                // for external storage.
                return await ImageManipulator.SquareImageAsync(resizedImageStream, 1024);
            }
        }

        /// <summary>
        /// Wraps the processed bytes in an image source whose factory opens a fresh stream over the
        /// same array on each read, so the source can be loaded more than once.
        /// </summary>
        private async static Task<ImageSource> GetImageResourceFromMediaFileAsync(MediaFile file)
        {
            var resizedImage = await GetImageBytesFromMediaFileAsync(file);

            if (resizedImage == null)
            {
                return null;
            }

            return ImageSource.FromStream(() =>
            {
                return new MemoryStream(resizedImage);
            });

        }

        private async static Task<byte[]> GetImageBytesFromMediaFileAsync(MediaFile file)
        {
            var resizedImageStream = file.GetStreamWithImageRotatedForExternalStorage();
            if (resizedImageStream == null)
            {
                return default(byte[]);
            }

            return await ImageManipulator.SquareImageAsync(resizedImageStream, 1024);
        }

        public async static Task<byte[]> pickPhoto()
        {

            // Gallery access needs the photos permission on iOS and the storage permission on
            // Android. On any other platform neither check runs.
            if (Device.RuntimePlatform == "iOS" && !await DevicePermissionManager.CheckPhotosPermissions())
            {
                return null;
            }
            if (Device.RuntimePlatform == "Android" && !await DevicePermissionManager.CheckStoragePermissions())
            {
                return null;
            }
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                Logger.Debug("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return null;
            }
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.MaxWidthHeight, MaxWidthHeight = 1024 });
            if (file == null)
                return null;

            // Reads the stream rotated for external storage, as GetImageBytesFromMediaFileAsync
            // does, rather than the plain stream that takePhoto uses.
            using (file)
            using (var resizedImageStream = file.GetStreamWithImageRotatedForExternalStorage())
            {
                if (resizedImageStream == null)
                {
                    return default(byte[]);
                }

                return await ImageManipulator.SquareImageAsync(resizedImageStream, 1024);
            }
        }


        /*Events are initialized to null, making it incredibly important to add a do-nothing*/
        /*event handler whenever the event is defined.*/
        /*Otherwise an extra check is needed around the call to the event handler.*/
        /*Delegates are initialized to a do-nothing lambda to prevent this duplication.*/
        public event EventHandler<ImagePickedEventArgs> ImagePicked = delegate { };
    }
}
