using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using ADCRLib.EllaVanRegistry;

namespace EllaVanLib.TaskScheduler
{
	/// <summary>
	/// The program's scheduled task (the job): its name, kept in the registry once the task is set
	/// up, and the task in the scheduler that starts the collection run with the task's command line.
	/// </summary>
	public static class CScheduledTaskMaster
	{
		public const string JobNameValue = "JobName";
		/// <summary>Repetition of the full edition's task within the day, in minutes.</summary>
		public const int FullEditionIntervalMinutes = 10;

		private static string jobName;

		/// <summary>
		/// The free edition's task runs once a day at the report time, always; the full edition's
		/// new task repeats through the day, and an existing one keeps its triggers.
		/// </summary>
		public static bool bSetTriggerForNCRMTasks = true;

		/// <summary>The job's name: the one set, else the one kept from the last set-up; empty when none.</summary>
		public static string GetJobName()
		{
			if (!string.IsNullOrEmpty(jobName))
				return jobName;
			return RegistryMethods.GetRegistryKey(string.Empty, string.Empty, JobNameValue);
		}

		public static void SetJobName(string name)
		{
			jobName = name;
		}

		/// <summary>The job exists in the scheduler.</summary>
		public static bool IsCreated
		{
			get { return new ScheduledTasks().OpenTask(GetJobName()) != null; }
		}

		/// <summary>The job is enabled (its triggers start it); false when it does not exist.</summary>
		public static bool GetTaskScheduledStatus()
		{
			Task task = new ScheduledTasks().OpenTask(GetJobName());
			return task != null && task.Enabled;
		}

		/// <summary>The job's triggers; none when it does not exist.</summary>
		public static Trigger[] GetTaskTriggersList()
		{
			Task task = new ScheduledTasks().OpenTask(GetJobName());
			return task == null ? new Trigger[0] : task.Triggers.ToArray();
		}

		/// <summary>
		/// Creates or updates the job: this program with the collection command line, under the
		/// account, enabled when scheduled. The report time comes from the task that the command
		/// line names. On failure errorText tells why and false is returned.
		/// </summary>
		public static bool SetScheduledTaskInfo(string cmdLine, bool scheduled, string userName, string password, ref string errorText)
		{
			try
			{
				string name = GetJobName();
				if (string.IsNullOrEmpty(name))
				{
					errorText = "No task name is set.";
					return false;
				}
				ScheduledTasks scheduler = new ScheduledTasks();
				Task task = scheduler.OpenTask(name);
				bool isNew = task == null;
				if (isNew)
					task = scheduler.CreateTask(name);

				Assembly program = Assembly.GetEntryAssembly() ?? typeof(CScheduledTaskMaster).Assembly;
				task.ApplicationName = program.Location;
				task.WorkingDirectory = Path.GetDirectoryName(program.Location);
				task.Parameters = cmdLine;
				task.Enabled = scheduled;
				task.SetAccountInformation(userName, password);

				if (bSetTriggerForNCRMTasks || isNew || task.Triggers.Count == 0)
				{
					int minutes = (int)GetReportingMinutes(cmdLine);
					Trigger trigger = new Trigger(minutes / 60 % 24, minutes % 60);
					if (!bSetTriggerForNCRMTasks)
					{
						trigger.IntervalMinutes = FullEditionIntervalMinutes;
						trigger.DurationMinutes = 24 * 60;
					}
					task.Triggers.Clear();
					task.Triggers.Add(trigger);
				}
				task.Save();
				RegistryMethods.SetRegistryKey(string.Empty, string.Empty, JobNameValue, name);
				return true;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Scheduled task not set: {0}", ex);
				errorText = ex.Message;
				return false;
			}
		}

		/// <summary>The report time (minutes after midnight) of the task a command line names; 0 when no such task file exists (an unreadable one throws).</summary>
		private static double GetReportingMinutes(string cmdLine)
		{
			string taskFile = CmdLineParser.GetTaskFile(cmdLine);
			if (taskFile == null || !File.Exists(taskFile))
				return 0;
			CTaskInfo taskInfo = null;
			new TaskInfoXMLManager().LoadTaskInfo(taskFile, ref taskInfo);
			return taskInfo.dReportingTime;
		}

		/// <summary>
		/// Why snapshots cannot be compared yet: two are needed, and the job takes them (when it is
		/// set up and enabled, at its first trigger's time).
		/// </summary>
		public static string GetReportWarningNoSnapshots()
		{
			Task task = new ScheduledTasks().OpenTask(GetJobName());
			if (task == null || !task.Enabled)
				return MessageText.GetStr_NoSnapshotsNoTask();
			string when = task.Triggers.Count > 0 ? task.Triggers[0].ToString() : string.Empty;
			return string.Format(MessageText.GetStr_NoSnapshotsYet(), task.Name, when);
		}

		/// <summary>
		/// Shows the job's settings (program, command line, account, triggers) and lets it be
		/// enabled or disabled and its daily time changed; false when there is no job to show.
		/// </summary>
		public static bool ShowPages()
		{
			ScheduledTasks scheduler = new ScheduledTasks();
			Task task = scheduler.OpenTask(GetJobName());
			if (task == null)
				return false;
			using (System.Windows.Forms.Form pages = new System.Windows.Forms.Form())
			{
				pages.Text = task.Name;
				pages.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
				pages.MaximizeBox = pages.MinimizeBox = pages.ShowInTaskbar = false;
				pages.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				pages.ClientSize = new System.Drawing.Size(420, 200);
				System.Windows.Forms.TextBox details = new System.Windows.Forms.TextBox();
				details.Multiline = details.ReadOnly = true;
				details.SetBounds(12, 12, 396, 100);
				details.Text = string.Format("Program: {0}\r\nCommand line: {1}\r\nAccount: {2}\r\nTriggers: {3}",
					task.ApplicationName, task.Parameters, task.AccountName, string.Join("; ", task.Triggers.ConvertAll(t => t.ToString()).ToArray()));
				System.Windows.Forms.CheckBox enabled = new System.Windows.Forms.CheckBox();
				enabled.Text = "Enabled";
				enabled.Checked = task.Enabled;
				enabled.SetBounds(12, 120, 150, 20);
				System.Windows.Forms.DateTimePicker time = new System.Windows.Forms.DateTimePicker();
				time.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
				time.CustomFormat = ResourceEx.STR_TIME_TASK_FORMAT;
				time.ShowUpDown = true;
				time.Enabled = task.Triggers.Count > 0;
				if (time.Enabled)
					time.Value = DateTime.Today.AddHours(task.Triggers[0].StartHour).AddMinutes(task.Triggers[0].StartMinute);
				time.SetBounds(170, 118, 100, 20);
				System.Windows.Forms.Button ok = new System.Windows.Forms.Button();
				ok.Text = ResourceEx.STR_BTN_OK;
				ok.DialogResult = System.Windows.Forms.DialogResult.OK;
				ok.SetBounds(252, 165, 75, 23);
				System.Windows.Forms.Button cancel = new System.Windows.Forms.Button();
				cancel.Text = ResourceEx.STR_BTN_CANCEL;
				cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				cancel.SetBounds(333, 165, 75, 23);
				pages.Controls.AddRange(new System.Windows.Forms.Control[] { details, enabled, time, ok, cancel });
				pages.AcceptButton = ok;
				pages.CancelButton = cancel;
				if (pages.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					task.Enabled = enabled.Checked;
					if (time.Enabled)
					{
						task.Triggers[0].StartHour = time.Value.Hour;
						task.Triggers[0].StartMinute = time.Value.Minute;
					}
					task.Save();
				}
			}
			return true;
		}
	}
}
