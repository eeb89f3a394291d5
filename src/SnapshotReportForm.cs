using System;
using sessioninterfaces;

/// <summary>
/// Settings of the interactive snapshot report that the report generator reads: which report
/// kind is shown, whether the report runs without dialogs (exported, its progress going to shared
/// memory) and the period it is limited to (DateTime.MinValue: not limited).
/// </summary>
internal static class SnapshotReportForm
{
	public enum ReportType
	{
		ActiveDirectory,
		GroupPolicy,
		Exchange
	}

	public static eSessionProvider currentProvider = eSessionProvider.spAdcr;
	public static ReportType selectedReportType = ReportType.ActiveDirectory;
	public static bool suppressDialogs;
	public static DateTime overrideFromDate = DateTime.MinValue;
	public static DateTime overrideToDate = DateTime.MinValue;
}
