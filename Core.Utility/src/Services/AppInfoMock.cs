/*
 * App info for mockup mode whose AppVersion is always an empty string.
 */
namespace Core.Utility.Services
{
    public class AppInfoMock : IAppInfo
    {
        public string AppVersion { get { return ""; } }
    }
}
