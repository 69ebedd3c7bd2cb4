/*
 * Page bases: a list page with a subtitle under its title, and a page shown modally.
 */
namespace Core.Utility.Pages
{
    using Xamarin.Forms;

    public class ListViewPage : ContentPage
    {
        public static readonly BindableProperty SubtitleProperty =
            BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(ListViewPage), null);

        public string Subtitle
        {
            get => (string)GetValue(SubtitleProperty);
            set => SetValue(SubtitleProperty, value);
        }
    }

    public class ModalContentPage : ContentPage
    {
    }
}
