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

/// <summary>Tests of the stored task: they set the task folders for the process, so they run alone.</summary>
[CollectionDefinition("TaskStore", DisableParallelization = true)]
public class TaskStoreCollection
{
}

/// <summary>
/// The configuration dialog through its own code (needs a display). MainForm holds a named mutex
/// for its lifetime and a second one exits the process, so one test makes the only MainForm.
/// </summary>
[Collection("TaskStore")]
public class MainFormTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "mainform-" + Guid.NewGuid().ToString("N"));
	readonly string registryKey = @"Software\SecurityTests\" + Guid.NewGuid().ToString("N");

	public MainFormTests()
	{
		Environment.SetEnvironmentVariable(TaskInfoXMLManager.TaskFolderVariable, Path.Combine(dir, "tasks"));
		Environment.SetEnvironmentVariable(ScheduledTasks.FolderVariable, Path.Combine(dir, "scheduler"));
		Environment.SetEnvironmentVariable("SECURITY_REGISTRY_KEY", registryKey);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable(TaskInfoXMLManager.TaskFolderVariable, null);
		Environment.SetEnvironmentVariable(ScheduledTasks.FolderVariable, null);
		Environment.SetEnvironmentVariable("SECURITY_REGISTRY_KEY", null);
		Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(registryKey, false);
		if (Directory.Exists(dir))
			Directory.Delete(dir, true);
	}

	static T Get<T>(MainForm form, string field)
	{
		return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	/// <summary>Answers every dialog that opens over the form: notes a message box's text and closes it, gives the account.</summary>
	static Timer AnswerDialogs(Form main, List<string> shown)
	{
		Timer timer = new Timer { Interval = 50 };
		timer.Tick += delegate
		{
			foreach (Form dialog in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
			{
				if (dialog == main || !dialog.Visible || dialog.InvokeRequired)
					continue;
				CredentialForm account = dialog as CredentialForm;
				if (account != null)
				{
					account.ctrlUserName.Text = @"TEST\runner";
					account.ctrlPasswd.Text = "secret";
				}
				FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				shown.Add(text != null ? (string)text.GetValue(dialog) : dialog.GetType().Name);
				dialog.DialogResult = DialogResult.OK;
			}
		};
		timer.Start();
		return timer;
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
			foreach (string[] step in new[] { new[] { "m_tbADDomain", "" }, new[] { "m_tbADDomain", "test.local" },
				new[] { "m_tbSMTPServer", "127.0.0.1" }, new[] { "m_tbAdminEmail", "a@test.local; b@test.local" } })
			{
				Get<TextBox>(form, step[0]).Text = step[1];
				ok.Invoke(form, new object[] { null, EventArgs.Empty });
			}
			Assert.Equal(new[] { MessageText.GetStr_UpgradeNcrGotInvalevConfigFile(), MessageText.GetStr_FN_IncompliteEMail(),
				MessageText.GetStr_FN_IncompliteEMail_Recipients(), MessageText.GetStr_FN_Save_Location_Is_Absent() }, shown.GetRange(0, 4));
			Assert.Empty(TaskInfoXMLManager.GetTaskNames());

			Get<TextBox>(form, "m_tbSavePath").Text = Path.Combine(dir, "save") + "/";
			ok.Invoke(form, new object[] { null, EventArgs.Empty });
			Assert.Contains(typeof(CredentialForm).Name, shown);
		}

		CTaskInfo stored = Program.GetTaskInfo("test.local");
		Assert.Equal(task.strSavePath, stored.strSavePath);
		Assert.Equal(new object[] { "a@test.local", "b@test.local" }, stored.lstAdminAddrs.ToArray());
		Task job = new ScheduledTasks().OpenTask(CScheduledTaskMaster.GetJobName());
		Assert.Equal(CmdLineParser.GetTaskFile(job.Parameters), TaskInfoXMLManager.GetTaskFilePath("test.local"));
		Assert.Equal(new object[] { @"TEST\runner", true }, new object[] { job.AccountName, job.Enabled });
	}
}
