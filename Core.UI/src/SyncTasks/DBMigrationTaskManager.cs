/*
 * Runs one-off data moves in the local database and reports them to the UI through MessagingCenter
 * "message" posts that carry Message objects. MigrateDBV1ToV2 migrates only while
 * NeedDBMigrationV1ToV2 is set, then shows a loading overlay tied to a project sync.
 * CopyDataToCompany transfers projects to a company and reports success or failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.Utility.Messages;
using Core.Utility.Properties;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.SyncTasks
{
    public static class DBMigrationTaskManager
    {
        public static async Task MigrateDBV1ToV2(object sender)
        {
            if (!AppProperties.Instance().NeedDBMigrationV1ToV2)
            {
                return;
            }

            await new DALServiceManager().MigrateDBV1ToV2();

            Device.BeginInvokeOnMainThread(() =>
            {
                // SyncProjects(true) starts when this Message is built on the main thread, and its
                // task travels with the overlay as TaskDuringLoading.
                MessagingCenter.Send(sender, "message", new Message
                {
                    Type = MessageType.LoadingOnTop,
                    Text = StringService.GetLocalizedString("foreground_migration"),
                    TaskDuringLoading = SyncCloudTaskManager.SyncProjects(true)
                });
            });
        }

        public static bool CopyDataToCompany(IList<Project> projectsToTransfer, string companyUUID, object sender)
        {
            // An empty or null list counts as success, and no overlay is shown.
            if (projectsToTransfer == null || projectsToTransfer.Count == 0)
            {
                return true;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(sender, "message", new Message
                {
                    Type = MessageType.LoadingOnTop,
                    Text = StringService.GetLocalizedString("foreground_migration")
                });
            });

            // TransferProjects runs synchronously on the caller's thread. The overlay above is
            // only queued to the main thread, while the result messages are sent directly from
            // here.
            if (new DALServiceManager().TransferProjects(projectsToTransfer, companyUUID))
            {
                MessagingCenter.Send(sender, "message", new Message
                {
                    Type = MessageType.alert,
                    Text = StringService.GetLocalizedString("all_add_success")
                });

                return true;
            }
            else
            {
                MessagingCenter.Send(sender, "message", new Message()
                {
                    Type = MessageType.error,
                    Text = StringService.GetLocalizedString("all_save_fail")
                });

                return false;
            }
        }
    }
}
