/*
 * Carries one request from any part of the app to the messaging manager. The sender fills a
 * Message, sets Type and sends it through MessagingCenter, and MessagingManagerBase dispatches on
 * Type to a handler. Each handler reads only the fields its type needs: Title, Text and the OK and
 * cancel labels for dialogs, callbacks for results, or Properties and Attachment for tracing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Utility.Custom;
using Core.Utility.Popup;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.Utility.Messages
{
    /// <summary>
    /// Field rules follow the handlers. ContactDetails needs at least three entries, which are read
    /// by position. MinimumDateTime must be set for a date prompt: the handler subtracts a day, and
    /// the DateTime default would fall below DateTime.MinValue and throw. When TaskDuringLoading
    /// returns false, ConfirmAction runs while the loading dialog is still open. OkText and
    /// CancelText are localized once, when the Message is constructed, so a later language change
    /// does not alter an existing instance.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Backing field for Code; the error, warning and undefined toasts append it in parentheses
        /// after Text.
        /// </summary>
        int _code;

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        /// <value>The type of the message.</value>
        public MessageType Type { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the task during loading.
        /// </summary>
        /// <value>The task during loading.</value>
        public Task<bool> TaskDuringLoading { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public IDictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        /// <value>The attachment.</value>
        public object Attachment { get; set; }

        /// <summary>
        /// Item menu list from popup menu
        /// </summary>
        /// <value>The menu items.</value>
        public IEnumerable<ImageMenuItem> MenuItems { get; set; }


        /// <summary>
        /// The date time initially selected in the date time prompt.
        /// </summary>
        /// <value>The selected date time.</value>
        public DateTime SelectedDateTime { get; set; }

        /// <summary>
        /// The minimum date time date.
        /// </summary>
        /// <value>The minimum date time.</value>
        public DateTime MinimumDateTime { get; set; }

        /// <summary>
        /// The minumum time in seconds from the selected minimum date.
        /// </summary>
        /// <value>The minimum time.</value>
        public int MinimumTime { get; set; }

        /// <summary>
        /// The popup dialog to be used to display errors that are not constant
        /// </summary>
        /// <value>The pop dialog.</value>
        public PopupDialog PopDialog { get; set; }

        /// <summary>
        /// Gets or sets the action after user click action.
        /// </summary>
        /// <value>The on ok action.</value>
        public Action ConfirmAction { get; set; }

        /// <summary>
        /// Gets or sets the action after user click on cancel.
        /// </summary>
        /// <value>The on cancel action.</value>
        public Action CancelAction { get; set; }

        /// <summary>
        /// Action for the DatetimePrompt
        /// </summary>
        /// <value>The action with result date time.</value>
        public Action<DateTime> ActionWithResultDateTime { get; set; }

        /// <summary>
        /// Gets or sets the action with result string.
        /// </summary>
        /// <value>The action with result string.</value>
        public Action<string> ActionWithResultString { get; set; }

        /// <summary>
        /// Reference for contentpage it will be used to display different modals
        /// </summary>
        /// <value>The reference content page.</value>
        public ContentPage ReferenceContentPage { get; set; }

        /// <summary>
        /// When using a contact dialog displays phone, sms and mail
        /// </summary>
        /// <value>The contact details.</value>
        public List<string> ContactDetails { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public int Code
        {
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// Gets or sets the ok text.
        /// </summary>
        /// <value>The ok text.</value>
        public string OkText { get; set; } = StringService.GetLocalizedString("all_ok_uppercase");

        /// <summary>
        /// Gets or sets the cancel text.
        /// </summary>
        /// <value>The cancel text.</value>
        public string CancelText { get; set; } = StringService.GetLocalizedString("all_cancel_uppercase");

        /// <summary>
        /// Gets or sets the type of the input text.
        /// </summary>
        /// <value>The type of the input text.</value>
        public string InputType { get; set; } = "";
    }
}
