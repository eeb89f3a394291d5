/*
 * Returns the program's fixed message texts, format templates and icons, each from its own static
 * member, with no state beyond two read-only fields. The string members build nothing: each
 * returns a literal, and those with numbered slots such as {0} are composite format templates
 * whose slot numbers fix what each argument means. The icon members all go through BlankIcon, so
 * every call loads a new Icon from the same embedded resource. PolicyHelper.AssignPolicy is one
 * reader: it sets PendingUpdateStatus as the status of each entry whose rights it wrote.
 */
using System.Drawing;

/// <summary>
/// Message texts of the program. Members with readable names return the short plain text their name says;
/// those with short meaningless names stand for hidden texts and return their own name as a key.
/// Icons and images are blank placeholders.
/// </summary>
public static class MessageText
{
	/// <summary>
	/// Static readonly rather than const, so the value is read at run time instead of being copied
	/// into the code that uses it. It equals the text of GetTitle, ProductCaption and others, yet
	/// each is a separate literal, and changing one leaves the rest as they are.
	/// </summary>
	public static readonly string InternalDBName = "Security";
	/// <summary>
	/// A template with one slot: string.Format(ScheduledTaskNameADTemplate, "example.org") gives
	/// "Security change report (example.org)". Braces in the argument are copied as they are, but a
	/// literal brace added to this template must be doubled or the format call throws.
	/// </summary>
	public static readonly string ScheduledTaskNameADTemplate = "Security change report ({0})";

	/// <summary>
	/// Opens the resource stream by its exact, case-sensitive manifest name on every call and hands
	/// it to a new Icon, so each caller gets its own instance. When no resource has that name,
	/// GetManifestResourceStream returns null and building the Icon fails with an exception, so the
	/// icon members throw too.
	/// </summary>
	private static Icon BlankIcon()
	{
		return new Icon(typeof(MessageText).Assembly.GetManifestResourceStream("Blank.ico"));
	}

