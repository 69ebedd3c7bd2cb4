// Stands in for the Android platform's answers to Page.DisplayAlert, DisplayActionSheet and DisplayPromptAsync:
// each is recorded as one line and answered from StandIn's queue (none queued: cancel/negative, a prompt null).
namespace StandIns.Host
{
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    static class HeadlessDialogs
    {
        static readonly object subscriber = new object();

        public static void Install()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) => Alert(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) => ActionSheet(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, a) => Prompt(a));
        }

        static void Alert(AlertArguments a)
        {
            // Where Android waits for a tap, an alert with no accept button answers false without
            // taking a queued answer, and any queued value but true also answers false.
            var answer = a.Accept != null && StandIn.NextAnswer() is bool b && b;
            StandIn.Record($"alert: {a.Title} | {a.Message} -> {(answer ? a.Accept : a.Cancel)}");
            a.SetResult(answer);
        }

        static void ActionSheet(ActionSheetArguments a)
        {
            var answer = StandIn.NextAnswer() as string ?? a.Cancel;
            StandIn.Record($"action sheet: {a.Title} [{string.Join(", ", a.Buttons)}] -> {answer ?? "(cancel)"}");
            a.SetResult(answer);
        }

        static void Prompt(PromptArguments a)
        {
            var answer = StandIn.NextAnswer() as string;
            StandIn.Record($"prompt: {a.Title} | {a.Message} -> {answer ?? "(cancel)"}");
            a.SetResult(answer);
        }
    }
}
