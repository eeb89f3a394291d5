using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ADCRLib.RealTime
{
	/// <summary>Keeps a real-time record (TempFile) as a binary file in its real-time folder.</summary>
	public class TempFileSerializer
	{
		public void Serialize(TempFile tempFile)
		{
			if (string.IsNullOrEmpty(tempFile.sSavePath))
				throw new InvalidOperationException("The real-time record has no folder.");
			Directory.CreateDirectory(tempFile.sSavePath);
			using (FileStream stream = File.Create(Path.Combine(tempFile.sSavePath, FileFunctions.TempFileName)))
			{
				new BinaryFormatter().Serialize(stream, tempFile);
			}
		}

		/// <summary>The record kept in realTimePath; null when none is kept.</summary>
		public TempFile Deserialize(string realTimePath)
		{
			string file = Path.Combine(realTimePath ?? string.Empty, FileFunctions.TempFileName);
			if (!File.Exists(file))
				return null;
			using (FileStream stream = File.OpenRead(file))
			{
				return (TempFile)new BinaryFormatter().Deserialize(stream);
			}
		}
	}

	/// <summary>Changes to the real-time record that are kept at once.</summary>
	public class TempFileManager
	{
		private readonly TempFile tempFile;
		private readonly TempFileSerializer serializer;

		public TempFileManager(TempFile tempFile, TempFileSerializer serializer)
		{
			this.tempFile = tempFile;
			this.serializer = serializer;
		}

		/// <summary>The report dump the passes add to; setting it keeps the record.</summary>
		public string sLastReportDumpFileName
		{
			get { return tempFile.sLastReportDumpFileName; }
			set
			{
				tempFile.sLastReportDumpFileName = value;
				serializer.Serialize(tempFile);
			}
		}
	}
}

namespace ADCRLib.RealTime.ErrorsProcessing
{
	using System.Collections;
	using System.Collections.Generic;
	using sessioninterfaces.ErrorProcessing;

	/// <summary>Keeps a run's errors in its error file, where the report and the session read them.</summary>
	public static class ADCRErrorManager
	{
		/// <summary>Appends the errors not yet in the file, a warning tagged as ADErrorStringParser reads it.</summary>
		public static void ProcessErrorsRealTime(List<EllaVanError> errors, string errorFile, Hashtable lastChangeTimes, DateTime currentStartTime, CTaskInfo taskInfo, TempFile tempFile, EllaVanLib.LicenseHelper license)
		{
			if (errors == null || errors.Count == 0 || string.IsNullOrEmpty(errorFile))
				return;
			List<string> lines = File.Exists(errorFile) ? new List<string>(File.ReadAllLines(errorFile)) : new List<string>();
			List<string> added = new List<string>();
			foreach (EllaVanError error in errors)
			{
				string line = (error.Type == ErrorTypes.Warning ? ADErrorStringParser.WarningTag + " " : string.Empty) + error.Message.Replace(Environment.NewLine, " ");
				if (!lines.Contains(line) && !added.Contains(line))
					added.Add(line);
			}
			if (added.Count > 0)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(errorFile)));
				File.AppendAllText(errorFile, string.Join(Environment.NewLine, added.ToArray()) + Environment.NewLine);
			}
		}

		/// <summary>The same for the errors of a snapshot collection.</summary>
		public static void ProcessErrors(List<EllaVanError> errors, string errorFile, Hashtable lastChangeTimes, DateTime currentStartTime, CTaskInfo taskInfo, TempFile tempFile, string rootDomainFilter, EllaVanLib.LicenseHelper license)
		{
			ProcessErrorsRealTime(errors, errorFile, lastChangeTimes, currentStartTime, taskInfo, tempFile, license);
		}
	}
}

namespace ADCRLib.EventCollectorEngine
{
	/// <summary>Collects the controllers' event logs of a domain into event files.</summary>
	public interface ILogCollector
	{
		void CollectLogs(string savePath, string domainName, string timeStampFile, string errorFile, bool useAgents);
	}

	public static class LogCollectorFactory
	{
		public static ILogCollector GetCollector(string domainName)
		{
			return new FolderLogCollector();
		}
	}

	/// <summary>
	/// The event files of the controllers are collected into a folder (ControllerEventLogs); the
	/// collector notes the collection time in the time-stamp file, or a warning in the error file
	/// when the folder is missing.
	/// </summary>
	internal sealed class FolderLogCollector : ILogCollector
	{
		public void CollectLogs(string savePath, string domainName, string timeStampFile, string errorFile, bool useAgents)
		{
			string folder = ADCRLib.EventFileEngine.ControllerEventLogs.GetEventFolder(ADSnapshot.GetDataPath(savePath, domainName));
			if (!Directory.Exists(folder))
			{
				File.AppendAllText(errorFile, sessioninterfaces.ErrorProcessing.ADErrorStringParser.WarningTag + " No collected event logs in " + folder + Environment.NewLine);
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(timeStampFile)));
			File.WriteAllText(timeStampFile, DateTime.UtcNow.ToString("o") + "\t" + Directory.GetFiles(folder).Length + Environment.NewLine);
		}
	}
}
