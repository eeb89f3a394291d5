/*
 * Drives the scheduler form and the snapshot comparison form as a user would. It clicks their
 * private buttons through reflection while a timer from the base class answers each dialog that
 * opens and records what it showed. The first test expects an empty domain to stop the save with
 * one message and no job. It then expects a filled domain to create a job with the runner account
 * and the task-file switch. The second test writes two snapshot files an hour apart, generates a
 * report from the comparison form and checks that only the object added between them appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using EllaVanLib;
using EllaVanLib.TaskScheduler;
using Xunit;

/// <summary>The scheduler window and the snapshot comparison window through their own code (needs a display).</summary>
public class SchedulerWindowsTests : TaskStoreTest
{
	public override void Dispose()
	{
		// The job name set inside a test is static, so it is cleared before the base class removes
		// the folders and the registry key.
		CScheduledTaskMaster.SetJobName(null);
		base.Dispose();
	}

	/// <summary>
	/// The name must match a private instance field of the form's own type that holds a Button;
	/// PerformClick runs its handler at once, including any modal dialog that handler opens.
	/// </summary>
	static void Click(Form form, string button)
	{
		((Button)form.GetType().GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
	}

	[Fact]
	public void SchedulerAsksForTheDomainThenSavesTheJobWithTheTasksCommandLine()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = string.Empty;
		task.strSavePath = Path.Combine(Path.Combine(dir, "save"), MessageText.GetStr_MonthString());
		task.bTaskScheduled = true;
		CScheduledTaskMaster.SetJobName("Security test job");
		List<string> shown = new List<string>();
		using (SchedulerForm form = new SchedulerForm(task))
		{
			form.Show();
			// The timer has to run before the click, because the dialogs open modally inside
			// PerformClick and their message loop is what lets the timer's ticks close them.
			Timer answers = AnswerDialogs(form, shown);
			Click(form, "btnOk");
			// With the domain empty, exactly one message box appears and no job exists yet.
			Assert.Equal(new string[] { MessageText.bft() }, shown.ToArray());
			Assert.Null(new ScheduledTasks().OpenTask("Security test job"));

			((TextBox)typeof(SchedulerForm).GetField("m_tbCTROperDomain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = "test.local";
			Click(form, "btnOk");
			answers.Stop();
		}

		Task job = new ScheduledTasks().OpenTask("Security test job");
		Assert.NotNull(job);
		Assert.True(job.Enabled);
		Assert.Equal(@"TEST\runner", job.AccountName);
		// The parameters are the task switch followed by the stored task file path for the domain,
		// wrapped in double quotes so they form one argument.
		Assert.Equal("\"" + CmdLineParser.TaskSwitch + TaskInfoXMLManager.GetTaskFilePath("test.local") + "\"", job.Parameters);
		Assert.Equal("test.local", TaskInfoUpgradeManager.LoadTask("test.local").strDomainName);
		Assert.Contains(MessageText.blh(), shown);
	}

	static void WriteSnapshot(string folder, DateTime time, params string[] dns)
	{
		string objects = string.Empty;
		foreach (string dn in dns)
			objects += "<Object dn=\"" + dn + "\" guid=\"\" class=\"device\"><Property name=\"cn\"><Value>" + dn.Substring(3, dn.IndexOf(',') - 3) + "</Value></Property></Object>";
		File.WriteAllText(Path.Combine(folder, ADSnapshot.ConstructFileName(time)), "<ADSnapshot domain=\"test.local\">" + objects + "</ADSnapshot>");
	}

	[Fact]
	public void ComparisonOfTwoSnapshotsReportsTheObjectAddedBetweenThem()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = Path.Combine(Path.Combine(dir, "save"), MessageText.GetStr_MonthString());
		CmdLineParser.GenerateCmdLine(task);
		string folder = ADSnapshot.GetDataPath(task.strSavePath, task.strDomainName);
		Directory.CreateDirectory(folder);
		DateTime time = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc);
		WriteSnapshot(folder, time, "cn=WS01,ou=Computers,dc=test,dc=local");
		WriteSnapshot(folder, time.AddHours(1), "cn=WS01,ou=Computers,dc=test,dc=local", "cn=Compare Probe,ou=Computers,dc=test,dc=local");

		List<string> shown = new List<string>();
		using (SnapshotComparisonForm form = new SnapshotComparisonForm(Program.TaskNames))
		{
			Assert.True(form.CanProceed);
			form.Show();
			Timer answers = AnswerDialogs(form, shown);
			Click(form, "generateButton");
			answers.Stop();
		}

		Assert.Equal(new string[] { MessageText.ReportCompleted() }, shown.ToArray());
		string report = Assert.Single(Directory.GetFiles(folder, "*.html"));
		// Objects are reported as domain, OU and cn joined by slashes; WS01 is in both snapshots,
		// so it must not appear.
		Assert.Contains("test.local/Computers/Compare Probe", File.ReadAllText(report));
		Assert.DoesNotContain("test.local/Computers/WS01", File.ReadAllText(report));
	}
}
