/*
 * Five modes a detail page can be opened in, viewing through image.
 */
namespace Core.UI.ViewModels
{
    public enum DetailPageOpenType
    {
        View,
        Create,
        Edit,
        Select,
        ViewFullImage,
    }
}
