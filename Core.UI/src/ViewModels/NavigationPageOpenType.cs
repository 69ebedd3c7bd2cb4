/*
 * Whether a page opens inside navigation or as a modal.
 */
namespace Core.UI.ViewModels
{
    public enum NavigationPageOpenType
    {
        NavigationPage,
        ModalPage
    }
}
