/*
 * Each time the page appears, animates the progress bar from 0 to 1 over one second with cubic
 * easing. The repeat callback always returns true, so the cycle restarts without end.
 */
using System;
using Core.Utility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Utility.Pages
{
    public partial class ProgressBarPage : ContentPage
    {
        public ProgressBarPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Because the name SetProgress is reused, a later OnAppearing replaces the running
            // animation rather than starting a second one.
            this.progress.Animate(
                "SetProgress",
                arg =>                    // Callback, updates the progress bar
                {
                    progress.Progress = arg;
                },
                16,                   // Rate: milliseconds between frames (0 divides by zero)
                1000,                 // Length in milliseconds
                Easing.CubicInOut,    // Lerp algorithm
                null,                 // Finished callback
                () => true            // Repeat forever
            );
        }
    }
}
