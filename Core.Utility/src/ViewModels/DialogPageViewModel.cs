/*
 * Backs the dialog demo page: one command per Dialog helper, each showing its dialog on the page
 * and putting what the user answered in Result.
 */
namespace Core.Utility.ViewModels
{
    using System.Collections.Generic;
    using Core.Utility.Custom;
    using Core.Utility.DialogUtil;
    using Xamarin.Forms;

    public class DialogPageViewModel : ImpNotifyPropertyChangedBase
    {
        string _result;

        /// <summary>
        /// The lambdas capture page. The action sheet command casts it to ContentPage, so that one
        /// command needs a ContentPage.
        /// </summary>
        public DialogPageViewModel(Page page)
        {
            // Async lambdas become async void Actions, so each Command returns before its dialog
            // closes and Result is set later. A cancelled date prompt sets Result to null. The
            // Loading item disposes its dialog as soon as it is made.
            Commands = new List<CommandViewModel>
            {
                Item("Dialog with actions", () => Dialog.ShowDialogWithActionsAsync(page, "Dialog", "Continue?", "Yes", "No", () => Result = "Yes", () => Result = "No")),
                Item("Action sheet", async () => Result = await Dialog.ShowActionSheet((ContentPage)page, "Action sheet", "Cancel", null, "First", "Second")),
                Item("Popup menu", () => Dialog.ShowPopupMenu("Popup menu", new[]
                {
                    new ImageMenuItem { Title = "First", Command = new Command(() => Result = "First") },
                    new ImageMenuItem { Title = "Second", Command = new Command(() => Result = "Second") }
                })),
                Item("Success toast", () => Dialog.ShowSuccessShort("Success")),
                Item("Error toast", () => Dialog.ShowErrorShort("Error")),
                Item("Alert", async () => { await Dialog.AlertAsync("Alert", "Something happened", "OK"); Result = "OK"; }),
                Item("Confirm", async () => Result = (await Dialog.ConfirmAsync("Confirm", "Are you sure?", "OK", "Cancel")).ToString()),
                Item("Date prompt", async () => Result = (await Dialog.DatetimePromptAsync())?.ToString()),
                Item("Input prompt", async () => Result = await Dialog.InputPromptAsync("Input", string.Empty)),
                Item("Loading", () => Dialog.Loading("Loading").Dispose())
            };
        }

        /// <summary>
        /// Built once in the constructor. Later changes to the list are not announced.
        /// </summary>
        public IList<CommandViewModel> Commands { get; }

        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                // Raised on every set, so the same answer twice still refreshes the view.
                OnPropertyChanged(nameof(Result));
            }
        }

        /// <summary>
        /// No CanExecute is given, so every command can always run.
        /// </summary>
        static CommandViewModel Item(string text, System.Action action)
        {
            return new CommandViewModel { Text = text, Command = new Command(action) };
        }
    }
}
