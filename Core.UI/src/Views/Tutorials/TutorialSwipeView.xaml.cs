/*
 * Carousel page showing the tutorial set chosen by the TutorialPages value. The view model raises
 * PositionSelected, and the page then shows the position indicators on every page except the last.
 */
namespace Core.UI.Views.Tutorials
{
    using System;
    using Core.UI.ViewModels.Tutorials;
    using Xamarin.Forms;

    public partial class TutorialSwipeView : ContentPage
    {
        public TutorialSwipeView(TutorialSwipeViewModel.TutorialPages e)
        {
            this.InitializeComponent();

            this.ViewModel = new TutorialSwipeViewModel(this, e);
            this.BindingContext = this.ViewModel;
            this.ViewModel.PositionSelected += this.Handle_PositionSelected;

            this.Title = this.ViewModel.HeaderText;

            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        public TutorialSwipeViewModel ViewModel { get; set; }

        void Handle_PositionSelected(object sender, EventArgs e)
        {
            var index = this.tutorialCoursel.Position;
            var counData = this.ViewModel.ItemsSource.Count;

            this.ConfigureButtons();
        }

        private void ConfigureButtons()
        {
            // With 5 items, position 4 hides the indicators and positions 0 to 3 show them; an
            // empty list always shows them.
            if (this.ViewModel.ItemsSource.Count != 0 && this.ViewModel.ItemsSource.Count - 1 == this.tutorialCoursel.Position)
            {
                this.tutorialCoursel.ShowIndicators = false;
            }
            else
            {
                this.tutorialCoursel.ShowIndicators = true;
            }
        }
    }
}
