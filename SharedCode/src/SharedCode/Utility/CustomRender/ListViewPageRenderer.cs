/*
 * Keeps the navigation toolbar's subtitle in step with a ListViewPage. Init stores the toolbar
 * resource id in static state shared by every instance, and while that id is 0 nothing is updated.
 * The renderer subscribes to the page's PropertyChanged when an element is set and unsubscribes
 * when it is replaced or the renderer is disposed. It copies Subtitle into the toolbar under the
 * closest NavigationPageRenderer ancestor when attached to a window and whenever the Subtitle
 * property changes.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using SharedCode.Utility.Extensions;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace SharedCode.Utility.CustomRender
{
    public class ListViewPageRenderer : PageRenderer
    {
        private static int ToolBarResourceID { get; set; }
        /// <summary>
        /// Prevents the handler from being removed a second time if Dispose(true) runs more than
        /// once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Until this runs, the id stays 0 and SetToolbarSubtitle does nothing; the context
        /// argument is not used.
        /// </summary>
        public static void Init(Context context, int toolBarResourceID)
        {
            ToolBarResourceID = toolBarResourceID;
        }

        public ListViewPageRenderer(Context context) : base(context) { }

        /// <summary>
        /// Applies the current subtitle once the renderer is in a window; later changes arrive
        /// through the PropertyChanged handler.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            SetToolbarSubtitle();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= HandlePropertyChangedEventHandler;
            }

            if (e.NewElement != null)
            {
                e.NewElement.PropertyChanged += HandlePropertyChangedEventHandler;
            }

            base.OnElementChanged(e);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                if (Element != null)
                {
                    Element.PropertyChanged -= HandlePropertyChangedEventHandler;
                }
                _disposed = true;
            }

            base.Dispose(disposing);
        }

        void HandlePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Core.Utility.Pages.ListViewPage.SubtitleProperty.PropertyName)
            {
                SetToolbarSubtitle();
            }
        }

        void SetToolbarSubtitle()
        {
            if (ToolBarResourceID == 0) return;

            // If any link is missing, such as no ancestor or no toolbar with that id, the update
            // is skipped.
            var navigationPageRenderer = this.FindClosestAncestor<NavigationPageRenderer>();
            Toolbar toolbar = navigationPageRenderer?.FindViewById<Toolbar>(ToolBarResourceID);

            if (toolbar != null)
            {
                var listview = this.Element as Core.Utility.Pages.ListViewPage;
                // A page that is not a ListViewPage sets the subtitle to null, which clears it.
                toolbar.Subtitle = listview?.Subtitle;
            }
        }
    }
}
