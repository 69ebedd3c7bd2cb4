/*
 * Drives a repeating scanning animation on an optional ProgressBar: start loops it, and stop
 * resets and cancels it.
 */
using System;
using Xamarin.Forms;


namespace Core.UI.ViewModels
{
    public class ProgressBarViewModel : AuthorizedViewModelBase
    {
        public ProgressBar ScanningBar { get; private set; }

        public ProgressBarViewModel(ContentPage page, ProgressBar scanBar = null)
            : base(page)
        {
            ScanningBar = scanBar;
        }

        public void StartScanningBar()
        {
            // Repeats a one-second eased sweep of Progress from 0 to 1 under the name StartScan.
            // ScanningBar must be non-null.
            ScanningBar.Animate(
                "StartScan",
                progress => { ScanningBar.Progress = progress; },
                rate: 0,
                length: 1000,
                easing: Easing.CubicInOut,
                repeat: () => true);
        }

        public void StopScanningBar()
        {
            if (ScanningBar.AnimationIsRunning("StartScan"))
            {
                // Progress is reset to 0 before the named animation is aborted.
                ScanningBar.ProgressTo(0, 0, null);
                ScanningBar.AbortAnimation("StartScan");
            }
        }
    }
}
