using System;
using System.Diagnostics;
using System.IO;

namespace ADCRLib.ConfigFileEngine
{
	/// <summary>
	/// Finds a domain's stored task and keeps track of the task that the configuration dialog
	/// opens on the next start (the one last saved). A stored task whose file names another
	/// domain (a file copied or renamed by hand) is brought in line with the domain it is kept for.
	/// </summary>
	public class TaskInfoUpgradeManager
	{
		/// <summary>File in the task folder that holds the domain of the task last saved.</summary>
		public const string CurrentTaskFile = "current-task.txt";

		/// <summary>
		/// The task that a collection command line names, for the given domain; it becomes the task
		/// the dialog opens next. With no stored file the domain's new task is returned.
		/// </summary>
		public CTaskInfo GetTaskInfo(string domainName, string cmdLine)
		{
			string taskFile = CmdLineParser.GetTaskFile(cmdLine);
			if (taskFile == null)
				taskFile = TaskInfoXMLManager.GetTaskFilePath(domainName);

			TaskInfoXMLManager manager = new TaskInfoXMLManager();
			CTaskInfo taskInfo = NewTask(domainName);
			if (File.Exists(taskFile))
			{
				manager.LoadTaskInfo(taskFile, ref taskInfo);
				if (!string.Equals(taskInfo.strDomainName, domainName, StringComparison.OrdinalIgnoreCase))
				{
					Trace.TraceInformation("Task file {0} held domain {1}; kept for {2}", taskFile, taskInfo.strDomainName, domainName);
					taskInfo.strDomainName = domainName;
					manager.SaveTaskInfo(taskFile, taskInfo);
				}
			}
			File.WriteAllText(Path.Combine(TaskInfoXMLManager.GetTaskFolder(), CurrentTaskFile), domainName);
			return taskInfo;
		}

		/// <summary>The stored task of a domain, or the domain's new task.</summary>
		public static CTaskInfo LoadTask(string domainName)
		{
			CTaskInfo taskInfo = NewTask(domainName);
			string taskFile = TaskInfoXMLManager.GetTaskFilePath(domainName);
			if (File.Exists(taskFile))
				new TaskInfoXMLManager().LoadTaskInfo(taskFile, ref taskInfo);
			return taskInfo;
		}

		/// <summary>
		/// The task that the configuration dialog opens: the one last saved, else the first stored
		/// one, else a new task with the defaults. A file that cannot be read gives the defaults.
		/// </summary>
		public static CTaskInfo LoadCurrentTask()
		{
			try
			{
				string current = Path.Combine(TaskInfoXMLManager.GetTaskFolder(), CurrentTaskFile);
				string domainName = File.Exists(current) ? File.ReadAllText(current).Trim() : string.Empty;
				if (domainName.Length == 0 || !File.Exists(TaskInfoXMLManager.GetTaskFilePath(domainName)))
				{
					System.Collections.Generic.List<string> names = TaskInfoXMLManager.GetTaskNames();
					domainName = names.Count > 0 ? names[0] : string.Empty;
				}
				if (domainName.Length > 0)
					return LoadTask(domainName);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Stored task could not be read: {0}", ex);
			}
			return NewTask(null);
		}

		/// <summary>A new task, for the edition in use; null keeps the machine's domain.</summary>
		private static CTaskInfo NewTask(string domainName)
		{
			CTaskInfo taskInfo = new CTaskInfo();
			taskInfo.mbFullVersion = Program.IsFullVersion;
			if (domainName != null)
				taskInfo.strDomainName = domainName;
			return taskInfo;
		}
	}
}
