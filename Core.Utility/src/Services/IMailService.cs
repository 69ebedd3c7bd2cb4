/*
 * Sends a mail where only subject and body are required, to and cc have fixed defaults, and bcc
 * and attachments default to null.
 */
namespace Core.Utility.Services
{
    public interface IMailService
    {
        void Send(string subject, string body, string to = "support@vendor.example", string cc = "appsupport@vendor.example", string[] bcc = null, string[] attachmentFiles = null);
    }
}
