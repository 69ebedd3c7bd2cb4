/*
 * Image picker host that holds the picked image both as raw bytes and as an ImageSource, along
 * with its page.
 */
using Xamarin.Forms;

namespace Core.Utility.Custom.ImagePicker
{
    public interface IImagePickerHost
    {
        string TextAddImage { get; set; }

        byte[] PickedImageBytes { get; set; }

        ContentPage hostPage { get; set; }

        ImageSource PickedImage { get; set; }
    }
}
