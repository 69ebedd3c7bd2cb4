/*
 * Holds one internal, fixed project UUID for use inside the data layer.
 */
namespace Core.DAL
{
    public class Constants
    {
        internal const string DemoProjectUUID = "684c0b9a-7153-43a6-965a-b468355e1589";
    }
}
