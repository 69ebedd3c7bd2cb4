/*
 * Builds the menu entries for a side-panel page, each pairing a label with a command. Two entries
 * push new pages onto the host page's navigation stack, one opens the share sheet with a fixed
 * message, and one opens a contact action sheet. The list is built in a local variable and
 * assigned at the end, replacing the initializer's empty list, and Commands raises no
 * notification.
 */
using System.Collections.Generic;
using Core.Utility.Custom;
using Core.Utility.DialogUtil;
using Core.Utility.Pages;
using Xamarin.Forms;

namespace Core.Utility.ViewModels
{
    public class OthersViewModel : ImpNotifyPropertyChangedBase
    {
        private ContentPage _hostPage;

        public IList<CommandViewModel> Commands { get; } = new List<CommandViewModel>();

        public OthersViewModel(ContentPage page)
        {
            _hostPage = page;

            var data = new List<CommandViewModel>();
            data.Add(new CommandViewModel
            {
                Text = "Image Creator",
                Command = new Command(() =>
                {
                    // PushAsync is not awaited, so the command returns before navigation
                    // completes.
                    this._hostPage.Navigation.PushAsync(new NavigationPage(new ImageCreatorPage()));
                })
            });
            data.Add(new CommandViewModel
            {
                Text = "Media",
                Command = new Command(() =>
                {
                    this._hostPage.Navigation.PushAsync(new NavigationPage(new MediaPage()));
                })
            });
            data.Add(new CommandViewModel
            {
                Text = "Share",
                Command = new Command(async () =>
                {
					string title = "Plugins for Xamarin";
                    string message = "You should check out Plugins for Xamarin at xamarin.com/plugins!";
                    string url = "https://www.xamarin.com/plugins";

                    await Plugin.Share.CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage
										   {
											   Text = message,
											   Title = title,
											   Url = url
										   }, null);
                })
            });
            data.Add(new CommandViewModel
            {
                Text = "Contact",
                Command = new Command(() =>
                {
                    Dialog.ShowContactActionSheet(page, null, null, "");
                })
            });

            this.Commands = data;
        }
    }
}
