/*
 * Uploads images and backup files to two blob containers of an Azure storage account, with the
 * connection string and container names taken from PropertyGenerator. The constructor parses the
 * account and then builds the blob client and both container references, in that order, because
 * each step reads the field set by the step before. A failure at any step is logged and leaves its
 * field null instead of throwing. The upload methods retry the container lookup when the container
 * is still null, and they return false for a failure they catch.
 */
using System;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Extentions;
using System.Threading.Tasks;
using System.IO;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Shared;
using System.Net.Http;
using Microsoft.WindowsAzure.Storage.Shared.Protocol;

namespace Core.Azure.Services
{
    public class AzureStorageService : IAzureStorage
    {
        private CloudBlobContainer _imageContainer, _backupFileContainer;
        private CloudBlobClient _blobClient;
        private CloudStorageAccount _account;
        private string _imageContainerRefName, _backupFileContainerRefName, _accountUri;
        public AzureStorageService()
        {
            _imageContainerRefName = PropertyGenerator.GetImagesContainerReferenceName();
            _backupFileContainerRefName = PropertyGenerator.GetBackupFileContainerReferenceName();
            _accountUri = PropertyGenerator.GetAzureAcountURI();
            // TryParse leaves _account null when the string does not parse. The Init calls below
            // then throw on the null field, log the exception and leave their own fields null.
            CloudStorageAccount.TryParse(_accountUri, out _account);
            // The return value is ignored here. The result is read through _blobClient, which both
            // container initialisers use.
            InitBlobClient();
            InitImageContainer();
            InitBackUpFileContainer();
        }
        private CloudBlobClient InitBlobClient()
        {
            try
            {
                _blobClient = _account.CreateCloudBlobClient();
                BlobRequestOptions blobRequestOptions = new BlobRequestOptions();
                _blobClient.DefaultRequestOptions = blobRequestOptions;
                return _blobClient;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return null;
            }
        }
        private bool InitBackUpFileContainer()
        {
            try
            {
                _backupFileContainer = _blobClient.GetContainerReference(_backupFileContainerRefName);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
            // Returns false when _blobClient is null, because the call above throws and the
            // exception is caught.
            return (_backupFileContainer != null);
        }
        private bool InitImageContainer()
        {
            try
            {
                _imageContainer = _blobClient.GetContainerReference(_imageContainerRefName);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
            return (_imageContainer != null);
        }
        public async Task<bool> UploadImage(Stream imageStream, string imageKey)
        {
            if (imageStream == null)
                return false;
            try
            {
                // The container is looked up again on each upload while it is null. So a failed
                // lookup at construction is retried, but it keeps failing while _blobClient is
                // null.
                if (_imageContainer == null)
                {
                    if (!InitImageContainer())
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return false;
            }

            CloudBlockBlob blockBlob = _imageContainer.GetBlockBlobReference(imageKey);
            // The content type is set before the upload so that it is stored with the blob.
            blockBlob.Properties.ContentType = "image/jpg";

            try
            {
                await blockBlob.UploadFromStreamAsync(imageStream);
                return true;
            }
            catch (Exception ex)
            {
                // Upload exceptions are logged and turned into a false result.
                Logger.Debug(ex);
            }
            return false;
        }
        /// <summary>
        /// Delegates to the stream overload, so its null, container and upload checks apply to the
        /// stream that ToImageStream produces.
        /// </summary>
        public async Task<bool> UploadImage(byte[] imageBytes, string imageKey)
        {
            return await UploadImage(imageBytes.ToImageStream(), imageKey);
        }
        public async Task<bool> UploadBackupFile(Stream fileStream, string fileKey)
        {
            if (fileStream == null)
                return false;
            try
            {
                if (_backupFileContainer == null)
                {
                    if (!InitBackUpFileContainer())
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
                return false;
            }
            // Unlike images, no content type is set on backup blobs.
            CloudBlockBlob blockBlob = _backupFileContainer.GetBlockBlobReference(fileKey);

            try
            {
                await blockBlob.UploadFromStreamAsync(fileStream);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex);
            }
            return false;
        }
    }
}
