/*
 * Handles project and mix sharing through deep links. ImportAsync consumes the pending import URI
 * stored in GlobleValues: it checks the account's share permission, picks a project or mix import
 * by the URI host, reports the outcome, and clears the URI. The Export overloads check that the
 * item is synced, asking for confirmation when it is not. They then call ShareProject or ShareMix,
 * which build a subject and body from localized templates and open the platform share sheet
 * through CrossShare.
 */
using System;
using System.Threading.Tasks;
using Core.Authentication.Model;
using Core.DAL.DBModel;
using Core.UI.SyncTasks;
using Core.Utility;
using Core.Utility.DialogUtil;
using Core.Utility.Properties;
using Core.Utility.Services;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace Core.UI.Utility
{
    public static class ShareHelper
    {
        /// <summary>
        /// Reads the pending URI from GlobleValues rather than from a parameter, so a caller must
        /// store it there before calling.
        /// </summary>
        public static async Task ImportAsync()
        {
            var uri = GlobleValues.ImportUri;
            // With no pending URI there is nothing to import and nothing to clear.
            if (uri == null)
            {
                return;
            }

            var account = Account.Current;
            // Without a logged-in account that has sharing granted, the URI is dropped after the
            // error message. Otherwise it would be attempted again on the next call.
            if (account == null || !account.ShareGranted)
            {
                Dialog.ShowErrorShort(StringService.GetLocalizedString("loggedin_import_fail"));
                GlobleValues.ImportUri = null;
                return;
            }
            else
            {
                // Eg: concrete://share/XCa1NvdY
                var host = uri.Host;
                // Every slash in the path is removed, so "/XCa1NvdY" gives "XCa1NvdY" and "/a/b"
                // gives "ab".
                var UUIDString = uri.LocalPath.Replace("/", "");
                // A host other than "share" or "share_mix" shows no message, but the URI is still
                // cleared below.
                if (host.Equals("share"))
                {
                    var result = await ImportTaskManager.ImportProject(UUIDString);
                    if (result)
                    {
                        Dialog.ShowSuccessLong(StringService.GetLocalizedString("all_import_success"));
                    }
                    else
                    {
                        Dialog.ShowErrorLong(StringService.GetLocalizedString("all_import_fail"));
                    }
                }
                else if (host.Equals("share_mix"))
                {
                    var result = await ImportTaskManager.ImportMix(UUIDString);
                    if (result)
                    {
                        Dialog.ShowSuccessLong(StringService.GetLocalizedString("all_import_success"));
                    }
                    else
                    {
                        Dialog.ShowErrorLong(StringService.GetLocalizedString("all_import_fail"));
                    }
                }
            }

            // Clearing here makes each stored URI handled once, whether the import succeeded or
            // failed.
            GlobleValues.ImportUri = null;
        }

        public static async Task Export(Project project)
        {
            var UUID = project.UUID;
            // An unsynced project asks the user before sharing. A cancel returns without sharing
            // anything.
            var isSynced = await ValidationTaskManager.ISProjectSynced(UUID);
            if (!isSynced)
            {
                var result = await Dialog.ConfirmAsync("", StringService.GetLocalizedString("all_project_sync_confirmation"),
                                                       StringService.GetLocalizedString("side_bar_continue"),
                                                       StringService.GetLocalizedString("all_cancel_uppercase"));
                if (result)
                    ShareProject(project, UUID);
                return;
            }

            ShareProject(project, UUID);
        }

        public static async Task Export(ConcreteMix mix)
        {
            var UUID = mix.UUID;
            var isSynced = await ValidationTaskManager.ISMixSynced(UUID);
            if (!isSynced)
            {
                var result = await Dialog.ConfirmAsync("", StringService.GetLocalizedString("all_mix_sync_confirmation"),
                                                       StringService.GetLocalizedString("side_bar_continue"),
                                                       StringService.GetLocalizedString("all_cancel_uppercase"));
                if (result)
                    ShareMix(mix, UUID);
                return;
            }

            ShareMix(mix, UUID);
        }

        /// <summary>
        /// Builds the mix share text from three localized templates. Part two carries how long ago
        /// the mix was edited, and part three carries the mix link and the store links.
        /// </summary>
        public static async void ShareMix(ConcreteMix mix, string UUID)
        {
            var subject = string.Format(StringService.GetLocalizedString("email_template_subject_share"),
                                        PropertyGenerator.GetAppName(), mix.Name);
            var part1 = string.Format(StringService.GetLocalizedString("email_template_content_part1_share_mix"),
                                      mix.Name);
            var part2 = string.Format(StringService.GetLocalizedString("email_template_content_part2_share_mix"),
                                      DateTimeTool.GetTimeDifferenceString(mix.EditedAt), mix.Name);
            var part3 = string.Format(StringService.GetLocalizedString("email_template_content_part3_share_mix"),
                                      PropertyGenerator.GetShareMixURL(UUID),
                                      "https://apps.example/ios/developer/1",
                                      "https://apps.example/android/smartrock2");
            // The templates contain a literal backslash followed by n, and this turns each such
            // pair into a real line break.
            var shareText = $"{part1}{part2}{part3}".Replace("\\n", Environment.NewLine);

            await CrossShare.Current.Share(new ShareMessage
            {
                Text = shareText,
                Title = subject
            });
        }

        public static async void ShareProject(Project project, string UUID)
        {
            var subject = string.Format(StringService.GetLocalizedString("email_template_subject_share"),
                                        PropertyGenerator.GetAppName(), project.Name);
            var part1 = string.Format(StringService.GetLocalizedString("email_template_content_part1_share_project"),
                                      project.Name);
            // An empty last-update time or address is shown as "--" so the template still has
            // something to fill in.
            var part2 = string.Format(StringService.GetLocalizedString("email_template_content_part2_share_project"),
                                      string.IsNullOrEmpty(project.LastUpdateString) ? "--" : project.LastUpdateString,
                                      string.IsNullOrEmpty(project.LocationAddress) ? "--" : project.LocationAddress,
                                      project.Name);
            var part3Text = "";
            var itunesURI = "";
            var androidURI = "";
            // The template and store links depend on the app type. For any other app type
            // part3Text stays empty, so string.Format returns an empty string and the message has
            // only parts one and two.
            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                    part3Text = StringService.GetLocalizedString("email_template_content_part3_share_project");
                    itunesURI = "https://apps.example/ios/developer/1";
                    androidURI = "https://apps.example/android/smartrock2";
                    break;
                case AppType.LanviNo:
                    part3Text = StringService.GetLocalizedString("email_template_content_part3_share_project");
                    itunesURI = "https://apps.example/ios/developer/1";
                    androidURI = "https://apps.example/android/lanvino";
                    break;
                case AppType.EvraVel:
                    part3Text = StringService.GetLocalizedString("evravel_email_template_content_part3_share_project");
                    itunesURI = "https://apps.example/ios/developer/2";
                    androidURI = "https://apps.example/android/evravel2";
                    break;
            }

            // The template receives, in order, the app name, the project share link, the iOS link
            // and the Android link.
            var part3 = string.Format(part3Text,
                                      PropertyGenerator.GetAppName(),
                                      PropertyGenerator.GetShareURL(UUID),
                                      itunesURI, androidURI);
            var shareText = $"{part1}{part2}{part3}".Replace("\\n", Environment.NewLine);

            await CrossShare.Current.Share(new ShareMessage
            {
                Text = shareText,
                Title = subject
            });
        }
    }
}
