/*
 * Host callbacks for right-image taps and for each of the cell's two fields losing focus.
 */
namespace Core.Utility.Custom
{
    public interface IGridCellWithRightImageHost
    {
        void OnRightImageTapped(object tappedObject);

        void Field1_Unfocused(object sender);

        void Field2_Unfocused(object sender);
    }
}
