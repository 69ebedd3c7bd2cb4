/*
 * Asks the share endpoint whether a project or mix is valid on the server by appending the
 * is_valid query to its share URL. Both methods accept only the exact response "1" as true.
 * Network failures show a short error message, and every other outcome returns false.
 */
using System.Threading.Tasks;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Properties;
using Core.Utility.Services;

namespace Core.UI.SyncTasks
{
    public static class ValidationTaskManager
    {
        public static async Task<bool> ISProjectSynced(string projectUUID)
        {
            var url = PropertyGenerator.GetShareURL(projectUUID) + "&is_valid";
            var response = await TaskManager.StartNetworkBackgroundTask(
                async token => await HttpServiceManager.GetStringAsync(url, token.Value), 
                StringService.GetLocalizedString("all_validation"), 15);

            // Errors come back as IException results. Only NetworkException shows a message; other
            // errors fail silently.
            if (response != null && response is IException)
            {
                if (response is NetworkException)
                {
                    Core.Utility.DialogUtil.Dialog.ShowErrorShort(StringService.GetLocalizedString("all_sync_failed"));
                }
                return false;
            }

            if (response != null && response is string)
            {
                // Equals compares the string content, so a body of "1 " or "true" returns false.
                if (response.Equals("1"))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same check as ISProjectSynced, using the mix share URL.
        /// </summary>
        public static async Task<bool> ISMixSynced(string mixUUID)
        {
            var response = await TaskManager.StartNetworkBackgroundTask(
                async token => await HttpServiceManager.GetStringAsync(PropertyGenerator.GetShareMixURL(mixUUID) + "&is_valid", token.Value), 
                StringService.GetLocalizedString("all_validation"), 15);

            if (response != null && response is IException)
            {
                if (response is NetworkException)
                {
                    Core.Utility.DialogUtil.Dialog.ShowErrorShort(StringService.GetLocalizedString("all_sync_failed"));
                }
                return false;
            }

            if (response != null && response is string)
            {
                if (response.Equals("1"))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
