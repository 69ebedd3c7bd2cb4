/*
 * Read-only data for a grid cell that shows a title, a formatted subtitle, left and right images,
 * visibility and an image aspect.
 */
using Xamarin.Forms;

namespace Core.Utility.Custom
{
    public interface IGridCellWithLeftRightImagesAndTwoTitlesItem
    {
        string Title { get; }

        FormattedString Subtitle { get; }

        ImageSource LeftImage { get; }

        ImageSource RightImage { get; }

        bool IsVisible { get; }

        Aspect AspectRatio { get; }
    }
}
