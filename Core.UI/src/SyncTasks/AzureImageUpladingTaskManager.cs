/*
 * Uploads locally stored images to Azure and points the owning Section or Sensor at the uploaded
 * name. StartTimerForUploadAllImages runs UploadAllImages on a repeating Xamarin timer.
 * UploadAllImages checks that the server is reachable and feeds each LocalImage to UploadImage,
 * which does its work inside a network background task. The owner's new link is held in a
 * transaction that is committed only when the upload succeeds. The LocalImage is deleted only
 * then, so a failed image stays for the next pass.
 */
using System;
using System.Threading.Tasks;
using Core.Azure.Services;
using Core.Azure.Services.Mock;
using Core.DAL;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.Utility;
using Realms;
using Xamarin.Forms;

namespace Core.UI.SyncTasks
{
    public static class AzureImageUpladingTaskManager
    {
        /// <summary>
        /// Timeout passed to TaskManager.StartNetworkBackgroundTask for each single image.
        /// </summary>
        private static long SecondsToUploadOneImage = 30;
        private static long SecondsToUploadAllImages = 300;

        /// <summary>
        /// 999999 is a sentinel meaning "keep the current interval", which is 300 seconds unless
        /// changed earlier. The interval is read once when the timer starts, and returning true
        /// from the callback keeps the timer repeating.
        /// </summary>
        public static void StartTimerForUploadAllImages(long secondsToUploadAllImages = 999999, bool mockAzureStatus = true)
        {
            if (secondsToUploadAllImages != 999999)
            {
                SecondsToUploadAllImages = secondsToUploadAllImages;
            }

            Device.StartTimer(TimeSpan.FromSeconds(SecondsToUploadAllImages), () =>
            {
                // The pass runs on the thread pool and is not awaited, so a slow pass can overlap
                // the next tick.
                Task.Run(async () =>
                {
                    await UploadAllImages(mockAzureStatus);
                });

                return true;
            });
        }

        public static async Task UploadAllImages(bool mockAzureStatus = true)
        {
            if (!await Reachability.IsServerReachableAndRunning())
            {
                return;
            }

            var images = new DALServiceManager().GetAllImages();

            if (images == null)
            {
                return;
            }

            foreach (var image in images)
            {
                await UploadImage(image, mockAzureStatus);
            }
        }

        public static async Task UploadImage(LocalImage imageSource, bool mockAzureStatus = true)
        {
            // Outside mockup mode, the Realm object is wrapped in a ThreadSafeReference so it can
            // be resolved again on the background task's thread. In mockup mode, the object itself
            // is used.
            ThreadSafeReference.Object<LocalImage> imageReference = null;
            if (!GlobleValues.IsMockup)
            {
                imageReference = ThreadSafeReference.Create(imageSource);
            }

            await TaskManager.StartNetworkBackgroundTask(async token =>
            {
                DALServiceManager db = null;
                try
                {
                    db = new DALServiceManager();

                    var image = imageReference != null ? db.ResolveReference(imageReference) : imageSource;
                    if (image == null)
                    {
                        return false;
                    }

                    // An image without bytes, or without any owner, cannot be uploaded; it is
                    // deleted and counted as handled.
                    if (image.ImageBytes == null)
                    {
                        db.Delete(image);
                        return true;
                    }

                    Section section = image.OwnerSection;
                    Sensor sensor = image.OwnerSensor;

                    if (section == null && sensor == null)
                    {
                        db.Delete(image);
                        return true;
                    }

                    string imageLink = null;

                    var UTCNowMilliseconds = DateTimeTool.GetUTCDateTimeStampInSecond();

                    if (section != null)
                    {
                        db.Update(section, false);
                        // Example: UUID "abc" with timestamp 12345 gives "abc12345.jpg". When both
                        // owners exist, imageLink ends up holding the sensor's name.
                        imageLink = section.UUID + UTCNowMilliseconds + ".jpg";
                        section.ImageLink = imageLink;
                        section.EditedAt = UTCNowMilliseconds;
                        section.Image = null;
                    }

                    if (sensor != null)
                    {
                        db.Update(sensor, false);
                        imageLink = sensor.UUID + UTCNowMilliseconds + ".jpg";
                        sensor.ImageLink = imageLink;
                        sensor.EditedAt = UTCNowMilliseconds;
                        sensor.Image = null;
                    }

                    IAzureStorage azureStorage;

                    if (!GlobleValues.IsMockup)
                    {
                        azureStorage = new AzureStorageService();
                    }
                    else
                    {
                        azureStorage = new AzureStorageMock(mockAzureStatus);
                    }

                    bool uploaded = false;

                    var imagebytes = image.ImageBytes;

                    // Blocks the background task until the upload finishes, so that the result
                    // decides between commit and rollback below.
                    Task.Run(async () =>
                    {
                        uploaded = await azureStorage.UploadImage(imagebytes, imageLink);
                    }).Wait();

                    if (uploaded)
                    {
                        db.CommitTransaction(); // Only upload success branch.

                        db.Delete(image); // after the commit: it cannot join the open transaction
                    }
                    else
                    {
                        // Rolls back the ImageLink, EditedAt and Image changes. The LocalImage is
                        // kept, so a later pass retries it.
                        db.CancelTransaction();
                    }

                    return true;
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    // db is still null if the DALServiceManager constructor itself threw.
                    db?.CancelTransaction();

                    return false;
                }
            }, null, SecondsToUploadOneImage);
        }
    }
}
