/*
 * Checks the stored task file and the scheduled job built from it, with the task folder, scheduler
 * folder and registry key redirected by the base class. It covers how the command line names the
 * saved task file and that a saved full-edition flag is dropped on loading. It also checks that
 * the task saved last opens next, and that an edited job keeps a single daily trigger at the
 * task's reporting time.
 */
using System;
using System.IO;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using EllaVanLib.TaskScheduler;
using Xunit;

/// <summary>The stored task and the scheduled task's command line (tasks in a temporary folder).</summary>
public class TaskConfigurationTests : TaskStoreTest
{
	static CTaskInfo Task(string domain, string recipient)
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = domain;
		// The space in the path puts the quoting to the test; after the round trip the path is
		// expected back ending in %Month%.
		task.strSavePath = "/tmp/reports dir/" + MessageText.GetStr_MonthString();
		task.lstAdminAddrs.Add(recipient);
		task.dReportingTime = 90;
		return task;
	}

	[Fact]
	public void CollectionArgumentNamesTheSavedTaskTheWayLoadTaskInfoCutsIt()
	{
		string cmdLine = CmdLineParser.GenerateCmdLine(Task("Test.Local", "a@test.local"));

		// The scheduler hands the quoted command line over as one argument, without the quotes.
		string arg = cmdLine.Trim('"');
		// The argument must begin with the switch string. Substring(4) then drops the first four
		// characters, and the rest must be both the file that LoadTaskInfo reads and what
		// GetTaskFile extracts from the quoted line.
		Assert.Equal(0, arg.IndexOf(StringTable.bzt(638489019)));
		CTaskInfo loaded = null;
		new TaskInfoXMLManager().LoadTaskInfo(arg.Substring(4), ref loaded);
		Assert.Equal(new object[] { "Test.Local", "/tmp/reports dir/%Month%", "a@test.local", 90.0 },
			new object[] { loaded.strDomainName, loaded.strSavePath, loaded.lstAdminAddrs[0], loaded.dReportingTime });
		Assert.Equal(arg.Substring(4), CmdLineParser.GetTaskFile(cmdLine));
		// A command line without the switch gives null.
		Assert.Null(CmdLineParser.GetTaskFile("restore"));
	}

	[Fact]
	public void TaskFileThatHoldsTheFullEditionIsLoadedAsTheLicenceRefusingIt()
	{
		CTaskInfo task = Task("test.local", "a@test.local");
		task.mbFullVersion = true;
		string file = Path.Combine(dir, "full.xml");
		new TaskInfoXMLManager().SaveTaskInfo(file, task);

		CTaskInfo loaded = null;
		new TaskInfoXMLManager().LoadTaskInfo(file, ref loaded);
		// Loading clears mbFullVersion even though it was saved as true.
		Assert.False(loaded.mbFullVersion);
	}

	[Fact]
	public void NextStartOpensTheTaskSavedLast()
	{
		foreach (string domain in new[] { "b.local", "a.local" })
			new TaskInfoUpgradeManager().GetTaskInfo(domain, CmdLineParser.GenerateCmdLine(Task(domain, "x@" + domain)));

		CTaskInfo current = TaskInfoUpgradeManager.LoadCurrentTask();
		Assert.Equal("a.local", current.strDomainName);
		Assert.Equal("x@a.local", current.lstAdminAddrs[0]);
		Assert.Equal(new[] { "a.local", "b.local" }, Program.TaskNames.ToArray());
	}

	[Fact]
	public void FreeEditionJobRunsDailyAtTheTaskReportTimeEvenAfterItWasChanged()
	{
		CTaskInfo task = Task("test.local", "a@test.local");
		CScheduledTaskMaster.bSetTriggerForNCRMTasks = true;
		CScheduledTaskMaster.SetJobName("job test.local");
		string error = string.Empty;
		Assert.True(CScheduledTaskMaster.SetScheduledTaskInfo(CmdLineParser.GenerateCmdLine(task), true, @"TEST\runner", "pw", ref error));
		// 23 * 60 + 45 = 1425 minutes, so the trigger must move to 23:45.
		task.dReportingTime = 23 * 60 + 45;
		Assert.True(CScheduledTaskMaster.SetScheduledTaskInfo(CmdLineParser.GenerateCmdLine(task), false, @"TEST\runner", "pw", ref error));

		Trigger[] triggers = new ScheduledTasks().OpenTask("job test.local").Triggers.ToArray();
		// The update replaces the trigger instead of adding one: a single trigger remains, with no
		// repetition interval.
		Assert.Equal(new object[] { 1, 23, 45, 0 }, new object[] { triggers.Length, triggers[0].StartHour, triggers[0].StartMinute, triggers[0].IntervalMinutes });
		Assert.False(CScheduledTaskMaster.GetTaskScheduledStatus());
		// The job name is also written to the registry under JobNameValue.
		Assert.Equal("job test.local", ADCRLib.EllaVanRegistry.RegistryMethods.GetRegistryKey(null, null, CScheduledTaskMaster.JobNameValue));
	}
}
