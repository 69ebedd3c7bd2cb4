/*
 * Copies from one path to another, where overwrite decides whether an existing target may be
 * replaced.
 */
namespace Core.Utility.Services
{
    public interface IFileManagerHelper
    {
        void Copy(string from, string to, bool overwrite);
    }
}
