/*
 * The area of a form that shows the picked image.
 */
namespace Core.Utility.Custom.ImagePicker
{
    using Xamarin.Forms;

    public class ImagePickerView : ContentView
    {
    }
}
