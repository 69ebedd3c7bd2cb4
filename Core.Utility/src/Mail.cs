/*
 * Sends email through a replaceable delegate; when none is set, Send installs a default that
 * builds the message with the Messaging plugin.
 */
using Core.Utility.Services;
using Plugin.Messaging;
using System;
using System.IO;

namespace Core.Utility
{
    public static class Mail
    {
        /// <summary>
        /// Can be replaced to route mail elsewhere; the arguments are subject, body, to, cc, bcc
        /// and attachment paths.
        /// </summary>
        public static Action<string, string, string, string, string[], string[]> EmailMessengingImplementation
        {
            get;
            set;
        }
        /// <summary>
        /// Does nothing when the device cannot send email. Its parameter defaults do not apply when
        /// called through the delegate, because Send passes all six arguments, including nulls.
        /// </summary>
        private static void DefaultEmailMessengingImplementation(string subject, string body, string to = "support@vendor.example", string cc = "appsupport@vendor.example", string[] bcc = null, string[] attachmentFiles = null)
        {
            var task = CrossMessaging.Current.EmailMessenger;
            if (task.CanSendEmail)
            {
                var bodyMsg = string.Format("{0}", body);
                // Turns literal backslash-n sequences in the body into real line breaks.
                bodyMsg = bodyMsg.Replace("\\n", Environment.NewLine);
                var emailMessengerHelper = new EmailMessageBuilder()
                    .To(to)
                    .Subject(subject)
                    .Body(bodyMsg);
                if (cc != null) emailMessengerHelper.Cc(cc);
                if (bcc != null) emailMessengerHelper.Bcc(bcc);
                if(attachmentFiles != null && attachmentFiles.Length > 0)
                {
                    foreach (var f in attachmentFiles)
                    {
                        // Only ".csv" and ".pdf" attachments are added, compared case-sensitively;
                        // files with any other extension are silently dropped.
                        var fileinfo = Path.GetExtension(f);
                        if (fileinfo.Equals(".csv"))
                        {
                            emailMessengerHelper.WithAttachment(f, "application/csv");
                        }
                        else if (fileinfo.Equals(".pdf"))
                        {
                            emailMessengerHelper.WithAttachment(f, "application/pdf");
                        }
                    }
                }

                var emailMessenger = emailMessengerHelper.Build();
                task.SendEmail(emailMessenger);
            }
        }

        public static void Send(string subject, string body, string to = null, string cc = null, string[] bcc = null, string[] attachmentFiles = null)
        {
            try
            {
                // The default is installed on the first send and kept for later calls.
                if (EmailMessengingImplementation == null)
                {
                    #region Plugin Implement
                    EmailMessengingImplementation = DefaultEmailMessengingImplementation;
                    #endregion
                }
                if (EmailMessengingImplementation != null)
                {
                    EmailMessengingImplementation(subject, body, to, cc, bcc, attachmentFiles);
                }
            }
           catch(Exception e)
            {
                // Failures are logged and swallowed, so callers get no signal that sending failed.
                Logger.Debug(e);
            }

        }
    }
}
