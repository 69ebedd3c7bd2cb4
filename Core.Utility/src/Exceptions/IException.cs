/*
 * Marks the app's own exceptions, which tasks hand back as their result.
 */
namespace Core.Utility.Exceptions
{
    public interface IException
    {
    }
}
