/*
 * The terms-and-conditions popup over the walkthrough: the terms' link opens the legal information,
 * the accept button accepts them. It binds to the page's view model (OpenTermsAndConditions,
 * CommandAccept).
 */
using Core.Utility.Popup;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.Views.Tutorials.Templates
{
    public class PopupTermCondition : PopupDialog
    {
        public PopupTermCondition(Page page)
            : base(page, null, 250)
        {
            var link = new Label { Text = StringService.GetLocalizedString("tnc_hyperlinktext"), TextDecorations = TextDecorations.Underline };
            var open = new TapGestureRecognizer();
            open.SetBinding(TapGestureRecognizer.CommandProperty, "OpenTermsAndConditions");
            link.GestureRecognizers.Add(open);

            var accept = new Button { Text = StringService.GetLocalizedString("tnc_accept") };
            accept.SetBinding(Button.CommandProperty, "CommandAccept");

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Children =
                {
                    new Label { Text = StringService.GetLocalizedString("tnc_title") },
                    new Label { Text = StringService.GetLocalizedString("tnc_text") },
                    link,
                    accept
                }
            };
        }
    }
}
