using System;
using System.IO;
using ADCRLib.ConfigFileEngine;

namespace ADCRLib
{
	/// <summary>
	/// The command line of a task's scheduled run: one argument, the task switch (a hidden
	/// four-character key) followed by the path of the task's file. ReportCoordinator.LoadTaskInfo
	/// cuts the switch off and reads the task from that file.
	/// </summary>
	public static class CmdLineParser
	{
		/// <summary>Separates the addresses of a recipient list and the words of an argument list.</summary>
		public const string SEPARATOR = ";";

		/// <summary>The switch that starts a collection argument.</summary>
		public static string TaskSwitch
		{
			get { return StringTable.bzt(638489019); }
		}

		/// <summary>
		/// Saves the task to its domain's file, so that the run reads these settings, and returns the
		/// run's command line for it (quoted, since the path may hold spaces).
		/// </summary>
		public static string GenerateCmdLine(CTaskInfo taskInfo)
		{
			string taskFile = TaskInfoXMLManager.GetTaskFilePath(taskInfo.strDomainName);
			new TaskInfoXMLManager().SaveTaskInfo(taskFile, taskInfo);
			return "\"" + TaskSwitch + taskFile + "\"";
		}

		/// <summary>
		/// The task file that a collection argument (or a command line of one argument) names;
		/// null when it is no collection argument.
		/// </summary>
		public static string GetTaskFile(string argument)
		{
			if (argument == null)
				return null;
			string arg = argument.Trim();
			if (arg.Length >= 2 && arg[0] == '"' && arg[arg.Length - 1] == '"')
				arg = arg.Substring(1, arg.Length - 2);
			if (arg.Length <= TaskSwitch.Length || arg.IndexOf(TaskSwitch, StringComparison.Ordinal) != 0)
				return null;
			return arg.Substring(TaskSwitch.Length);
		}
	}
}
