/*
 * First page of the welcome walkthrough: thanks, the sensor picture, and a way to skip the tour.
 */
using Xamarin.Forms;

namespace Core.UI.Views.Tutorials.Templates
{
    public partial class WelcomeWalkthroughFirstPage : ContentView
    {
        public WelcomeWalkthroughFirstPage()
        {
            InitializeComponent();
        }
    }
}