	public static string AccountNotFoundQuestion() { return "Account not found. Continue?"; }
	public static string AnalyzingChanges() { return "Analyzing changes..."; }
	/// <summary>
	/// AppIcon, GetHelpIconImage, GetProductLogo and bdc return the same picture, each as a new
	/// object.
	/// </summary>
	public static Icon AppIcon() { return BlankIcon(); }
	public static string BackgroundOperationFinished() { return "Background operation finished."; }
	public static string BackgroundOperationStarted() { return "Background operation started."; }
	public static string CheckReportTitle() { return "Check report"; }
	public static string CommonInformationMsg() { return "Information"; }
	public static string ComputerSettingsProcess() { return "Processing computer settings..."; }
	public static string ComputerSettingsProcessed() { return "Computer settings processed."; }
	public static string ConnectionFailed() { return "Connection failed."; }
	public static string CouldNotLoadPolicySettings() { return "Could not load policy settings."; }
	/// <summary>
	/// ErrorCaption, GetErrorCaption, GetErrorTitle and GetStr_Mes_Error each return the same word
	/// from a literal of their own, so a change of wording has to be made in every member that
	/// should show it.
	/// </summary>
	public static string ErrorCaption() { return "Error"; }
	/// <summary>
	/// The first slot follows "Error" with no space, so its argument brings its own: " 5" and
	/// "Access denied" give "Error 5: Access denied", while an empty first argument gives "Error:
	/// Access denied".
	/// </summary>
	public static string ErrorFormat() { return "Error{0}: {1}"; }
	/// <summary>
	/// The position comes first, then the total: 3 and 10 give "File 3 of 10". GetProgressFormat
	/// keeps the same order without the word "File".
	/// </summary>
	public static string FileProgress() { return "File {0} of {1}"; }
	public static string GetAddedObjectText() { return "Added object"; }
	public static string GetDomainRightsRequirement() { return "The account needs rights in the domain."; }
	public static string GetDomainUnavailableMessage() { return "The domain is unavailable."; }
	public static string GetElapsedTimeText() { return "Elapsed time:"; }
	public static string GetErrorCaption() { return "Error"; }
	public static string GetErrorTitle() { return "Error"; }
	public static Icon GetHelpIconImage() { return BlankIcon(); }
	/// <summary>
	/// One slot for the object: "OU=Sales" gives "Modified OU=Sales"; GetRemovedObjectFormat has
	/// the same shape.
	/// </summary>
	public static string GetModifiedObjectFormat() { return "Modified {0}"; }
	public static string GetNoDatabasesWarning() { return "No databases found."; }
	public static string GetNoPasswordMessage() { return "Enter the password."; }
	public static string GetNoSnapshotFoundMessage() { return "No snapshot found."; }
	public static string GetNoUserMessage() { return "Enter the user name."; }
	public static string GetOperationErrorMessage() { return "The operation failed."; }
	public static Icon GetProductLogo() { return BlankIcon(); }
	public static string GetProgressFormat() { return "{0} of {1}"; }
	public static string GetRemovedObjectFormat() { return "Removed {0}"; }
	public static string GetRestoreErrorText() { return "Restore failed."; }
	public static string GetRestoreFinishedText() { return "Restore finished."; }
	public static string GetRestoreStartedText() { return "Restore started."; }
	public static string GetSampleEmail() { return "user@example.com"; }
	public static string GetSampleTaskScheduler() { return "Scheduled daily"; }
	public static string GetSecondaryPasswordWarning() { return "Enter the secondary password."; }
	public static string GetSecondaryUserNameWarning() { return "Enter the secondary user name."; }
	public static string GetSnapshotDialogMessage() { return "Select a snapshot."; }
	public static string GetSslConnectionTooltip() { return "Use an SSL connection"; }
	public static string GetStrErrorDuringDBShrinking() { return "Error while shrinking the database."; }
	public static string GetStrJobHistoryNoData() { return "No data"; }
	public static string GetStrJobHistoryOther() { return "Other"; }
	public static string GetStr_ADSS_No_Access() { return "No access to the snapshot store."; }
	public static string GetStr_Alert() { return "Alert"; }
	public static string GetStr_Already_running() { return "Already running."; }
	public static string GetStr_CouldNotCreateTask() { return "Could not create the scheduled task."; }
	public static string GetStr_FN_IncompliteEMail() { return "Enter the SMTP server and port."; }
	public static string GetStr_FN_IncompliteEMail_Recipients() { return "Enter at least one recipient."; }
	public static string GetStr_FN_No_Collector_Name() { return "Enter the domain name."; }
	public static string GetStr_FN_Save_Location_Is_Absent() { return "Enter the save location."; }
	public static string GetStr_FN_save_browse_1() { return "Select the save folder"; }
	public static string GetStr_Get_Account() { return "Enter the account"; }
	public static string GetStr_Hint() { return "Hint"; }
	public static string GetStr_Hint_FNClick() { return "Click for help"; }
	public static string GetStr_Mes_Caption() { return "Security"; }
	public static string GetStr_Mes_Error() { return "Error"; }
	public static string GetStr_Mes_Title() { return "Security"; }
	/// <summary>
	/// A token set off by percent signs, not a {0} slot: string.Format leaves it unchanged, so
	/// filling it in takes a plain text replacement of the whole token.
	/// </summary>
	public static string GetStr_MonthString() { return "%Month%"; }
	public static string GetStr_Msg_FirstCollecting() { return "First collection: no changes to report yet."; }
	public static string GetStr_Msg_SaveReport() { return "Save the report?"; }
	public static string GetStr_SmtpPortNotNumber() { return "The SMTP port is not a number."; }
	public static string GetStr_TaskCreatedWithWarning() { return "The task was created with a warning."; }
	public static string GetStr_TermService() { return "Terminal service"; }
	public static string GetStr_UpgradeNcrGotInvalevConfigFile() { return "The configuration file is invalid."; }
	public static string GetStr_Warning_Title() { return "Warning"; }
	public static string GetText() { return "Text"; }
	public static string GetTitle() { return "Security"; }
	public static string GetTombstoneRestoreFailMessage() { return "The deleted object could not be restored."; }
	public static string GetTrialLimitationMessage() { return "This feature is available in the full edition."; }
	public static string GetTrialLimitationTitle() { return "Free edition"; }
	public static string GetWarningTitle() { return "Warning"; }
	public static string HelpTag() { return "Help"; }
	public static string InformationTitle() { return "Information"; }
	public static string InvalidAccount() { return "Invalid account."; }
	public static string LinkFailed() { return "Link failed."; }
	public static string LocationsAlreadyLinked() { return "The locations are already linked."; }
	public static string LocationsLinked() { return "The locations were linked."; }
	public static string MessageFroMonthsToSave() { return "Enter the number of months to keep."; }
	public static string NoSuchObject() { return "No such object."; }
	public static string NotAccessible() { return "Not accessible."; }
	public static string PendingUpdateStatus() { return "Update pending"; }
	public static string PolicyAssignFailed() { return "Policy assignment failed."; }
	public static string PolicyAssigned() { return "Policy assigned."; }
	public static string PolicyCheckPassed() { return "Policy check passed."; }
	public static string ProceedQuestion() { return "Proceed?"; }
	public static string ProductCaption() { return "Security"; }
	public static string ReadyStatus() { return "Ready"; }
	public static string ReportCompleted() { return "Report completed."; }
	public static string ReportFailed() { return "Report failed."; }
	public static string ReportTitle() { return "Report"; }
	public static string SaveSnapshotFailed() { return "Saving the snapshot failed."; }
	public static string SnapshotOrderError() { return "The first snapshot must be older than the second."; }
	public static string SnapshotOrderHint() { return "Pick the older snapshot first."; }
	public static string UserSettingsProcess() { return "Processing user settings..."; }
	public static string UserSettingsProcessed() { return "User settings processed."; }
	public static string WaitingSomeTime() { return "Waiting..."; }
	public static string WarningCaption() { return "Warning"; }
	public static Icon bdc() { return BlankIcon(); }
	/// <summary>
	/// Draws a bitmap from a new copy of the blank icon, so this member returns an Image where bdc
	/// returns an Icon.
	/// </summary>
	public static Image bdh() { return BlankIcon().ToBitmap(); }
	/// <summary>
	/// From here to bmu each member returns its own name as its text, so the literal must stay
	/// equal to the name. A member renamed without its literal, or the other way round, returns a
	/// key that no longer matches the name.
	/// </summary>
	public static string bdk() { return "bdk"; }
	public static string bdv() { return "bdv"; }
	public static string bet() { return "bet"; }
	public static string beu() { return "beu"; }
	public static string bev() { return "bev"; }
	public static string bex() { return "bex"; }
	public static string bey() { return "bey"; }
	public static string bez() { return "bez"; }
	public static string bfc() { return "bfc"; }
	public static string bfh() { return "bfh"; }
	public static string bfk() { return "bfk"; }
	public static string bft() { return "bft"; }
	public static string bfz() { return "bfz"; }
	public static string bge() { return "bge"; }
	public static string bgk() { return "bgk"; }
	public static string bgm() { return "bgm"; }
	public static string bgo() { return "bgo"; }
	public static string bgq() { return "bgq"; }
	public static string bhb() { return "bhb"; }
	public static string bhd() { return "bhd"; }
	public static string bhe() { return "bhe"; }
	public static string bhf() { return "bhf"; }
	public static string bhg() { return "bhg"; }
	public static string bhn() { return "bhn"; }
	public static string bhz() { return "bhz"; }
	public static string bia() { return "bia"; }
	public static string bic() { return "bic"; }
	public static string bid() { return "bid"; }
	public static string bie() { return "bie"; }
	public static string bif() { return "bif"; }
	public static string big() { return "big"; }
	public static string bih() { return "bih"; }
	public static string bii() { return "bii"; }
	public static string bij() { return "bij"; }
	public static string bik() { return "bik"; }
	public static string bil() { return "bil"; }
	public static string bin() { return "bin"; }
	public static string bio() { return "bio"; }
	public static string bip() { return "bip"; }
	public static string biq() { return "biq"; }
	public static string bir() { return "bir"; }
	public static string biu() { return "biu"; }
	public static string biv() { return "biv"; }
	public static string biw() { return "biw"; }
	public static string bix() { return "bix"; }
	public static string biy() { return "biy"; }
	public static string biz() { return "biz"; }
	public static string bja() { return "bja"; }
	public static string bjb() { return "bjb"; }
	public static string bjc() { return "bjc"; }
	public static string bjd() { return "bjd"; }
	public static string bje() { return "bje"; }
	public static string bji() { return "bji"; }
	public static string bjn() { return "bjn"; }
	public static string bjs() { return "bjs"; }
	public static string bka() { return "bka"; }
	public static string bkf() { return "bkf"; }
	public static string bkm() { return "bkm"; }
	public static string bkn() { return "bkn"; }
	public static string bkp() { return "bkp"; }
	public static string bkr() { return "bkr"; }
	public static string bks() { return "bks"; }
	public static string bkt() { return "bkt"; }
	public static string bku() { return "bku"; }
	public static string blg() { return "blg"; }
	public static string blh() { return "blh"; }
	public static string bli() { return "bli"; }
	public static string blo() { return "blo"; }
	public static string blt() { return "blt"; }
	public static string bma() { return "bma"; }
	public static string bmc() { return "bmc"; }
	public static string bmm() { return "bmm"; }
	public static string bmr() { return "bmr"; }
	public static string bms() { return "bms"; }
	public static string bmu() { return "bmu"; }
	/// <summary>
	/// GetStr_InvalidPathChars and GetStr_PathNotFull each put their one argument after the colon,
	/// so the text ends with the character or path passed.
	/// </summary>
	public static string GetStr_InvalidPathChars() { return "The path holds a character that is not allowed: {0}"; }
	public static string GetStr_PathNotFull() { return "Enter a full path: {0}"; }
	public static string GetStr_InvalidMailAddress() { return "Not a mail address: {0}"; }
	public static string GetStr_MailAddressMissing() { return "Enter a mail address."; }
	public static string GetStr_ImplicitSslNotSupported() { return "Implicit SSL is not supported; use SSL without it."; }
	/// <summary>
	/// Four slots in this order: what sends, the server, the port, the time. "the task",
	/// "mail.example.com", 587 and "noon" give "Test mail of the task, sent through
	/// mail.example.com:587 at noon.".
	/// </summary>
	public static string GetStr_TestMailBody() { return "Test mail of {0}, sent through {1}:{2} at {3}."; }
	public static string GetStr_TestMailSent() { return "Test mail sent to {0}."; }
	/// <summary>
	/// Two slots: the recipient first, then the failure text after the colon.
	/// </summary>
	public static string GetStr_TestMailFailed() { return "The test mail to {0} was not sent: {1}"; }
	public static string GetStr_TaskAccountHint() { return "The scheduled task runs under this account."; }
	public static string GetStr_DBSettingMissing() { return "Enter the SQL server, the database and, without the task's account, the user."; }
	public static string GetStr_NoTaskToRun() { return "No task is set up yet: save the settings first."; }
	public static string GetStr_RunFailed() { return "The task could not start: {0}"; }
	/// <summary>
	/// The second slot follows the first sentence after a space, so an empty second argument leaves
	/// a trailing space. "example.org" and "" give a text that ends "unreported. ".
	/// </summary>
	public static string GetStr_AuditNotEnabled() { return "Audit is not on for the domain {0}; changes may go unreported. {1}"; }
	public static string GetStr_NoSnapshotsNoTask() { return "Two snapshots are needed to compare: set up and schedule the task first."; }
	/// <summary>
	/// Two slots: the task's name, then when it runs. With "Nightly" and "every day" the text ends
	/// "the task Nightly takes them every day.".
	/// </summary>
	public static string GetStr_NoSnapshotsYet() { return "Two snapshots are needed to compare; the task {0} takes them {1}."; }
	public static string GetStr_NoLicense() { return "No valid licence is installed for {0}: the free edition reports."; }
	/// <summary>
	/// The slots are out of order: {2} is the licensed count and {1} the count found, so the
	/// arguments go as name, count found, licensed count. "Audit", 120 and 100 give "The licence of
	/// Audit covers 100 enabled accounts; the domains have 120.".
	/// </summary>
	public static string GetStr_LicenseCountExceeded() { return "The licence of {0} covers {2} enabled accounts; the domains have {1}."; }
	/// <summary>
	/// Three slots: the database, the version it has, the version needed. "Audit", 3 and 4 give
	/// "The database Audit is of version 3; this program needs version 4." followed by the last
	/// sentence.
	/// </summary>
	public static string GetStr_DBVersionMismatch() { return "The database {0} is of version {1}; this program needs version {2}. Set the database up again."; }
}
