/*
 * Tests the app's storage service against a locally running Azurite emulator. Two tests upload an
 * image and a backup file, then read each back by its URI or from its container; a third stops the
 * emulator and expects the upload to report failure. Every test calls Start first, so the host is
 * running before AzureStorageService is constructed. WithAzuriteStopped takes the emulator's
 * process id from a pid file in the temp folder, kills the process and runs the body. In a finally
 * block it relaunches the emulator with its original argument list, and WaitPort polls port 10000
 * until it closes or reopens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Core.Azure.Services;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using Microsoft.WindowsAzure.Storage;
using Plugin.Media;
using StandIns.Host;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>Uploads through AzureStorageService as the app makes it in the Local environment, to Azurite (services.sh).</summary>
    public class AzureTests
    {
        static AzureStorageService Start()
        {
            Head.Start("Core.Utility.App");
            return new AzureStorageService();
        }

        /// <summary>
        /// Unix seconds as text, so a key without a Guid, such as the backup key, still differs
        /// between runs.
        /// </summary>
        static string Seconds() => DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

        [Fact]
        public void UploadedImageIsReadBackFromItsUri()
        {
            var service = Start();
            var photo = File.ReadAllBytes(CrossMedia.Current.PickPhotoAsync().Result.Path);
            // The Guid plus the seconds keeps each run's image blob name distinct, and the same
            // key later builds the read-back URI.
            var key = Guid.NewGuid() + Seconds() + ".jpg";

            Assert.True(HeadlessForms.Run(() => service.UploadImage(photo, key)));
            // The download is a plain HTTP GET with no credentials, so this passes only if the
            // blob is readable at the URI built from the key.
            Assert.Equal(photo, new HttpClient().GetByteArrayAsync(PropertyGenerator.GetAzureImageURI(key)).Result);
        }

        [Fact]
        public void BackupFileIsStoredInTheBackupContainer()
        {
            var service = Start();
            var file = Path.Combine(GlobleValues.RootPath, "default.realm.copy");
            File.WriteAllText(file, "backup");
            // "SR" plus the device UUID is the prefix BackgroundJobTests lists backups by, so this
            // key follows the same form.
            var key = "SR" + ServiceLocator.GetService<IDeviceInformation>().DeviceUUID + Seconds() + ".realm.copy";

            Assert.True(HeadlessForms.Run(() => service.UploadBackupFile(File.OpenRead(file), key)));
            // Reads the blob through the storage SDK, straight from the "backup-xamarin"
            // container, instead of going through the service that wrote it.
            var blob = CloudStorageAccount.Parse(PropertyGenerator.GetAzureAcountURI()).CreateCloudBlobClient()
                .GetContainerReference("backup-xamarin").GetBlockBlobReference(key);
            Assert.Equal("backup", blob.DownloadTextAsync().Result);
        }

        [Fact]
        public void UploadWithAzuriteStoppedFails()
        {
            var service = Start();
            // The upload runs while nothing listens on the emulator port, so UploadImage has to
            // return false rather than true.
            WithAzuriteStopped(() => Assert.False(HeadlessForms.Run(() => service.UploadImage(new byte[] { 0xFF, 0xD8 }, "stopped.jpg"))));
        }

        /// <summary>Stops the Azurite that services.sh started, runs body, then starts it again with the same command line.</summary>
        static void WithAzuriteStopped(Action body)
        {
            var pidFile = Path.Combine(Path.GetTempPath(), "lanvino-azurite.pid");
            // Needs the pid file to hold a number; otherwise this throws before anything is
            // killed, and the emulator keeps running.
            var pid = int.Parse(File.ReadAllText(pidFile));
            // /proc cmdline separates arguments with NUL and ends with one, which is trimmed so
            // Split leaves no empty last argument; it is read before the kill because the entry
            // goes away once the process exits.
            var argv = File.ReadAllText($"/proc/{pid}/cmdline").TrimEnd('\0').Split('\0');
            Process.Start("kill", pid.ToString()).WaitForExit();
            // Waits until the port refuses connections, so the body really runs with the emulator
            // down.
            WaitPort(false);
            try
            {
                body();
            }
            finally
            {
                // Inside bash -c, "azurite" becomes $0 and the arguments appended below become $1
                // onward, so "$@" re-runs the original command line; it runs in the background
                // with its output in the log, and $! goes back into the pid file for the next
                // call.
                var start = new ProcessStartInfo("bash") { ArgumentList = { "-c", "\"$@\" < /dev/null > " + Path.Combine(Path.GetTempPath(), "lanvino-azurite.log") + " 2>&1 & echo $! > " + pidFile, "azurite" } };
                argv.ToList().ForEach(start.ArgumentList.Add);
                Process.Start(start).WaitForExit();
                // Waits until the port accepts connections again before control returns to the
                // caller.
                WaitPort(true);
            }
        }

        static void WaitPort(bool open)
        {
            // At most 100 polls of 100 ms, about 10 s; on timeout it returns without failing.
            for (var i = 0; i < 100 && IsOpen() != open; i++)
                Thread.Sleep(100);
        }

        static bool IsOpen()
        {
            try
            {
                // A successful connect means something is listening; the client is disposed at
                // once, and a refused connect throws SocketException, which gives false.
                using (new TcpClient("127.0.0.1", 10000))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
