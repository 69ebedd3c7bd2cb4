using Core.Utility.Messages;

namespace Core.Utility.Messages
{
    public class MessagingManagerMock : MessagingManagerBase
    {
        /// <summary>
        /// Tests call these to play the user's answer; they keep their last values until a later
        /// message replaces them.
        /// </summary>
        public System.Action okAction;
        public System.Action cancelAction;
        static readonly object _lockObj = new object();

        static volatile MessagingManagerMock _instance;
        public static MessagingManagerMock Instance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                        _instance = new MessagingManagerMock();
                }
            }
            return _instance;
        }

        public override void OnActionSheet(Message message)
        {
            // Only ConfirmAction is captured here, so cancelAction still holds whatever an earlier
            // confirmation left.
            okAction = message.ConfirmAction;
        }

        public override void OnAlert(Message message)
        {
        }

        public override void OnConfirmation(Message message)
        {
            okAction = message.ConfirmAction;
            cancelAction = message.CancelAction;
        }

        public override void OnContactSheet(Message message)
        {
        }

        public override void OnDateTimePrompt(Message message)
        {
        }

        public override void OnDialogAction(Message message)
        {
        }

        public override void OnDialogLoading(Message message)
        {
        }

        /// <summary>
        /// Set true by a short success and false by a short error or OnError; the last message
        /// handled wins.
        /// </summary>
        public bool succeded;
        public override void OnDisplayErrorShort(Message message)
        {
            succeded = false;
        }

        public override void OnDisplaySucessShort(Message message)
        {
            succeded = true;
        }

        public override void OnError(Message message)
        {
            succeded = false;
        }

        public override void OnErrorTrace(Message message)
        {
        }

        public override void OnEventTrace(Message message)
        {
        }

        public override void OnInputPrompt(Message message)
        {
        }

        public override void OnUndefine(Message message)
        {
        }

        public bool warning;
        public override void OnWarning(Message message)
        {
            // This is the only place the flag is set, and only ever to true, so a test must reset
            // it itself between checks.
            warning = true;
        }
    }
}
