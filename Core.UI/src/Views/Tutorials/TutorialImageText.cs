/*
 * Tutorial view that colours its Done button from the current theme's background and text colours
 * and takes its own background from the tutorial colour helper, reading each colour once at
 * construction.
 */
using Xamarin.Forms;
using Core.UI.ViewModels.Tutorials;
using Core.Utility;

namespace Core.UI.Views.Tutorials
{
    public partial class TutorialImageText : ContentView
    {
        public TutorialImageText()
        {
            InitializeComponent();

            btnDone.BackgroundColor = ThemeManager.Current.BackgroundColor;
            btnDone.TextColor = ThemeManager.Current.TextColor;

            BackgroundColor = GTColor.getTutorialBackgroundColor();
        }
    }
}
