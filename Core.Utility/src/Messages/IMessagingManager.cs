/*
 * Handler contract with one method per message kind, covering the Undefine, Alert, Confirmation,
 * Warning, Error, ErrorTrace and EventTrace kinds of MessageType.
 */
namespace Core.Utility.Messages
{
    public interface IMessagingManager
    {
        void OnAlert(Message message);

        void OnConfirmation(Message message);

        void OnWarning(Message message);

        void OnError(Message message);

        void OnUndefine(Message message);

        void OnErrorTrace(Message message);

        void OnEventTrace(Message message);
    }
}
