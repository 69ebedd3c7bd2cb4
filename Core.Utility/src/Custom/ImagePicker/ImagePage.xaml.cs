/*
 * Full-screen page that shows a host's picked image. The constructor that takes a host gives the
 * page its own ImagePageViewModel built from that host, plus a toolbar button that reopens the
 * picker menu.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Utility.Custom.ImagePicker
{
    public partial class ImagePage : ContentPage
    {

        public IImagePickerHost parentImagePickerHostViewModel { get; private set; }
        public ImagePageViewModel ViewModel { get; private set; }

        public ImagePage()
        {

            InitializeComponent();
            Title = Resx.AppStringResources.all_viewimage;

            // Keeps the content inside the iOS safe area, so the image is not covered by system
            // bars or screen cut-outs.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        public ImagePage(IImagePickerHost mainImagePickerHostViewModel) : this()
        {
            parentImagePickerHostViewModel = mainImagePickerHostViewModel;
            ViewModel = new ImagePageViewModel(parentImagePickerHostViewModel);
            BindingContext = ViewModel;
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            // The toolbar button uses the view model's EditImageCommand, whose menu includes
            // delete while an image is shown.
            ToolbarItems.Add(new ToolbarItem()
            {
                Icon = "all_threedotmenuwhiteicon",
                Command = ViewModel.EditImageCommand
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The navigation bar takes its colours from the current theme only when the page is
            // placed inside a NavigationPage.
            if (Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = ThemeManager.Current.BackgroundColor;
                navigationPage.BarTextColor = ThemeManager.Current.TextColor;
            }
        }
    }
}
