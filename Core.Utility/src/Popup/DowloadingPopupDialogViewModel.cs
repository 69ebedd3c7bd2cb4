/*
 * State of the download popup: progress, log, status and the commands of its buttons.
 */
namespace Core.Utility.Popup
{
    using System.Windows.Input;
    using Core.Utility.Custom;
    using Core.Utility.Services;
    using Xamarin.Forms;

    /// <summary>
    /// Each settable property raises PropertyChanged on every set, even when the value is
    /// unchanged. The commands and the computed ActionText and ColorAction raise nothing.
    /// </summary>
    public class DowloadingPopupDialogViewModel : ImpNotifyPropertyChangedBase, IDownloadingPopupDialogHost
    {
        string _downloadLog;
        string _displayPercentage;
        string _statusText;
        float _downloadPercentage;
        Color _statusTextColor = Color.Default;
        Color _headerBackgroundColor = Color.Default;
        bool _canOffline;
        bool _canReconnect;

        public string DownloadLog { get => _downloadLog; set { _downloadLog = value; OnPropertyChanged(); } }

        public string DisplayPercentage { get => _displayPercentage; set { _displayPercentage = value; OnPropertyChanged(); } }

        public string StatusText { get => _statusText; set { _statusText = value; OnPropertyChanged(); } }

        /// <summary>
        /// Looked up on every read, not stored.
        /// </summary>
        public string ActionText => StringService.GetLocalizedString("all_cancel_capital");

        public float DownloadPercentage { get => _downloadPercentage; set { _downloadPercentage = value; OnPropertyChanged(); } }

        public ICommand CommandCancel { get; set; }

        /// <summary>
        /// Another name for CommandCancel, so setting either one replaces both.
        /// </summary>
        public ICommand CommandAction { get => CommandCancel; set => CommandCancel = value; }

        public ICommand CommandOffline { get; set; }

        public ICommand CommandReconnect { get; set; }

        public Color StatusTextColor { get => _statusTextColor; set { _statusTextColor = value; OnPropertyChanged(); } }

        public Color ColorAction => Color.Default;

        public Color HeaderBackgroundColor { get => _headerBackgroundColor; set { _headerBackgroundColor = value; OnPropertyChanged(); } }

        /// <summary>
        /// InitDowloadingView does not reset this flag, HeaderBackgroundColor or the commands. They
        /// keep whatever was last set.
        /// </summary>
        public bool Canffline { get => _canOffline; set { _canOffline = value; OnPropertyChanged(); } }

        public bool CanReconnect { get => _canReconnect; set { _canReconnect = value; OnPropertyChanged(); } }

        /// <summary>
        /// Puts the progress back to its starting state before a download: zero percent, an empty
        /// log and an empty status in the default color, and no reconnect.
        /// </summary>
        public void InitDowloadingView()
        {
            DownloadPercentage = 0;
            // P0 multiplies by 100 and uses the current culture's percent pattern, so 0 shows as
            // "0%" or "0 %". A fraction such as 0.42 would show as 42%.
            DisplayPercentage = string.Format("{0:P0}", 0);
            DownloadLog = string.Empty;
            StatusText = string.Empty;
            StatusTextColor = Color.Default;
            CanReconnect = false;
        }
    }
}
