// Stands in for Acr.UserDialogs (6.5-style API as 004 DialogUtil/Dialog.cs calls it): a headless dialog service whose
// every dialog, toast and loading text is recorded, and whose answers come from StandIn.NextAnswer().
namespace Acr.UserDialogs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Splat;
    using StandIns;

    public enum MaskType { Black }

    public enum ToastPosition { Bottom, Top }

    public enum InputType { Default, Number }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, IBitmap icon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = icon;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
        public IBitmap ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }
        public bool UseBottomSheet { get; set; }

        public ActionSheetConfig SetTitle(string title) { Title = title; return this; }
        public ActionSheetConfig SetMessage(string message) { Message = message; return this; }
        public ActionSheetConfig SetUseBottomSheet(bool useBottomSheet) { UseBottomSheet = useBottomSheet; return this; }

        public ActionSheetConfig Add(string text, Action action = null, IBitmap icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, IBitmap icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }
    }

    public class ToastConfig
    {
        public static System.Drawing.Color? DefaultBackgroundColor;
        public static System.Drawing.Color? DefaultActionTextColor;
        public static System.Drawing.Color? DefaultMessageTextColor;

        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public System.Drawing.Color? BackgroundColor { get; set; } = DefaultBackgroundColor;
        public System.Drawing.Color? MessageTextColor { get; set; } = DefaultMessageTextColor;
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public ToastPosition Position { get; set; }

        public ToastConfig SetBackgroundColor(System.Drawing.Color color) { BackgroundColor = color; return this; }
        public ToastConfig SetMessageTextColor(System.Drawing.Color color) { MessageTextColor = color; return this; }
        public ToastConfig SetDuration(TimeSpan duration) { Duration = duration; return this; }
        public ToastConfig SetPosition(ToastPosition position) { Position = position; return this; }
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
        public MaskType? MaskType { get; set; }
        public string CancelText { get; set; }
        public Action OnCancel { get; set; }

        public ProgressDialogConfig SetTitle(string title) { Title = title; return this; }
        public ProgressDialogConfig SetIsDeterministic(bool isDeterministic) { IsDeterministic = isDeterministic; return this; }
        public ProgressDialogConfig SetMaskType(MaskType maskType) { MaskType = maskType; return this; }

        public ProgressDialogConfig SetCancel(string cancelText = null, Action onCancel = null)
        {
            CancelText = cancelText ?? "Cancel";
            OnCancel = onCancel;
            return this;
        }
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        void Show();
        void Hide();
    }

    public class LoginConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public string LoginPlaceholder { get; set; }
        public string PasswordPlaceholder { get; set; }
    }

    public class LoginResult
    {
        public LoginResult(bool ok, string loginText, string password)
        {
            Ok = ok;
            LoginText = loginText;
            Password = password;
        }

        public bool Ok { get; }
        public string LoginText { get; }
        public string Password { get; }
    }

    public class TimePromptConfig
    {
        public bool Use24HourClock { get; set; }
        public bool IsCancellable { get; set; }
        public int MinimumMinutesTimeOfDay { get; set; }
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan selectedTime)
        {
            Ok = ok;
            SelectedTime = selectedTime;
        }

        public bool Ok { get; }
        public TimeSpan SelectedTime { get; }
    }

    public class DatePromptConfig
    {
        public bool IsCancellable { get; set; }
        public DateTime? MinimumDate { get; set; }
        public DateTime? MaximumDate { get; set; }
        public DateTime? SelectedDate { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
    }

    public class PromptConfig
    {
        public string Message { get; set; }
        public string Text { get; set; }
        public InputType InputType { get; set; }
        public bool IsCancellable { get; set; }

        public PromptConfig SetMessage(string message) { Message = message; return this; }
        public PromptConfig SetText(string text) { Text = text; return this; }
        public PromptConfig SetInputMode(InputType inputType) { InputType = inputType; return this; }
        public PromptConfig SetCancellable(bool cancellable = true) { IsCancellable = cancellable; return this; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public interface IUserDialogs
    {
        IDisposable ActionSheet(ActionSheetConfig config);
        IDisposable Toast(ToastConfig config);
        void ShowImage(IBitmap image, string message, int timeoutMillis = 2000);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IProgressDialog Progress(ProgressDialogConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<LoginResult> LoginAsync(LoginConfig config, CancellationToken? cancelToken = null);
        Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new HeadlessUserDialogs();
    }

    /// <summary>Nothing is drawn: each call is recorded as one line and answered from the stand-in queue.</summary>
    internal class HeadlessUserDialogs : IUserDialogs
    {
        /// <summary>
        /// Dispose does nothing here. In Acr.UserDialogs, disposing the handle returned by
        /// ActionSheet or Toast dismisses that dialog or toast.
        /// </summary>
        sealed class Done : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>
        /// Show, Hide and Dispose do nothing, and setting Title is only recorded. In
        /// Acr.UserDialogs these calls show, update and dismiss a real progress dialog.
        /// </summary>
        sealed class ProgressDialog : IProgressDialog
        {
            string title;

            public string Title
            {
                get { return title; }
                set { title = value; Say.Record("UserDialogs.Loading", value); }
            }

            public void Show() { }
            public void Hide() { }
            public void Dispose() { }
        }

        /// <summary>
        /// The action of the option named by the queued answer runs before ActionSheet returns, or
        /// Cancel's action if no option matches. Acr.UserDialogs instead returns at once and runs
        /// the action later, when the user taps.
        /// </summary>
        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var pressed = StandIn.NextAnswer() as string;
            var option = config.Options.FirstOrDefault(o => o.Text == pressed) ?? config.Cancel;
            Say.Record("UserDialogs.ActionSheet", config.Title, config.Message, string.Join(", ", config.Options.Select(o => o.Text)), "-> " + (option?.Text ?? "(closed)"));
            option?.Action?.Invoke();
            return new Done();
        }

        public IDisposable Toast(ToastConfig config)
        {
            Say.Record("UserDialogs.Toast", config.Message);
            return new Done();
        }

        /// <summary>
        /// The image and timeoutMillis are ignored and only the message is recorded, whereas
        /// Acr.UserDialogs displays the image for that time.
        /// </summary>
        public void ShowImage(IBitmap image, string message, int timeoutMillis = 2000)
        {
            Say.Record("UserDialogs.ShowImage", message);
        }

        /// <summary>
        /// show, onCancel, cancelText and maskType are ignored, so a cancel action is never invoked
        /// here. Acr.UserDialogs shows the dialog at once when show is true.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new ProgressDialog { Title = title };
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            return Loading(config.Title, config.OnCancel, config.CancelText, true, config.MaskType);
        }

        /// <summary>
        /// Completes at once, whereas in Acr.UserDialogs the task completes only when the user
        /// dismisses the alert.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Say.Record("UserDialogs.Alert", title, message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// cancelToken is ignored by every method here, whereas Acr.UserDialogs closes the dialog
        /// when the token is cancelled.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var answer = StandIn.NextAnswer();
            var ok = answer is bool b ? b : answer is string s && okText != null && s == okText;
            Say.Record("UserDialogs.Confirm", title, message, "-> " + (ok ? okText ?? "OK" : cancelText ?? "Cancel"));
            return Task.FromResult(ok);
        }

        public Task<LoginResult> LoginAsync(LoginConfig config, CancellationToken? cancelToken = null)
        {
            // A queued "login:password" string is the typed pair.
            var answer = StandIn.NextAnswer() as string;
            var parts = answer?.Split(new[] { ':' }, 2);
            Say.Record("UserDialogs.Login", config.Title, config.Message, "-> " + (answer == null ? "(cancelled)" : parts[0]));
            return Task.FromResult(answer == null ? new LoginResult(false, null, null) : new LoginResult(true, parts[0], parts.Length > 1 ? parts[1] : ""));
        }

        public Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            var answer = StandIn.NextAnswer() as TimeSpan?;
            Say.Record("UserDialogs.TimePrompt", "-> " + (answer?.ToString() ?? "(cancelled)"));
            return Task.FromResult(new TimePromptResult(answer.HasValue, answer ?? default(TimeSpan)));
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var answer = StandIn.NextAnswer() as DateTime?;
            Say.Record("UserDialogs.DatePrompt", "-> " + (answer?.ToString("yyyy-MM-dd") ?? "(cancelled)"));
            return Task.FromResult(new DatePromptResult(answer.HasValue, answer ?? config.SelectedDate ?? default(DateTime)));
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var answer = StandIn.NextAnswer() as string;
            Say.Record("UserDialogs.Prompt", config.Message, "-> " + (answer ?? "(cancelled)"));
            // A cancel still hands back the text in the box, here the prefilled one.
            return Task.FromResult(new PromptResult(answer != null, answer ?? config.Text));
        }
    }
}
