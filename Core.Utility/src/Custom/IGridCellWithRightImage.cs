/*
 * Read-only pair of text fields for a grid cell with a right image.
 */
namespace Core.Utility.Custom
{
    public interface IGridCellWithRightImage
    {
        string Field1 { get; }

        string Field2 { get; }
    }
}
