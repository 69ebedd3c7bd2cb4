// Stands in for Xam.Plugins.Messaging (CrossMessaging): the dialer and the e-mail composer record what they were asked;
// sent e-mails stay readable in CrossMessaging.SentEmails.
namespace Plugin.Messaging
{
    using System.Collections.Generic;
    using System.Linq;
    using StandIns;

    public class EmailAttachment
    {
        public string FilePath { get; set; }
        public string ContentType { get; set; }
    }

    public interface IEmailMessage
    {
        IList<string> To { get; }
        IList<string> Cc { get; }
        IList<string> Bcc { get; }
        string Subject { get; }
        string Body { get; }
        IList<EmailAttachment> Attachments { get; }
    }

    public class EmailMessageBuilder
    {
        readonly EmailMessage email = new EmailMessage();

        class EmailMessage : IEmailMessage
        {
            public IList<string> To { get; } = new List<string>();
            public IList<string> Cc { get; } = new List<string>();
            public IList<string> Bcc { get; } = new List<string>();
            public string Subject { get; set; }
            public string Body { get; set; }
            public IList<EmailAttachment> Attachments { get; } = new List<EmailAttachment>();
        }

        public EmailMessageBuilder To(string to) { email.To.Add(to); return this; }
        public EmailMessageBuilder Cc(string cc) { email.Cc.Add(cc); return this; }
        /// <summary>
        /// Bcc takes only a list here, and To and Cc only one address; the plugin's builder accepts
        /// both forms for each.
        /// </summary>
        public EmailMessageBuilder Bcc(IEnumerable<string> bcc) { foreach (var b in bcc) email.Bcc.Add(b); return this; }
        public EmailMessageBuilder Subject(string subject) { email.Subject = subject; return this; }
        public EmailMessageBuilder Body(string body) { email.Body = body; return this; }

        public EmailMessageBuilder WithAttachment(string filePath, string contentType)
        {
            email.Attachments.Add(new EmailAttachment { FilePath = filePath, ContentType = contentType });
            return this;
        }

        public IEmailMessage Build()
        {
            return email;
        }
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(IEmailMessage email);
    }

    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
        IPhoneCallTask PhoneDialer { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new RecordedMessaging();

        /// <summary>Every e-mail handed to SendEmail, oldest first.</summary>
        public static List<IEmailMessage> SentEmails { get; } = new List<IEmailMessage>();
    }

    internal class RecordedMessaging : IMessaging, IEmailTask, IPhoneCallTask
    {
        public IEmailTask EmailMessenger => this;
        public IPhoneCallTask PhoneDialer => this;
        /// <summary>
        /// These are always true here; the plugin gives false where the device cannot send mail or
        /// place calls.
        /// </summary>
        public bool CanSendEmail => true;
        public bool CanMakePhoneCall => true;

        public void SendEmail(IEmailMessage email)
        {
            lock (CrossMessaging.SentEmails)
            {
                CrossMessaging.SentEmails.Add(email);
            }
            Say.Record("Messaging.SendEmail", "to " + string.Join(", ", email.To), email.Subject, "attachments " + string.Join(", ", email.Attachments.Select(a => a.FilePath)));
        }

        public void MakePhoneCall(string number, string name = null)
        {
            Say.Record("Messaging.MakePhoneCall", number);
        }
    }
}
