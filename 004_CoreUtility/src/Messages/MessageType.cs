namespace Core.Utility.Messages
{
    public enum MessageType
    {
        Undefine,
        Alert,
        Confirmation,
        Warning,
        Error,
        ErrorTrace,
        EventTrace,
        ActionSheet,
        ShowSuccessShort,
        ShowErrorShort,
        DateTimePrompt,
        DialogAction,
        InputPrompt,
        ContactSheet,
        LoadingDialog
    }
}
