/*
 * Host callback for a right-image tap in a two-title grid cell.
 */
namespace Core.Utility.Custom
{
    public interface IGridCellWithRightImageAndTwoTitlesItemHost
    {
        void OnRightImageTapped(object tappedObject);
    }
}
