/*
 * Codes of the menu items of the project and sensor lists, and of the messages they show.
 */
namespace Core.UI.ViewModels
{
    public enum ProjectMenuCode
    {
        Share,
        Archive,
        Edit,
        Delete
    }

    public enum MoreMenuCode
    {
        ActivateSensor = 1,
        ResetSensor,
        ShareProject
    }

    public enum OpenSelectItemMessageCode
    {
        NoData,
        ActivateSensor,
        ResetSensor
    }
}
