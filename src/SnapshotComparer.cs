using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ADCRLib;
using EllaVanLib;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.GP;

/// <summary>
/// One comparison started from the snapshot comparison window, run by its progress window
/// (Progress.Do): the change report between two snapshots of a task's domain, built as the scheduled
/// collection builds it and kept as an HTML file beside the snapshots. Cancel in the progress window
/// sets Progress.doCancel, which the report generator stops at.
/// </summary>
public sealed class ComparisonTask : ProgressTask
{
	public ProgressBarF Progress = new ProgressBarF();

	public CTaskInfo TaskInfo;
	public string OldSnapshot = string.Empty;
	public string NewSnapshot = string.Empty;

	/// <summary>The report file; empty until the report is written.</summary>
	public string ReportPath = string.Empty;

	public override void Run()
	{
		ChangeReportGenerator generator = new ChangeReportGenerator();
		generator.ProgressBar = Progress;
		ADChanges adChanges = null;
		GPChanges gpChanges = null;
		ADChanges exchangeChanges = null;
		string gpReport = string.Empty;
		string outputPath = string.Empty;
		// The new snapshot's error file is the data file, as in the collection run.
		string report = generator.BuildReport(OldSnapshot, NewSnapshot, ADSnapshot.GetErrorFileName(NewSnapshot), string.Empty, string.Empty,
			ref outputPath, TaskInfo.strDomainName, ref adChanges, ref gpChanges, ref exchangeChanges, ref gpReport, true, string.Empty);
		if (string.IsNullOrEmpty(report) || Progress.doCancel)
			return;

		string reportPath = Path.Combine(Path.GetDirectoryName(NewSnapshot), string.Format("Comparison {0}-{1}.html",
			ADSnapshot.GetTimeStampFile(OldSnapshot), ADSnapshot.GetTimeStampFile(NewSnapshot)));
		File.WriteAllText(reportPath, report);
		ReportPath = reportPath;
	}

	/// <summary>The comparison threw or wrote no report (a cancelled one writes none).</summary>
	public bool Failed()
	{
		return Error != null || ReportPath.Length == 0;
	}
}

/// <summary>Compares two snapshots of a task in a progress window and opens the report.</summary>
public static class SnapshotComparer
{
	/// <summary>
	/// Compares the snapshots taken at snapshots[firstIndex] and snapshots[secondIndex] (UTC times
	/// from ADSnapshot.GetAvailableSnapshots) of the task's domain. The outcome is left in task:
	/// its report file, or its Error.
	/// </summary>
	public static void Compare(ComparisonTask task, int firstIndex, int secondIndex, List<DateTime> snapshots, CTaskInfo taskInfo)
	{
		string folder = ADSnapshot.GetDataPath(taskInfo.strSavePath, taskInfo.strDomainName);
		task.TaskInfo = taskInfo;
		task.OldSnapshot = Path.Combine(folder, ADSnapshot.ConstructFileName(snapshots[firstIndex]));
		task.NewSnapshot = Path.Combine(folder, ADSnapshot.ConstructFileName(snapshots[secondIndex]));
		Trace.TraceInformation("Comparing snapshots '{0}' and '{1}'.", task.OldSnapshot, task.NewSnapshot);

		// The report generator reads the task's settings from the current task.
		Program.CurrentTaskInfo = taskInfo;
		task.Progress.Text = MessageText.ProductCaption();
		task.Progress.TopMost = taskInfo.bTopmost;
		task.Progress.Do(task);

		if (task.Error != null)
		{
			Trace.TraceError("Snapshot comparison failed: {0}", task.Error);
			return;
		}
		if (task.Failed())
			return;

		Trace.TraceInformation("Comparison report written to '{0}'.", task.ReportPath);
		try
		{
			Process.Start(task.ReportPath);
		}
		catch (Exception e)
		{
			Trace.TraceInformation("The report '{0}' could not be opened: {1}", task.ReportPath, e.Message);
		}
	}
}
