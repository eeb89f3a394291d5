/// <summary>
/// What ADChangeApplier reports to while it rolls changes back: one result per property detail, and
/// the end of the run. SavingChangesPage is one.
/// </summary>
public interface AuditSession
{
	/// <summary>All changes are processed: hand the collected results on.</summary>
	void ApplyResults();
	/// <summary>The result of undoing one property detail of a change.</summary>
	void ReportPropertyResult(object change, object details, bool undone, string error);
}
