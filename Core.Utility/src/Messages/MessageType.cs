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
        LoadingDialog,

        // The names the senders use, each for the type its handler means.
        // -> Alert (OK-only dialog; ConfirmAction, if any, runs after OK)
        alert = Alert,                  // SyncTasks/DBMigrationTaskManager.cs:57 "all_add_success"; the name says alert (ShowSuccessShort would also fit)
        ConfirmMessage = Alert,         // SensorsScanningViewModel.cs:249,262,383,391,407,415 Title/Text/Code only, no actions (no data, firmware too old/new)
        CornerMessage = Alert,          // SyncTasks/SyncDeviceInfoTaskManager.cs:57 ForceUpdate branch: OK only, ConfirmAction opens the store
        DEFAULT = Alert,                // SyncTasks/BLEScanningTaskManager.cs:92 non-Android branch: OkText "OK", ConfirmAction does nothing off Android
        DisplayAlert = Alert,           // SensorDataViewModel.cs:143,338,950 Text(+Title)+Code, no actions
        OkAlert = Alert,                // SensorsViewModel.cs:167,402,449,460 Title/Text/Code, no actions
        // -> Confirmation (ConfirmAction and/or CancelAction, OK + Cancel)
        AlertViewOkCancel = Confirmation, // ActiveProjectsViewModel.cs:223,248, ArchivedProjectsViewModel.cs:149 delete/archive? + ConfirmAction
        AskAlert = Confirmation,        // NewThresholdViewModel.cs:424 "all_msg_unsaved" + ConfirmAction (DetailViewModelBase does the same with ConfirmAction)
        Confirm = Confirmation,         // ThresholdsViewModel.cs:184 delete? + ConfirmAction
        CONFIRM_OPEN_SETTINGS = Confirmation, // SyncTasks/BLEScanningTaskManager.cs:45,92 OkText "Settings"/"Enable" + ConfirmAction; Cancel = not now
        ConfirmAction = Confirmation,   // DetailViewModelBase.cs:129 unsaved? ConfirmAction + CancelAction
        CONFIRMATION = Confirmation,    // MigrationViewModel.cs:167 custom OkText/CancelText + both actions
        NormalQuestion = Confirmation,  // SectionsViewModel.cs:268 delete? + ConfirmAction
        OkCancel = Confirmation,        // SyncTasks/SyncDeviceInfoTaskManager.cs:57 optional update: ConfirmAction opens store
        OKCancelConfirm = Confirmation, // SensorsViewModel.cs:422 (OkText Yes/CancelText No),487 + ConfirmAction
        OkCancelWarningOptions = Confirmation, // NewSensorViewModel.cs:281 "activate sensor?" + ConfirmAction=activateSensor. Mixed: :226 (invalid pouring
                                        // time, Code 25) and :294 (activation failed, Code 26) have no actions and mean an Alert; Confirmation still
                                        // shows them (extra Cancel does nothing), while Alert would force activation at :281
        YesNoQuestion = Confirmation,   // MasterPageViewModel.cs:540 "contact us?" + ConfirmAction
        // -> Warning (orange toast "Text(Code)")
        Toast = Warning,                // NewThresholdViewModel.cs:83,522,539,551,566,582,590,606,623,638,654 validation texts with Codes 12,15-24
                                        // (:83 is the same message NavigationPageBase sends as WARNING Code 12)
        VALIDATION_FAIL = Warning,      // Models/ConcreteMixCalibrationCell.cs:47,72 "cannot be negative", Code 0/1
        WARNING = Warning,              // NavigationPageBase.cs:157,168 read-only/demo project, Code 12/13
        // -> Error (red toast "Text(Code)")
        IMPORTANT = Error,              // MigrationViewModel.cs:225 transfer failed: Code 14 only, no Text
        // -> ShowSuccessShort (short positive text)
        AlertMessage = ShowSuccessShort, // SectionsViewModel.cs:279 "sections_deleted" (siblings: Snack/Completion/LongDuration for the same event)
        Completion = ShowSuccessShort,  // ThresholdsViewModel.cs:199 "thresholds_deleted"
        INFO = ShowSuccessShort,        // MigrationViewModel.cs:105,201,209, NewProjectViewModel.cs:81,91 (logout/added/updated/transferred).
                                        // Other: NewProjectViewModel.cs:101 "all_image_save_failed" is a failure (would be ShowErrorShort)
        Info = ShowSuccessShort,        // NewThresholdViewModel.cs:480,488 add/update success
        Information = ShowSuccessShort, // NewSectionViewModel.cs:97,107 add/update success
        LongDuration = ShowSuccessShort, // ActiveProjectsViewModel.cs:231,255, ArchivedProjectsViewModel.cs:134,156 deleted/archived/reactivated (no long toast exists)
        OkMessage = ShowSuccessShort,   // NewSensorViewModel.cs:309 add/update success, then GoBack (NewProject/NewSection use INFO/Information here)
        ResponseSuccess = ShowSuccessShort, // LoginViewModel.cs:153 "login_success", MasterPageViewModel.cs:374 "logout_success"
        Snack = ShowSuccessShort,       // SensorsViewModel.cs:498 "sensors_deleted"
        // -> ShowErrorShort (short failure text, no Code)
        DisplayToast = ShowErrorShort,  // SensorDataViewModel.cs:798,972,1008 all "all_save_fail"
        error = ShowErrorShort,         // SyncTasks/DBMigrationTaskManager.cs:67 "all_save_fail" (Error would append "(0)")
        ErrorMessage = ShowErrorShort,  // NewSensorViewModel.cs:326 "all_save_fail", SectionsViewModel.cs:287 "sections_deleted_failure"
        LongDurationFailure = ShowErrorShort, // ActiveProjectsViewModel.cs:235,259, ArchivedProjectsViewModel.cs:138,160 *_fail(ure)
        SnackError = ShowErrorShort,    // SensorsViewModel.cs:506 "sensors_deleted_failure"
        // -> ActionSheet (MenuItems)
        DisplayActionSheet = ActionSheet, // SensorDataViewModel.cs:665 Title + MenuItems
        MenuOption = ActionSheet,       // ThresholdsViewModel.cs:226 Title + MenuItems
        SectionOptionMenu = ActionSheet, // SectionsViewModel.cs:190 Title + MenuItems
        // -> EventTrace
        FireBaseAnalyticEvent = EventTrace, // SensorsViewModel.cs:133,217 Text = event name (+Properties)
        TRACK = EventTrace,             // NavigationPageBase.cs:101,116 Text = event name + Properties
        // -> DateTimePrompt
        DatePicker = DateTimePrompt,    // NewSensorViewModel.cs:132 SelectedDateTime/MinimumDateTime/MinimumTime/ActionWithResultDateTime
        DisplayDatePicker = DateTimePrompt, // SensorDataViewModel.cs:936 same fields
        // -> DialogAction (handler just runs ConfirmAction, which shows/hides the PopupDialog)
        dismissPopup = DialogAction,    // Utility/BLEDataDowloadingViewManager.cs:54,70,98,116 ConfirmAction sets _progressDialog.Show
        ShowPopup = DialogAction,       // ViewModels/Tutorials/WalkThroughSwipeViewModel.cs:234,250 ConfirmAction sets _popDialog.Show
        // -> InputPrompt
        EntryAlert = InputPrompt,       // SensorsViewModel.cs:373 InputType "number" + ActionWithResultString
        InputBox = InputPrompt,         // AboutViewModel.cs:123,160 Title + ActionWithResultString
        // -> ContactSheet
        ContactUsDialog = ContactSheet, // ProducersViewModel.cs:196 ReferenceContentPage + 3 ContactDetails
        OpenContactPopUp = ContactSheet, // MasterPageViewModel.cs:550 same
        // -> LoadingDialog
        ActivityIndicator = LoadingDialog, // ProducersViewModel.cs:163 Text + TaskDuringLoading + ConfirmAction on failure
        BusyLoadingProjects = LoadingDialog, // LoginViewModel.cs:73 Text + TaskDuringLoading
        LoadingOnTop = LoadingDialog,   // SyncTasks/DBMigrationTaskManager.cs:28 (with task), :48 (no task: opens and closes at once)
    }
}
