/*
 * Contract for uploading images, from a stream or bytes, and backup files, each reporting success
 * as a bool.
 */
using System.IO;
using System.Threading.Tasks;

namespace Core.Azure.Services
{
    public interface IAzureStorage
    {
        Task<bool> UploadImage(Stream imageStream, string imageKey);
        Task<bool> UploadImage(byte[] imageBytes, string imageKey);
        Task<bool> UploadBackupFile(Stream fileStream, string fileKey);
    }
}
