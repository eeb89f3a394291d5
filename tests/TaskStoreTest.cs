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

// The test classes share the directory stand-in and the process's settings: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Tests of the stored task: they set the task folders for the process, so they run alone.</summary>
[CollectionDefinition("TaskStore")]
public class TaskStoreCollection
{
}

/// <summary>Gives each test its own task folder, Task Scheduler folder and registry key, removed afterwards.</summary>
[Collection("TaskStore")]
public abstract class TaskStoreTest : IDisposable
{
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));
	readonly string registryKey = @"Software\SecurityTests\" + Guid.NewGuid().ToString("N");

	protected TaskStoreTest()
	{
		Environment.SetEnvironmentVariable(TaskInfoXMLManager.TaskFolderVariable, Path.Combine(dir, "tasks"));
		Environment.SetEnvironmentVariable(ScheduledTasks.FolderVariable, Path.Combine(dir, "scheduler"));
		Environment.SetEnvironmentVariable("SECURITY_REGISTRY_KEY", registryKey);
	}

	public virtual void Dispose()
	{
		Environment.SetEnvironmentVariable(TaskInfoXMLManager.TaskFolderVariable, null);
		Environment.SetEnvironmentVariable(ScheduledTasks.FolderVariable, null);
		Environment.SetEnvironmentVariable("SECURITY_REGISTRY_KEY", null);
		Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(registryKey, false);
		if (Directory.Exists(dir))
			Directory.Delete(dir, true);
	}

	/// <summary>Closes each dialog over the window (not a progress window), noting a message box's text; gives the account.</summary>
	protected static Timer AnswerDialogs(Form main, List<string> shown)
	{
		Timer timer = new Timer { Interval = 50 };
		timer.Tick += delegate
		{
			foreach (Form dialog in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
			{
				if (dialog == main || dialog is ProgressBarF || !dialog.Visible || dialog.InvokeRequired)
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
}
