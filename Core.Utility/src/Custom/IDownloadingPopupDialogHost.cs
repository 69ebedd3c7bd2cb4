/*
 * Contract for a download progress dialog host: log and status text, progress as both a number and
 * a display string, cancel and action commands, and colors.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Utility.Custom
{
    public interface IDownloadingPopupDialogHost
    {
        string DownloadLog { get; set; }

        string DisplayPercentage { get; set; }

        string StatusText { get; set; }

        string ActionText { get; }

        /// <summary>
        /// This is set independently of DisplayPercentage, and nothing here keeps the two in step.
        /// </summary>
        float DownloadPercentage { get; set; }

        ICommand CommandCancel { get; set; }

        ICommand CommandAction { get; set; }

        Color StatusTextColor { get; set; }

        Color ColorAction { get; }

        Color HeaderBackgroundColor { get; set; }
    }
}
