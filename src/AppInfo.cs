/// <summary>
/// Texts of the restore wizard. Members return the short plain text their name says, except
/// GetWizardTitle, which stands for a hidden text and returns its key.
/// </summary>
public static class AppInfo
{
	public static string GetObjectUnavailableText() { return "There are no changes to roll back."; }
	public static string GetRestoreDoneDetailsText() { return "Click Next to see the changes."; }
	public static string GetRestoreDoneText() { return "The list of changes is ready."; }
	public static string GetRestoreFromDatabaseText() { return "Restore from snapshots"; }
	public static string GetRestoreFromTombstoneText() { return "Restore deleted objects"; }
	public static string GetRestoreProgressText() { return "Building the list of changes..."; }
	public static string GetRestoreToLatestText() { return "Restore to a chosen snapshot"; }
	public static string GetScheduleFormat() { return "Changes from {0} to {1}"; }
	public static string GetWizardTitle() { return "cuh"; }
}
