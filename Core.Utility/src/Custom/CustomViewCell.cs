/*
 * Base of the app's XAML view cells, and the grid that lays a cell out.
 */
namespace Core.Utility.Custom
{
    using Xamarin.Forms;

    public class CustomViewCell : ViewCell
    {
    }

    public class GridCell : Grid
    {
    }
}
