/*
 * Two modes for opening the mixes page: Selection or View.
 */
namespace Core.UI.ViewModels
{
    public enum SCMixesPageOpenType
    {
        Selection,
        View,
    }
}
