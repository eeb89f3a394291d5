// Stand-in for the Windows Task Scheduler. Each task is kept as an XML file (name, program,
// command line, account, enabled, triggers) in $SECURITY_SCHEDULER_DIR (default: the user's
// application data, Security/TaskScheduler). Triggers fire nothing; Task.Run starts the task's
// command line now. Passwords are not kept.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace EllaVanLib.TaskScheduler
{
	/// <summary>The tasks of the scheduler: a folder of task files.</summary>
	public class ScheduledTasks
	{
		public const string FolderVariable = "SECURITY_SCHEDULER_DIR";
		public const string TaskFileExtension = ".task";

		/// <summary>The scheduler's folder; made when missing.</summary>
		public static string GetFolder()
		{
			string folder = Environment.GetEnvironmentVariable(FolderVariable);
			if (string.IsNullOrEmpty(folder))
				folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MessageText.ProductCaption()), "TaskScheduler");
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>The file of a task: its name with the characters a file name cannot hold escaped.</summary>
		public static string GetTaskFile(string name)
		{
			return Path.Combine(GetFolder(), Uri.EscapeDataString(name) + TaskFileExtension);
		}

		/// <summary>A stored task; null when there is none of that name.</summary>
		public Task OpenTask(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			string file = GetTaskFile(name);
			return File.Exists(file) ? Task.Load(file) : null;
		}

		/// <summary>A new task of that name, stored at its first Save; throws when the name is taken.</summary>
		public Task CreateTask(string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("A task needs a name.");
			if (File.Exists(GetTaskFile(name)))
				throw new ArgumentException("A task of this name exists: " + name);
			Task task = new Task();
			task.Name = name;
			return task;
		}

		/// <summary>Removes a task; false when there was none of that name.</summary>
		public bool DeleteTask(string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;
			string file = GetTaskFile(name);
			if (!File.Exists(file))
				return false;
			File.Delete(file);
			return true;
		}
	}

	/// <summary>A task: the program it starts, with which command line, under which account, when.</summary>
	public class Task
	{
		public string Name = string.Empty;
		public string ApplicationName = string.Empty;
		public string Parameters = string.Empty;
		public string WorkingDirectory = string.Empty;
		public string AccountName = string.Empty;
		/// <summary>A disabled task is kept but its triggers do not start it.</summary>
		public bool Enabled = true;
		public List<Trigger> Triggers = new List<Trigger>();

		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Task));

		internal static Task Load(string file)
		{
			using (FileStream stream = File.OpenRead(file))
			{
				return (Task)serializer.Deserialize(stream);
			}
		}

		/// <summary>The account the task runs under; the stand-in keeps no password.</summary>
		public void SetAccountInformation(string accountName, string password)
		{
			AccountName = accountName ?? string.Empty;
		}

		/// <summary>Stores the task under its name.</summary>
		public void Save()
		{
			using (FileStream stream = File.Create(ScheduledTasks.GetTaskFile(Name)))
			{
				serializer.Serialize(stream, this);
			}
		}

		/// <summary>Stores the task under a new name, which it keeps; the task under the old name stays.</summary>
		public void Save(string newName)
		{
			Name = newName;
			Save();
		}

		/// <summary>Starts the task's command line now (a .NET program under Mono where Mono runs); returns the process.</summary>
		public Process Run()
		{
			ProcessStartInfo start = new ProcessStartInfo();
			bool mono = Type.GetType("Mono.Runtime") != null && ApplicationName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
			start.FileName = mono ? "mono" : ApplicationName;
			start.Arguments = mono ? "\"" + ApplicationName + "\" " + Parameters : Parameters;
			start.UseShellExecute = false;
			if (!string.IsNullOrEmpty(WorkingDirectory))
				start.WorkingDirectory = WorkingDirectory;
			Trace.TraceInformation("Task {0} runs: {1} {2}", Name, start.FileName, start.Arguments);
			return Process.Start(start);
		}
	}

	/// <summary>When a task starts: daily at a time of day, optionally repeated every IntervalMinutes for DurationMinutes.</summary>
	public class Trigger
	{
		public int StartHour;
		public int StartMinute;
		public short DaysInterval = 1;
		/// <summary>Repetition within the day; 0 runs once at the start time.</summary>
		public int IntervalMinutes;
		public int DurationMinutes;

		public Trigger()
		{
		}

		/// <summary>A daily trigger at the time of day.</summary>
		public Trigger(int hour, int minute)
		{
			StartHour = hour;
			StartMinute = minute;
		}

		public override string ToString()
		{
			string text = string.Format("every {0} day(s) at {1:00}:{2:00}", DaysInterval, StartHour, StartMinute);
			if (IntervalMinutes > 0)
				text += string.Format(", then every {0} minutes for {1} minutes", IntervalMinutes, DurationMinutes);
			return text;
		}
	}
}
