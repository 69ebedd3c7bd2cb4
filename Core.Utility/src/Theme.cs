/*
 * Holds a CSS string plus text and background colors for the normal, disabled and pressed states;
 * as a struct, it is copied on assignment.
 */
using Xamarin.Forms;

namespace Core.Utility
{
    public struct Theme
    {
        public string Css { get; set; }
        public Color TextColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color TextColorDisabled { get; set; }
        public Color BackgroundColorDisabled { get; set; }
        public Color TextColorPressed { get; set; }
        public Color BackgroundColorPressed { get; set; }
    }
}
