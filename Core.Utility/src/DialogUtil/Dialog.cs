/*
 * Static helpers that wrap the shared UserDialogs.Instance and Xamarin.Forms page dialogs behind
 * one call per prompt type, so callers pass only text, callbacks and limits. Most helpers build a
 * config object, hand it to the library and return or await its result. The contact sheet builds
 * ImageMenuItem entries and routes them through ShowPopupMenu. The date-time prompt chains
 * DatePromptAsync and then TimePromptAsync. Icon loads block on the bitmap task and fall back to a
 * null icon when loading throws. Toast colours are written into static ToastConfig defaults, which
 * every later toast in the process shares.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Resx;
using Plugin.DeviceInfo;
using Splat;
using Xamarin.Forms;
using Core.Utility.Services;

namespace Core.Utility.DialogUtil
{
    public class Dialog
    {
        /// <summary>
        /// Declared async void, so callers cannot await it; the matching callback runs only after
        /// the alert closes, and a null callback is skipped.
        /// </summary>
        public static async void ShowDialogWithActionsAsync(Page page, string title, string message, string positiveText, string negativeText, Action onPositiveClick, Action onNagativeClick)
        {
            if (await page.DisplayAlert(title, message, positiveText, negativeText))
            {
                if (onPositiveClick != null)
                {
                    onPositiveClick();
                }
            }
            else
            {
                if (onNagativeClick != null)
                {
                    onNagativeClick();
                }
            }
        }

        /// <summary>
        /// Awaits the page's action sheet, logs the text of the pressed button and returns that
        /// same text to the caller.
        /// </summary>
        public static async Task<string> ShowActionSheet(ContentPage page, string title, string cancel, string destruction, params string[] buttons)
        {
            string action = await page.DisplayActionSheet(title, cancel, destruction, buttons);
            Logger.Message("Action: " + action);
            return action;
        }


        /// <summary>
        /// Shows a bottom "contact us" sheet with a Call item and an Email item. The app name
        /// chosen here is used only in the email subject, and stays empty for an app type the
        /// switch does not list.
        /// </summary>
        public static void ShowContactActionSheet(ContentPage page, string phonenumber = null, string email = null, string producerName="")
        {
            var items = new List<ImageMenuItem>();
            string appName = "";
            switch (GlobleValues.App)
            {
                case AppType.SmartRock:
                    appName = StringService.GetLocalizedString("all_app_name_smartrock");
                    break;
                case AppType.LanviNo:
                    appName = StringService.GetLocalizedString("all_app_name_lanvino");
                    break;
                case AppType.EvraVel:
                    appName = StringService.GetLocalizedString("all_app_name_evravel");
                    break;
            }

            // Call item: when there is no number, an alert that names producerName is shown
            // instead. Dialing is attempted only when the device reports that it can make calls;
            // otherwise nothing happens.
            items.Add(new ImageMenuItem() { Title = AppStringResources.all_call, IsBorderVisible=true, Command = new Command( async () =>
            {
                if (string.IsNullOrEmpty(phonenumber))
                {
                    await page.DisplayAlert(string.Empty, string.Format(StringService.GetLocalizedString("all_producer_nocontactnumber"),producerName), StringService.GetLocalizedString("all_ok_uppercase"));
                    return;
                }

                var phoneDialer = Plugin.Messaging.CrossMessaging.Current.PhoneDialer;
                if (phoneDialer.CanMakePhoneCall)
                    phoneDialer.MakePhoneCall(phonenumber);
            })});
            items.Add(new ImageMenuItem() { Title = AppStringResources.all_email,IsBorderVisible=true, Command = new Command(() =>
             {
                 // The email body is filled with device model, platform, OS version, app version
                 // and device UUID, all read when the item is tapped rather than when the sheet is
                 // built.
                 Mail.Send(string.Format(AppStringResources.email_subject_contact_us, appName), string.Format(AppStringResources.email_template_content_contact_us, DeviceManager.GetModel(), DeviceManager.GetPlatform(),
                    DeviceManager.GetOSVersion(),
                    ServiceLocator.GetService<IAppInfo>().AppVersion,
                    ServiceLocator.GetService<IDeviceInformation>().DeviceUUID), email, "appsupport@vendor.example");
            }) });
            Dialog.ShowPopupMenu(AppStringResources.all_contact_us, items);
        }

        /// <summary>
        /// Each ImageMenuItem is turned into a library option in the given order. The optional
        /// Cancel entry has an empty action, so choosing it only closes the sheet.
        /// </summary>
        public static void ShowPopupMenu(string title, IEnumerable<ImageMenuItem> items, bool hasCancel = true)
        {
            var sheetConfig = new ActionSheetConfig
            {
                Title = title,
                Options = items.Select(item => item.ToActionSheetOption()).ToList(),
                UseBottomSheet = true
            };
            if (hasCancel)
            {
                sheetConfig.Cancel = new ActionSheetOption(StringService.GetLocalizedString("all_cancel_capital"), () => { });
            }
            UserDialogs.Instance.ActionSheet(sheetConfig);
        }

        /// <summary>
        /// Long and short toasts differ only in duration: five seconds and two seconds.
        /// </summary>
        public static void ShowLongToast(bool showOnTop, string message, string hex)
        {
            ShowToast(5, showOnTop, message, hex);
        }

        public static void ShowShortToast(bool showOnTop, string message, string hex)
        {
            ShowToast(2, showOnTop, message, hex);
        }

        private static void ShowToast(int secondsDuration, bool showOnTop, string message, string hex)
        {
            var dialogs = UserDialogs.Instance;
            // These assignments change static library defaults for every toast in the process.
            // This toast's own settings replace the background and message colours, so only the
            // action text colour default takes effect.
            ToastConfig.DefaultBackgroundColor = System.Drawing.Color.AliceBlue;
            ToastConfig.DefaultActionTextColor = System.Drawing.Color.DarkRed;
            ToastConfig.DefaultMessageTextColor = System.Drawing.Color.Red;
            // Every '#' is stripped and the rest is read as hexadecimal ARGB, so the first two of
            // eight digits are alpha. For example, "#FF336699" gives 0xFF336699, an opaque colour
            // with red 0x33.
            int cleanedColor = int.Parse(hex.Replace("#", ""), NumberStyles.HexNumber);
            dialogs.Toast(new ToastConfig(message)
           .SetBackgroundColor(System.Drawing.Color.FromArgb(cleanedColor))
           .SetMessageTextColor(System.Drawing.Color.White)
           .SetDuration(TimeSpan.FromSeconds(secondsDuration))
           .SetPosition(showOnTop ? ToastPosition.Top : ToastPosition.Bottom));
        }

        
        /// <summary>
        /// The four success and error helpers share one pattern: block on the icon load, log and
        /// keep a null icon if it throws, then show it for 5 or 2 seconds.
        /// </summary>
        public static void ShowSuccessLong(string message)
        {
            IBitmap bitmap = null;

            try
            {
                bitmap = BitmapLoader.Current.LoadFromResource("all_backgroundcheckmarkwhiteicon").Result;
            }
            catch
            {
                Logger.Debug("Could not load image");
            }
            Dialog.ShowSuccess(bitmap, message, 5);
        }

        public static void ShowSuccessShort(string message)
        {
            IBitmap bitmap = null;

            try
            {
                bitmap = BitmapLoader.Current.LoadFromResource("all_backgroundcheckmarkwhiteicon").Result;
            }
            catch
            {
                Logger.Debug("Could not load image");
            }
            Dialog.ShowSuccess(bitmap, message, 2);
        }

        public static void ShowErrorLong(string message)
        {
            IBitmap bitmap = null;

            try
            {
                bitmap = BitmapLoader.Current.LoadFromResource("all_backgroundexclamationmarkwhiteicon.png").Result;
            }
            catch
            {
                Logger.Debug("Could not load image");
            }
            Dialog.ShowError(bitmap, message, 5);
        }

        public static void ShowErrorShort(string message)
        {
            IBitmap bitmap = null;

            try
            {
                bitmap = BitmapLoader.Current.LoadFromResource("all_backgroundexclamationmarkwhiteicon.png").Result;
            }
            catch
            {
                Logger.Debug("Could not load image");
            }
            Dialog.ShowError(bitmap, message, 2);
        }


        private static void ShowSuccess(IBitmap icon, string message, int secondsDuration)
        {
            // ShowImage takes milliseconds, so 5 seconds becomes 5000.
            UserDialogs.Instance.ShowImage(icon, message, secondsDuration * 1000);
        }

        private static void ShowError(IBitmap icon, string message, int secondsDuration)
        {
            UserDialogs.Instance.ShowImage(icon, message, secondsDuration * 1000);
        }

        /// <summary>
        /// Returns the library's loading handle; disposing it hides the overlay.
        /// </summary>
        public static IDisposable Loading(string message)
        {
            return UserDialogs.Instance.Loading(message);
        }

        /// <summary>
        /// Shows an indeterminate progress dialog whose cancel button cancels cancelSrc. The caller
        /// owns both the returned dialog and the token source. If the library throws, the error is
        /// logged and null is returned.
        /// </summary>
        public static IProgressDialog ShowLoadingMessage(string title, CancellationTokenSource cancelSrc)
        {
            var dialogs = UserDialogs.Instance;
            var progressConfig = new ProgressDialogConfig()
                .SetTitle(title)
                .SetIsDeterministic(false)
                .SetMaskType(MaskType.Black)
                .SetCancel(null, new Action(cancelSrc.Cancel));

            IProgressDialog progressPopup = null;
            try
            {
                progressPopup = dialogs.Progress(progressConfig);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "ShowLoadingMessage");
            }
            return progressPopup;
        }

        //keep the func here in case we need the token to cancel the promp
        public static async Task<bool> ShowLoadingMessageAsync(string title, string message, CancellationToken? token)
        {
            return await ShowLoadingMessageAsync(MaskType.Black, title, message, token);
        }

        /// <summary>
        /// Shows a progress dialog, waits ten seconds, then asks once whether to keep waiting. It
        /// returns true unless cancellation was requested. For example, tapping the dialog's cancel
        /// at three seconds makes the delay throw, the catch swallows it, and the method returns
        /// false. Tapping "Wait" after ten seconds returns true.
        /// </summary>
        private static async Task<bool> ShowLoadingMessageAsync(MaskType mask, string title, string message, CancellationToken? cancellationToken)
        {
            var dialogs = UserDialogs.Instance;
            // Linking the sources means cancelling the caller's token also cancels the delay and
            // the confirm prompt.
            var cancelSrc = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.GetValueOrDefault());
            var progressConfig = new ProgressDialogConfig()
                .SetTitle(title)
                .SetIsDeterministic(false)
                .SetMaskType(mask)
                .SetCancel(null, new Action(cancelSrc.Cancel));

            var progressDialog = dialogs.Progress(progressConfig);

            try
            {
                await Task.Delay(TimeSpan.FromSeconds(10), cancelSrc.Token);
                // Only a "Cancel" answer sets the cancel flag, because a false result from
                // ConfirmAsync does not cancel on its own.
                if (!await ConfirmAsync("", "", "Wait", "Cancel", cancelSrc.Token))
                {
                    cancelSrc.Cancel();
                }
            }
            catch
            {

            }
            progressDialog.Dispose();
            var keepWaiting = !cancelSrc.IsCancellationRequested;
            cancelSrc.Dispose();
            return keepWaiting;
        }

        /// <summary>
        /// The library takes the message before the title, so the arguments are passed in swapped
        /// order.
        /// </summary>
        public static Task AlertAsync(string title, string message, string okText, CancellationToken cancellationToken = default)
        {
            return UserDialogs.Instance.AlertAsync(message, title, okText, cancellationToken);
        }

        /// <summary>
        /// Same swapped message and title order as AlertAsync; the result is true when the OK text
        /// is chosen.
        /// </summary>
        public static async Task<bool> ConfirmAsync(string title, string message, string okText, string cancelText, CancellationToken cancellationToken = default)
        {
            return await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText, cancellationToken);
        }

        public static async Task<LoginResult> LoginAsync(string title, string message, string okText, string cancelText, string usernamePlaceHold, string passwordPlaceHold, CancellationToken cancellationToken = default)
        {
            return await UserDialogs.Instance.LoginAsync(new LoginConfig()
            {
                Title = title,
                Message = message,
                OkText = okText,
                CancelText = cancelText,
                LoginPlaceholder = usernamePlaceHold,
                PasswordPlaceholder = passwordPlaceHold
            }, cancellationToken);
        }

        /// <summary>
        /// minimumTime is in minutes after midnight, so 480 keeps the picker at 08:00 or later.
        /// </summary>
        public static async Task<TimePromptResult> TimePromptAsync(bool use24HourClock = true, bool isCancellable = true, int minimumTime = 0, CancellationToken cancellationToken = default)
        {
            return await UserDialogs.Instance.TimePromptAsync(new TimePromptConfig() { Use24HourClock = use24HourClock, IsCancellable = isCancellable, MinimumMinutesTimeOfDay = minimumTime }, cancellationToken);
        }

        /// <summary>
        /// default(DateTime) means "not given" for all three dates. An unset selected date becomes
        /// the current local time, and each bound is set on the config only when given, which is
        /// why there are four branches.
        /// </summary>
        public static async Task<DatePromptResult> DatePromptAsync(DateTime selectedDate = default(DateTime), DateTime minimumDate = default(DateTime), DateTime maximumDate = default(DateTime), bool isCancellable = true, CancellationToken cancellationToken = default)
        {
            var dialogs = UserDialogs.Instance;
            if (selectedDate.Equals(default(DateTime)))
            {
                selectedDate = DateTime.Now;
            }
            if (!minimumDate.Equals(default(DateTime)) && !maximumDate.Equals(default(DateTime)))
            {
                return await dialogs.DatePromptAsync(new DatePromptConfig() { IsCancellable = isCancellable, MinimumDate = minimumDate, MaximumDate = maximumDate, SelectedDate = selectedDate }, cancellationToken);
            }
            else if (!minimumDate.Equals(default(DateTime)))
            {
                return await dialogs.DatePromptAsync(new DatePromptConfig() { IsCancellable = isCancellable, MinimumDate = minimumDate, SelectedDate = selectedDate }, cancellationToken);
            }
            else if (!maximumDate.Equals(default(DateTime)))
            {
                return await dialogs.DatePromptAsync(new DatePromptConfig() { IsCancellable = isCancellable, MaximumDate = maximumDate, SelectedDate = selectedDate }, cancellationToken);
            }
            else
            {
                return await dialogs.DatePromptAsync(new DatePromptConfig() { IsCancellable = isCancellable, SelectedDate = selectedDate }, cancellationToken);
            }
        }

        /// <summary>
        /// Runs the date picker, then the time picker; cancelling either returns null. The result
        /// takes the day from the first and hours and minutes from the second, with seconds set to
        /// 0. For example, a picked day with 14:05 gives that day at 14:05:00.
        /// </summary>
        public static async Task<DateTime?> DatetimePromptAsync(DateTime selectedDate = default(DateTime), DateTime minimumDate = default(DateTime), int minimumTime = 0, DateTime maximumDate = default(DateTime), bool use24HourClock = false, bool isCancellable = true, CancellationToken cancellationToken = default)
        {
            var datePrmpt = await DatePromptAsync(selectedDate, minimumDate, maximumDate, isCancellable, cancellationToken);
            if (!datePrmpt.Ok)
                return null;

            var timePrmpt = await TimePromptAsync(use24HourClock, isCancellable, minimumTime, cancellationToken);
            if (!timePrmpt.Ok)
                return null;

            return new DateTime(datePrmpt.SelectedDate.Year, datePrmpt.SelectedDate.Month, datePrmpt.SelectedDate.Day, timePrmpt.SelectedTime.Hours, timePrmpt.SelectedTime.Minutes, 0);
        }

        /// <summary>
        /// Builds a sheet from ActionSheetItem entries in list order and adds a Cancel entry with
        /// an icon only when asked. The returned handle can dismiss the sheet.
        /// </summary>
        public static IDisposable ShowActionSheet(bool useBottomSheet, bool cancel, string title, string message, IList<ActionSheetItem> actionSheetItems)
        {
            var dialogs = UserDialogs.Instance;
            var actionSheetConfig = new ActionSheetConfig().SetUseBottomSheet(useBottomSheet);
            if (title != null)
            {
                actionSheetConfig.SetTitle(title);
            }
            if (message != null)
            {
                actionSheetConfig.SetMessage(message);
            }
            // The cancel icon is loaded even when there is no Cancel entry; if the load throws,
            // the entry gets a null icon.
            IBitmap cancelIconBitmap = null;
            try
            {
                cancelIconBitmap = BitmapLoader.Current.LoadFromResource("icon.png").Result;
            }
            catch
            {
                Logger.Debug("Could not load image");
            }

            foreach (var item in actionSheetItems)
            {
                actionSheetConfig.Add(item.Text, item.Action, item.Icon);
            }
            if (cancel)
            {
                actionSheetConfig.SetCancel(icon: cancelIconBitmap);
            }
            return dialogs.ActionSheet(actionSheetConfig);
        }

        /// <summary>
        /// The title is shown as the prompt's message and the message argument becomes the
        /// prefilled text. Only the exact, case-sensitive string "number" switches the keyboard to
        /// numeric input. A cancel returns null.
        /// </summary>
        public static async Task<string> InputPromptAsync(string title, string message = "", string inputType = "")
        {
            InputType keyboardType = InputType.Default;
            if (inputType.Equals("number"))
            {
                keyboardType = InputType.Number;
            }
            var promptResult = await UserDialogs.Instance.PromptAsync(new PromptConfig().SetMessage(title).SetInputMode(keyboardType).SetText(message).SetCancellable());
            return promptResult.Ok ? promptResult.Text : null;
        }

    }

    /// <summary>
    /// Text, callback and optional icon for one entry of the ActionSheetItem-based ShowActionSheet.
    /// </summary>
    public class ActionSheetItem
    {
        public string Text { get; set; }
        public Action Action { get; set; }
        public IBitmap Icon { get; set; }
    }

}
