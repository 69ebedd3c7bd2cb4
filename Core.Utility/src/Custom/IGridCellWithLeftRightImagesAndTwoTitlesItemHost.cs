/*
 * Callback that a grid-cell host implements to handle a tap on the right image.
 */
namespace Core.Utility.Custom
{
    public interface IGridCellWithLeftRightImagesAndTwoTitlesItemHost
    {
        void OnRightImageTapped(object tappedObject);
    }
}
