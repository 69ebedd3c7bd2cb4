/*
 * Lock targets shared by the threads that touch the same resource.
 */
namespace Core.Utility
{
    public static class ThreadResourceManager
    {
        public static readonly object LocalStorageLocker = new object();

        public static readonly object DBLocker = new object();
    }
}
