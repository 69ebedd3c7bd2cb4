/*
 * One page of the welcome walkthrough: title, picture, description; skip, or start on the last page.
 */
using Xamarin.Forms;

namespace Core.UI.Views.Tutorials.Templates
{
    public partial class WelcomeWalkthroughView : ContentView
    {
        public WelcomeWalkthroughView()
        {
            InitializeComponent();
        }
    }
}
