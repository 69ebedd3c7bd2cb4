/*
 * View model for the image page. It starts from the parent host's image and page, so a new pick or
 * a delete made here reaches the parent through the base class's event handler. OnBack closes the
 * page as a modal.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Utility.Custom.ImagePicker
{
    public class ImagePageViewModel : ImpImagePickerHostBase
    { 
        public ImagePageViewModel(ContentPage page) : base(page)
        {
            _parentHostPage = page;
        }

        private ContentPage _parentHostPage;
        /// <summary>
        /// Chains to the page constructor with the parent's page, so the picker menu and back
        /// navigation both act on the parent's page.
        /// </summary>
        public ImagePageViewModel(IImagePickerHost parentImagePickerHostVM) : this(parentImagePickerHostVM.hostPage)
        {
            ParentImagePickerHostVM = parentImagePickerHostVM;
            PickedImage = ParentImagePickerHostVM.PickedImage;
            // Copies the parent's explicit source when there is one, and falls back to the
            // parent's bytes only otherwise; either way the base getter can show the image.
            if(PickedImage == null)
            {
                PickedImageBytes = ParentImagePickerHostVM.PickedImageBytes;
            }
            
            HeaderText = "View Image";
            ToolBarBackgroundColor = ThemeManager.Current.BackgroundColor;

            MenuBackTapCommand = new Xamarin.Forms.Command(() => OnBack());

        }

        public void OnBack()
        {
            // Pops the top modal page from the parent page's navigation stack.
            _parentHostPage.Navigation.PopModalAsync();
        }

        private Color _toolBarBackgroundColor;
        public Color ToolBarBackgroundColor
        {
            get { return _toolBarBackgroundColor; }
            set
            {
                _toolBarBackgroundColor = value;
                OnPropertyChanged("ToolBarBackgroundColor");
            }

        }

        private string _headerText;
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                OnPropertyChanged("HeaderText");
            }

        }
        public ICommand MenuBackTapCommand { get; private set; }
    }
}
