/*
 * Two modes for opening the thresholds page: Edit or Selection.
 */
namespace Core.UI.ViewModels
{
    public enum ThresholdsPageOpenType
    {
        Edit,
        Selection
    }
}
