using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ADCRLib.ConfigFileEngine
{
	/// <summary>
	/// Keeps each domain's task (CTaskInfo) as an XML file in the task folder: under the user's
	/// application data, or the folder that the environment variable SECURITY_TASKS_DIR names.
	/// The scheduled task's command line names the file (CmdLineParser.GenerateCmdLine).
	/// </summary>
	public class TaskInfoXMLManager
	{
		public const string TaskFolderVariable = "SECURITY_TASKS_DIR";
		public const string TaskFileExtension = ".xml";

		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(CTaskInfo));

		/// <summary>The folder of the task files; made when missing.</summary>
		public static string GetTaskFolder()
		{
			string folder = Environment.GetEnvironmentVariable(TaskFolderVariable);
			if (string.IsNullOrEmpty(folder))
				folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MessageText.ProductCaption()), "Tasks");
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>The file of a domain's task: the encoded domain name in the task folder.</summary>
		public static string GetTaskFilePath(string domainName)
		{
			return Path.Combine(GetTaskFolder(), sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(domainName) + TaskFileExtension);
		}

		/// <summary>The domains of the stored tasks, in name order.</summary>
		public static List<string> GetTaskNames()
		{
			List<string> names = new List<string>();
			foreach (string file in Directory.GetFiles(GetTaskFolder(), "*" + TaskFileExtension))
				names.Add(sessioninterfaces.Shared_Methods.ConvertEncodedToNormalManObjName(Path.GetFileNameWithoutExtension(file)));
			names.Sort(StringComparer.OrdinalIgnoreCase);
			return names;
		}

		/// <summary>Reads the task kept in taskFile into taskInfo; its edition is the licence's, not the file's. Throws when the file is missing or not a task.</summary>
		public void LoadTaskInfo(string taskFile, ref CTaskInfo taskInfo)
		{
			using (FileStream stream = File.OpenRead(taskFile))
			{
				taskInfo = (CTaskInfo)serializer.Deserialize(stream);
			}
			taskInfo.mbFullVersion = Program.IsFullVersion;
		}

		/// <summary>Writes the task to taskFile, replacing the file only once the new one is complete.</summary>
		public void SaveTaskInfo(string taskFile, CTaskInfo taskInfo)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(taskFile)));
			string temp = taskFile + ".new";
			using (FileStream stream = File.Create(temp))
			{
				serializer.Serialize(stream, taskInfo);
			}
			if (File.Exists(taskFile))
				File.Delete(taskFile);
			File.Move(temp, taskFile);
		}

		/// <summary>Traces the task's settings under a heading; the passwords are left out.</summary>
		public void TraceTaskInfo(CTaskInfo taskInfo, string heading)
		{
			StringBuilder text = new StringBuilder(heading);
			text.AppendLine();
			text.AppendFormat("Domain: {0}; save path: {1}; scheduled: {2}", taskInfo.strDomainName, taskInfo.strSavePath, taskInfo.bTaskScheduled).AppendLine();
			text.AppendFormat("SMTP: {0}:{1}, sender {2}, authentication {3}, SSL {4}", taskInfo.strSmtpServer, taskInfo.nSmtpPort, taskInfo.strSmtpUser, taskInfo.bUseAuth, taskInfo.bUseSSL).AppendLine();
			text.AppendFormat("Recipients: {0} | {1} | {2}",
				string.Join(";", (string[])taskInfo.lstAdminAddrs.ToArray(typeof(string))),
				string.Join(";", (string[])taskInfo.lstPolicyAdminAddrs.ToArray(typeof(string))),
				string.Join(";", (string[])taskInfo.lstExchangeAdminAddrs.ToArray(typeof(string)))).AppendLine();
			text.AppendFormat("Group policy: {0}; mail server: {1}; history: {2} ({3} months); report time: {4} min",
				taskInfo.bCollectGP, taskInfo.bCollectExchange, taskInfo.bSaveHistory, taskInfo.iMonthsToSave, taskInfo.dReportingTime);
			Trace.TraceInformation(text.ToString());
		}
	}
}
