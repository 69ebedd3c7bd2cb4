/*
 * Uploads local files to Azure storage through IAzureStorage, using AzureStorageMock instead of
 * AzureStorageService whenever GlobleValues.IsMockup is set. UploadBackupRealmFile gets the backup
 * realm file from DBResourceManager and passes it to UploadFile under one key. When the upload
 * succeeds, it deletes the local file and sets the BackupRealmPathV1ToV2 property.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Core.Azure.Services;
using Core.Azure.Services.Mock;
using Core.DAL;
using Core.Utility;
using Core.Utility.Services;
using PCLStorage;

namespace Core.UI.SyncTasks
{
    public static class AzureFileUpladingTaskManager
    {
        public static async Task<bool> UploadFile(IFile file, string key, bool mockAzureStatus = true)
        {
            IAzureStorage azureStorage;

            if (!Core.Utility.GlobleValues.IsMockup)
            {
                azureStorage = new AzureStorageService();
            }
            else
            {
                azureStorage = new AzureStorageMock(mockAzureStatus);
            }

            // The stream is opened read-write and is disposed as soon as UploadBackupFile
            // completes, whatever the result.
            using (var stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                return await azureStorage.UploadBackupFile(stream, key);
            }
        }

        public static async Task UploadBackupRealmFile()
        {
            var backupRealmFile = await DBResourceManager.GetBackupRealmFileAsync();

            if (backupRealmFile == null)
            {
                return;
            }

            // The key is built once, so every retry reuses the same name. It is "SR", then the
            // device UUID, then the UTC seconds timestamp, then ".realm.copy".
            var key = "SR" + ServiceLocator.GetService<IDeviceInformation>().DeviceUUID + Core.Utility.DateTimeTool.GetUTCDateTimeStampInSecond() + ".realm.copy";
            var uploaded = false;

            while (!uploaded) // try to upload until successed.
            {
                uploaded = await UploadFile(backupRealmFile, key);

                if (uploaded)
                {
                    await backupRealmFile.DeleteAsync();
                    Core.Utility.Properties.AppProperties.Instance().BackupRealmPathV1ToV2 = "Never";
                }
                else
                {
                    // A failed upload waits 60 seconds before trying again, so the method returns
                    // only after an upload succeeds.
                    await Task.Delay(TimeSpan.FromSeconds(60));
                }
            }
        }
    }
}
