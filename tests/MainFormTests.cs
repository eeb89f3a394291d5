/*
 * Tests the configuration dialog and the task options dialog by calling their private handlers and
 * reading their private controls through reflection. The first test presses OK repeatedly, filling
 * in one setting between presses, and collects each message shown through AnswerDialogs from
 * TaskStoreTest. Once the form is complete, it checks that the task was stored and that a job was
 * scheduled to run its file. The second test opens the options form twice, closing it with a
 * different button each time, to see which button keeps the reporting time.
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

/// <summary>
/// The configuration dialog through its own code (needs a display). MainForm holds a named mutex
/// for its lifetime and a second one exits the process, so one test makes the only MainForm.
/// </summary>
public class MainFormTests : TaskStoreTest
{
	/// <summary>
	/// Reads a private instance field of MainForm by name. If the name is wrong, GetField returns
	/// null and the GetValue call throws a NullReferenceException.
	/// </summary>
	static T Get<T>(MainForm form, string field)
	{
		return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	[Fact]
	public void OkShowsTheFirstMissingSettingThenStoresAndSchedulesTheTask()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = Path.Combine(Path.Combine(dir, "save"), MessageText.GetStr_MonthString());
		task.bTaskScheduled = true;
		task.strSmtpUser = "reports@test.local";
		List<string> shown = new List<string>();
		using (MainForm form = new MainForm(task))
		using (Timer timer = AnswerDialogs(form, shown))
		{
			MethodInfo ok = typeof(MainForm).GetMethod("BtnOK_Click", BindingFlags.NonPublic | BindingFlags.Instance);
			Assert.Equal(Path.Combine(dir, "save") + "/", Get<TextBox>(form, "m_tbSavePath").Text);

			// Each missing setting in Test_Form_Save's order shows its message; nothing is stored.
			Get<TextBox>(form, "m_tbSavePath").Text = "";
			// The save box was cleared just before this loop. The four presses are made with: the
			// domain empty, then the domain filled, then the SMTP server set, then the admin
			// addresses set. The fourth press therefore stops at the missing save location, which
			// gives the four messages asserted below in that order.
			foreach (string[] step in new[] { new[] { "m_tbADDomain", "" }, new[] { "m_tbADDomain", "test.local" },
				new[] { "m_tbSMTPServer", "127.0.0.1" }, new[] { "m_tbAdminEmail", "a@test.local; b@test.local" } })
			{
				Get<TextBox>(form, step[0]).Text = step[1];
				ok.Invoke(form, new object[] { null, EventArgs.Empty });
			}
			Assert.Equal(new[] { MessageText.GetStr_UpgradeNcrGotInvalevConfigFile(), MessageText.GetStr_FN_IncompliteEMail(),
				MessageText.GetStr_FN_IncompliteEMail_Recipients(), MessageText.GetStr_FN_Save_Location_Is_Absent() }, shown.GetRange(0, 4));
			// None of the rejected presses may have written a task.
			Assert.Empty(TaskInfoXMLManager.GetTaskNames());

			// With the save path restored, validation passes and OK goes on to open the credential
			// form, whose type name the dialog timer records.
			Get<TextBox>(form, "m_tbSavePath").Text = Path.Combine(dir, "save") + "/";
			ok.Invoke(form, new object[] { null, EventArgs.Empty });
			Assert.Contains(typeof(CredentialForm).Name, shown);
		}

		CTaskInfo stored = Program.GetTaskInfo("test.local");
		Assert.Equal(task.strSavePath, stored.strSavePath);
		// The single "a; b" entry is split into two addresses with the spaces trimmed.
		Assert.Equal(new object[] { "a@test.local", "b@test.local" }, stored.lstAdminAddrs.ToArray());
		// The scheduled job is opened by its fixed name, and its parameters must name the stored
		// task file.
		Task job = new ScheduledTasks().OpenTask(CScheduledTaskMaster.GetJobName());
		Assert.Equal(CmdLineParser.GetTaskFile(job.Parameters), TaskInfoXMLManager.GetTaskFilePath("test.local"));
		Assert.Equal(new object[] { @"TEST\runner", true }, new object[] { job.AccountName, job.Enabled });
	}

	[Fact]
	public void OptionsTakeTheReportTimeOnOkButNotOnCancel()
	{
		CTaskInfo task = new CTaskInfo();
		task.dReportingTime = 90;
		// Both passes share one task. Cancel (button2) runs first, so the 90 is still in place for
		// OK (button1) to overwrite with the picker's default time. In the reverse order, the
		// cancel check would find the default instead of 90.
		foreach (string button in new[] { "button2", "button1" })
			using (TaskSettingsForm form = new TaskSettingsForm(null, task))
			{
				form.Show();
				// The free edition shows the default time; the user leaves the picker, then closes.
				BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
				((Control)typeof(TaskSettingsForm).GetField("TimeOfDayDateTimePicker", flags).GetValue(form)).Focus();
				((Control)typeof(TaskSettingsForm).GetField("checkBoxUseAuth", flags).GetValue(form)).Focus();
				((Button)typeof(TaskSettingsForm).GetField(button, flags).GetValue(form)).PerformClick();
				Assert.Equal(button == "button2" ? 90 : new CTaskInfo().dReportingTime, task.dReportingTime);
			}
	}
}
