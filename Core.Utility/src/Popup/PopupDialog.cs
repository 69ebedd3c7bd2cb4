/*
 * A popup laid over a page: while shown, the page's content sits under the popup's view.
 */
namespace Core.Utility.Popup
{
    using Xamarin.Forms;

    /// <summary>
    /// Showing swaps the page's content for a grid that holds the old content and the popup. Hiding
    /// puts the old content back.
    /// </summary>
    public class PopupDialog
    {
        readonly ContentPage _page;
        readonly int _height;
        View _pageContent;
        bool _show;

        /// <summary>
        /// A page that is not a ContentPage leaves _page null, and then the Show setter returns at
        /// once and nothing is shown.
        /// </summary>
        public PopupDialog(Page page, View content, int height)
        {
            _page = page as ContentPage;
            Content = content;
            _height = height;
        }

        /// <summary>
        /// PopupMenu passes null to the constructor and assigns Content afterwards.
        /// </summary>
        public View Content { get; protected set; }

        public bool Show
        {
            get => _show;
            set
            {
                // Setting the current value again does nothing, so the page's content is never
                // wrapped twice.
                if (_show == value || _page == null)
                    return;
                _show = value;
                if (value)
                {
                    // The current content is kept so that hiding can restore it.
                    _pageContent = _page.Content;
                    Content.HeightRequest = _height;
                    Content.VerticalOptions = LayoutOptions.Center;
                    // Both children share the grid's single cell. The popup is added last so it
                    // draws above the page content, with a black background at 40% opacity behind
                    // them.
                    var overlay = new Grid { BackgroundColor = Color.FromRgba(0, 0, 0, 0.4) };
                    if (_pageContent != null)
                        overlay.Children.Add(_pageContent);
                    overlay.Children.Add(Content);
                    _page.Content = overlay;
                }
                else
                {
                    ((Grid)_page.Content).Children.Clear();
                    // The overlay's children are cleared first, so the saved content is detached
                    // from the grid before it goes back onto the page. A page that had no content
                    // gets null back.
                    _page.Content = _pageContent;
                }
            }
        }
    }

    /// <summary>
    /// The popup menu of a list page: its title and items come from the page's IPopupMenuHost.
    /// </summary>
    public class PopupMenu : PopupDialog
    {
        /// <summary>
        /// The base height is listViewHeight truncated to int. All parts bind by name to the
        /// binding context: MenuTitle, AllMenuItems, DismissMenu and PopUpMenuBackgroundColor.
        /// </summary>
        public PopupMenu(Page page, double listViewHeight)
            : base(page, null, (int)listViewHeight)
        {
            var title = new Label();
            title.SetBinding(Label.TextProperty, "MenuTitle");
            var list = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
            list.ItemTemplate.SetBinding(TextCell.TextProperty, "Title");
            list.ItemTemplate.SetBinding(TextCell.CommandProperty, "Command");
            list.SetBinding(ListView.ItemsSourceProperty, "AllMenuItems");
            var dismiss = new TapGestureRecognizer();
            // Tapping the title runs the context's DismissMenu command.
            dismiss.SetBinding(TapGestureRecognizer.CommandProperty, "DismissMenu");
            title.GestureRecognizers.Add(dismiss);
            Content = new StackLayout { Children = { title, list } };
            // This binding can only be set here, because Content stays null until the line before.
            Content.SetBinding(VisualElement.BackgroundColorProperty, "PopUpMenuBackgroundColor");
        }
    }
}
