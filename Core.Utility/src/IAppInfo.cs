/*
 * Supplies the running app's version as a read-only string.
 */
namespace Core.Utility
{
    public interface IAppInfo
    {
        string AppVersion { get; }
    }
}
