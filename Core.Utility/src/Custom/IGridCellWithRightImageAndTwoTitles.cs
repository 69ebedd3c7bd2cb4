/*
 * Read-only data for a grid cell with a title, a plain-text subtitle, two images and font
 * attributes; IsSubTitleAvailable flags whether the subtitle applies.
 */
using Xamarin.Forms;

namespace Core.Utility.Custom
{
    public interface IGridCellWithRightImageAndTwoTitles
    {
        string Title { get; }

        string Subtitle { get; }

        ImageSource LeftImage { get; }

        ImageSource RightImage { get; }

        FontAttributes Attributes { get; }

        bool IsSubTitleAvailable { get; }
    }
}
