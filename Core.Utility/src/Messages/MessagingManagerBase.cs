/*
 * Connects the app-wide MessagingCenter channel named "message" to a set of handlers.
 * SubscribeSendMessageEvent registers one callback that reads Message.Type and calls the matching
 * abstract method, and subclasses decide what each handler does. A manager receives nothing until
 * it has subscribed. UnsubscribeSendMessageEvent removes that callback and allows subscribing
 * again.
 */
using System;
using Core.Utility.Messages;
using Xamarin.Forms;

namespace Core.Utility.Messages
{
    public abstract class MessagingManagerBase : IMessagingManager
    {
        /// <summary>
        /// Each handler receives the Message exactly as it was sent, with no check of which fields
        /// are filled.
        /// </summary>
        public abstract void OnAlert(Message message);

        public abstract void OnConfirmation(Message message);

        public abstract void OnWarning(Message message);

        public abstract void OnError(Message message);

        public abstract void OnUndefine(Message message);

        public abstract void OnErrorTrace(Message message);

        public abstract void OnEventTrace(Message message);

        public abstract void OnActionSheet(Message message);

        public abstract void OnDisplaySucessShort(Message message);

        public abstract void OnDisplayErrorShort(Message message);

        public abstract void OnDateTimePrompt(Message message);

        public abstract void OnDialogAction(Message message);

        public abstract void OnInputPrompt(Message message);

        public abstract void OnContactSheet(Message message);

        public abstract void OnDialogLoading(Message message);

        /// <summary>
        /// True while this instance holds a subscription, so repeated subscribe calls keep a single
        /// callback registered.
        /// </summary>
        bool _subscribed;

        /// <summary>
        /// Reset the subscription
        /// </summary>
        public void UnsubscribeSendMessageEvent()
        {
            // Removes only this instance's subscription; other managers subscribed to the channel
            // keep theirs.
            MessagingCenter.Unsubscribe<object, Message>(this, "message");
            _subscribed = false;
        }

        /// <summary>
        /// Subscriptions to send message event.
        /// </summary>
        public void SubscribeSendMessageEvent()
        {
            // The flag is per instance, so the mock and the real manager can both be subscribed,
            // and each will then handle every message.
            if (_subscribed)
                return;
            _subscribed = true;
            // MessagingCenter matches on sender type, so senders must use Send<object, Message>
            // with the name "message" to reach this callback. A Type with no branch below is
            // dropped without any handler running.
            MessagingCenter.Subscribe<object, Message>(this, "message", (sender, message) =>
            {
                if (message.Type == MessageType.Alert)
                {
                    OnAlert(message);
                }
                else if (message.Type == MessageType.Confirmation)
                {
                    OnConfirmation(message);
                }
                else if (message.Type == MessageType.Warning)
                {
                    OnWarning(message);
                }
                else if (message.Type == MessageType.ActionSheet)
                {
                    OnActionSheet(message);
                }
                else if (message.Type == MessageType.ShowSuccessShort)
                {
                    OnDisplaySucessShort(message);
                }
                else if (message.Type == MessageType.ShowErrorShort)
                {
                    OnDisplayErrorShort(message);
                }
                else if (message.Type == MessageType.ErrorTrace)
                {
                    OnErrorTrace(message);
                }
                else if (message.Type == MessageType.EventTrace)
                {
                    OnEventTrace(message);
                }
                else if (message.Type == MessageType.DateTimePrompt)
                {
                    OnDateTimePrompt(message);
                }
                else if (message.Type == MessageType.DialogAction)
                {
                    OnDialogAction(message);
                }
                else if (message.Type == MessageType.InputPrompt)
                {
                    OnInputPrompt(message);
                }
                else if (message.Type == MessageType.ContactSheet)
                {
                    OnContactSheet(message);
                }
                else if (message.Type == MessageType.LoadingDialog)
                {
                    OnDialogLoading(message);
                }
                else if (message.Type == MessageType.Error)
                {
                    OnError(message);
                }
                else if (message.Type == MessageType.Undefine)
                {
                    OnUndefine(message);
                }
            });
        }
    }
}
