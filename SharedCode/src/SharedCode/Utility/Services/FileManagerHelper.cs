/*
 * Copies a file with File.Copy; overwrite decides whether an existing destination is replaced or
 * causes an exception.
 */
using Core.Utility.Services;
using System.IO;

namespace SharedCode.Utility.Services
{
    public class FileManagerHelper : IFileManagerHelper
    {
        public void Copy(string from, string to, bool overwrite)
        {
            File.Copy(from, to, overwrite);
        }

    }
}
