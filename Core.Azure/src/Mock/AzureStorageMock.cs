/*
 * Stands in for the storage service by returning the status fixed at construction from every
 * upload and ignoring all arguments. No storage is touched, and because no method awaits anything,
 * each returned task completes synchronously.
 */
using Core.Utility;
using Core.Utility.Extentions;
using System.IO;
using System.Threading.Tasks;

namespace Core.Azure.Services.Mock
{
    public class AzureStorageMock : IAzureStorage
    {
        bool _azureResult;

        public AzureStorageMock(bool status)
        {
            _azureResult = status;
        }
        public async Task<bool> UploadImage(Stream imageStream, string imageKey)
        {
            return _azureResult;
        }
        public async Task<bool> UploadImage(byte[] imageBytes, string imageKey)
        {
            return _azureResult;
        }
        public async Task<bool> UploadBackupFile(Stream fileStream, string fileKey)
        {
            return _azureResult;
        }
    }
}
