/*
 * Turns each dispatched Message into a real dialog, toast or tracking call through Dialog and
 * DiagnosticTool, then runs the Message's callbacks with the user's answer. Instance returns one
 * shared manager, which joins the message channel through the base class's
 * SubscribeSendMessageEvent. Handlers that wait on the user are async void, so the sender is not
 * blocked and cannot catch their exceptions. Their callbacks run only after the dialog closes.
 */
using Core.Utility.DialogUtil;
using Core.Utility.Extentions;
using Xamarin.Forms;

namespace Core.Utility.Messages
{
    public class MessagingManager : MessagingManagerBase
    {
        static readonly object _lockObj = new object();
        static volatile MessagingManager _instance;
        /// <summary>
        /// Double-checked locking: the volatile field lets later calls skip the lock, and the
        /// second null check inside the lock stops two threads from each creating an instance.
        /// </summary>
        public static MessagingManager Instance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                        _instance = new MessagingManager();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Displays an action sheet
        /// </summary>
        /// <param name="message">Message.</param>
        public override void OnActionSheet(Message message)
        {
            // Display popup menu
            Dialog.ShowPopupMenu(message.Title, message.MenuItems, true);
        }

        /// <summary>
        /// Displays an alert dialog to user
        /// </summary>
        /// <returns>The alert.</returns>
        /// <param name="message">Message.</param>
        public override async void OnAlert(Message message)
        {
            // ConfirmAction runs only after the alert has been dismissed.
            await Dialog.AlertAsync(message.Title, $"{message.Text}", message.OkText);
            if (message.ConfirmAction != null)
                message.ConfirmAction();
        }

        public override async void OnConfirmation(Message message)
        {
            // A true answer runs ConfirmAction and a false one runs CancelAction; either callback
            // may be null.
            if (await Dialog.ConfirmAsync(message.Title, $"{message.Text}", message.OkText, message.CancelText))
            {
                if (message.ConfirmAction != null)
                    message.ConfirmAction();
            }
            else
            {
                if (message.CancelAction != null)
                    message.CancelAction();
            }
        }

        public override async void OnDateTimePrompt(Message message)
        {
            System.DateTime selectedDate = message.SelectedDateTime;
            // The lower bound handed to the prompt is one day before MinimumDateTime, with
            // MinimumTime in seconds; a minimum at midnight of day D gives midnight of day D minus
            // one. A null result means no date was returned, and no callback runs.
            var result = await Dialog.DatetimePromptAsync(selectedDate, message.MinimumDateTime.AddDays(-1), message.MinimumTime);
            if (result != null)
            {
                if (message.ActionWithResultDateTime != null)
                    message.ActionWithResultDateTime(result.Value);
            }
        }

        public override void OnDisplayErrorShort(Message message)
        {
            Dialog.ShowErrorShort(message.Text);
        }

        public override void OnDisplaySucessShort(Message message)
        {
            Dialog.ShowSuccessShort(message.Text);
        }

        public override void OnError(Message message)
        {
            // Text and Code are joined as text followed by the code in parentheses; Text "Failed"
            // with Code 42 gives "Failed(42)" on a red toast.
            Dialog.ShowShortToast(true, $"{message.Text}({message.Code})", Color.Red.ToHex());
        }

        public override void OnErrorTrace(Message message)
        {
            // Only an Exception attachment is reported; any other attachment, or none, makes this
            // a no-op.
            if (message.Attachment is System.Exception ex)
                DiagnosticTool.TrackError(ex, message.Properties);
        }

        public override void OnEventTrace(Message message)
        {
            DiagnosticTool.TrackEvent(message.Text, message.Properties);
        }

        public override void OnDialogAction(Message message)
        {
            // Action here is performed after a dialog is closed
            if (message.ConfirmAction != null)
                message.ConfirmAction();
        }

        public override void OnUndefine(Message message)
        {
            Dialog.ShowShortToast(true, $"{message.Text}({message.Code})", Color.Gray.ToHex());
        }

        public override void OnWarning(Message message)
        {
            Dialog.ShowShortToast(true, $"{message.Text}({message.Code})", "#FFFF6C00");
        }

        public override async void OnInputPrompt(Message message)
        {
            string result = await Dialog.InputPromptAsync(message.Title, message.Text, message.InputType);
            // A null result stops the callback, but an empty string is still passed on.
            if (result != null)
            {
                if (message.ActionWithResultString != null)
                    message.ActionWithResultString(result);
            }
        }

        public override void OnContactSheet(Message message)
        {
            // The first three ContactDetails entries are passed by position; a shorter list throws
            // ArgumentOutOfRangeException.
            Dialog.ShowContactActionSheet(message.ReferenceContentPage, message.ContactDetails[0], message.ContactDetails[1], message.ContactDetails[2]);
        }

        public override async void OnDialogLoading(Message message)
        {
            // Disposing the loading handle closes the dialog when the block exits, including when
            // the awaited task throws. With no task the dialog opens and closes at once. On a
            // false result ConfirmAction runs before the dialog closes.
            using (Dialog.Loading(message.Text))
            {
                if (message.TaskDuringLoading != null)
                {
                    bool sucessLoad = await message.TaskDuringLoading;
                    if (!sucessLoad)
                    {
                        if (message.ConfirmAction != null)
                            message.ConfirmAction();
                    }
                }
            }
        }
    }
}
