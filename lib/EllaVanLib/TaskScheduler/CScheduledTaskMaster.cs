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
		public static bool GetTaskSheduledStatus()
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

		/// <summary>The report time (minutes after midnight) of the task a command line names; 0 when it cannot be read.</summary>
		private static double GetReportingMinutes(string cmdLine)
		{
			string taskFile = CmdLineParser.GetTaskFile(cmdLine);
			if (taskFile == null || !File.Exists(taskFile))
				return 0;
			CTaskInfo taskInfo = null;
			new TaskInfoXMLManager().LoadTaskInfo(taskFile, ref taskInfo);
			return taskInfo.dReportingTime;
		}
	}
}
