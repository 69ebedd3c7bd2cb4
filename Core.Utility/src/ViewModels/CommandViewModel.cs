/*
 * Two small view models: CommandViewModel pairs a label with a command, and MediaPageViewModel
 * passes its page to ImpImagePickerHostBase.
 */
using System.Windows.Input;
using Core.Utility.Custom.ImagePicker;
using Xamarin.Forms;

namespace Core.Utility.ViewModels
{
    public class CommandViewModel     {
        public string Text { get; set; }
        public ICommand Command { get; set; }
    }
    public class MediaPageViewModel : ImpImagePickerHostBase
    {
        public MediaPageViewModel(ContentPage page):base(page)
        {
        }
    }
}
