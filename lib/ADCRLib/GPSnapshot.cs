using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Stubs.GroupPolicy;

namespace ADCRLib
{
	/// <summary>
	/// Group policy snapshots. A snapshot holds a copy of each GPO of the domain (its gpt.ini,
	/// links.txt and Machine|User settings, a folder per GUID, as the Group Policy stand-in keeps
	/// them) in a folder beside the directory snapshot of the same time: for
	/// "&lt;save&gt;\&lt;domain&gt;\yyyy_MM_dd-HH_mm_ss.xml" it is "…\yyyy_MM_dd-HH_mm_ss.gp".
	/// </summary>
	public static class GPSnapshot
	{
		public const string SnapshotExtension = ".gp";

		/// <summary>The group policy snapshot folder that belongs to a directory snapshot file.</summary>
		public static string GetGPSnapshotFromADSnapshot(string adSnapshot)
		{
			if (string.IsNullOrEmpty(adSnapshot))
				return string.Empty;
			return Path.ChangeExtension(adSnapshot, SnapshotExtension);
		}

		/// <summary>Group policy management answers: the Group Policy stand-in's store is there.</summary>
		public static bool IsGPMCInstalled()
		{
			return Directory.Exists(GpoStore.Root);
		}

		/// <summary>
		/// Saves a snapshot of the GPOs of the domain whose snapshots lie in dataPath
		/// (ADSnapshot.GetDataPath: the folder is named after the domain), taken at the time.
		/// </summary>
		/// <param name="snapshotName">Receives the snapshot's folder, e.g. "…\2026_12_13-10_45_00.gp".</param>
		/// <param name="dataBaseDir">Receives the folder it lies in (dataPath).</param>
		public static void SaveSnapshot(string dataPath, DateTime time, out string snapshotName, out string dataBaseDir)
		{
			string domain = Path.GetFileName(dataPath.TrimEnd(Path.DirectorySeparatorChar, '/'));
			string folder = GetGPSnapshotFromADSnapshot(Path.Combine(dataPath, ADSnapshot.ConstructFileName(time)));
			// A snapshot of the same second gets the next free second, as directory snapshots do.
			while (Directory.Exists(folder))
			{
				time = time.AddSeconds(1);
				folder = GetGPSnapshotFromADSnapshot(Path.Combine(dataPath, ADSnapshot.ConstructFileName(time)));
			}
			WriteSnapshot(domain, folder);
			snapshotName = folder;
			dataBaseDir = dataPath;
		}

		/// <summary>Copies every GPO of the domain into the folder.</summary>
		public static void WriteSnapshot(string domain, string folder)
		{
			List<string> ids = GpoStore.GetGpoIds(domain);
			string temp = folder + ".tmp";
			if (Directory.Exists(temp))
				Directory.Delete(temp, true);
			foreach (string id in ids)
				CopyFolder(GpoStore.GpoFolder(domain, id), Path.Combine(temp, id));
			Directory.CreateDirectory(temp);
			// The snapshot appears whole or not at all.
			Directory.Move(temp, folder);
			Trace.TraceInformation("Group policy snapshot of {0}: {1} GPOs in {2}", domain, ids.Count, folder);
		}

		static void CopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(source))
				CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
		}

		/// <summary>The name of the snapshot taken last before the given one (a name or a folder) in dataPath; empty when there is none.</summary>
		public static string GetPreviousSnapshotName(string dataPath, string snapshotName)
		{
			snapshotName = Path.GetFileName(snapshotName ?? string.Empty);
			List<string> names = GetSnapshotNames(dataPath);
			int index = names.FindIndex(n => string.Equals(n, snapshotName, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
			{
				DateTime current;
				if (!ADSnapshot.TryParseFileName(snapshotName, out current))
					return string.Empty;
				index = names.FindIndex(n => ADSnapshot.ParseFileName(n) >= current);
				if (index < 0)
					index = names.Count;
			}
			return index > 0 ? names[index - 1] : string.Empty;
		}

		/// <summary>The names of the snapshot folders in dataPath, oldest first.</summary>
		public static List<string> GetSnapshotNames(string dataPath)
		{
			List<string> names = new List<string>();
			if (Directory.Exists(dataPath))
				foreach (string dir in Directory.GetDirectories(dataPath, "*" + SnapshotExtension))
				{
					DateTime time;
					if (ADSnapshot.TryParseFileName(dir, out time))
						names.Add(Path.GetFileName(dir));
				}
			names.Sort(StringComparer.OrdinalIgnoreCase);
			return names;
		}

		/// <summary>
		/// Deletes the group policy snapshots beside the directory snapshot dumpFile taken more than
		/// daysToKeep days before it; the snapshot of dumpFile's time and the one before stay.
		/// </summary>
		public static void ManageOldDumps(string dumpFile, int daysToKeep)
		{
			DateTime current = ADSnapshot.ParseFileName(dumpFile);
			string folder = Path.GetDirectoryName(Path.GetFullPath(dumpFile));
			string name = Path.GetFileName(GetGPSnapshotFromADSnapshot(dumpFile));
			string keep = GetPreviousSnapshotName(folder, name);
			DateTime limit = current.AddDays(-daysToKeep);
			foreach (string snapshot in GetSnapshotNames(folder))
			{
				if (ADSnapshot.ParseFileName(snapshot) >= limit || snapshot == keep || snapshot == name)
					continue;
				Directory.Delete(Path.Combine(folder, snapshot), true);
				Trace.TraceInformation("Old group policy snapshot deleted: {0}", snapshot);
			}
		}

		/// <summary>
		/// The file to attach to the group policy report: the errors of the group policy snapshot
		/// that belongs to the directory snapshot's error file; empty when there were none.
		/// </summary>
		public static string GetAttach(string adErrorFile)
		{
			if (string.IsNullOrEmpty(adErrorFile))
				return string.Empty;
			string gpErrors = GetGPSnapshotFromADSnapshot(adErrorFile) + ADSnapshot.ErrorExtension;
			return File.Exists(gpErrors) && new FileInfo(gpErrors).Length > 0 ? gpErrors : string.Empty;
		}
	

		/// <summary>Group policy reporting is on: the GPCR setting EnableGPO is not 0.</summary>
		public static bool EnableGPO()
		{
			return sessioninterfaces.Shared_Methods.GetProviderRegistryValue(sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spGpcr), EllaVanLib.GPSnap_Shared.EnabledValue, "1") != "0";
		}

		/// <summary>
		/// Saves the task domain's group policy snapshot of the time (beside the directory snapshot
		/// of that time) and gives its folder and error file (folder + ErrorExtension). A failure is
		/// written to the error file and returned as an error; no snapshot folder is given then.
		/// </summary>
		public static List<sessioninterfaces.ErrorProcessing.EllaVanError> SaveSnapshotAndHandleErrors(CTaskInfo taskInfo, DateTime time, out string gpDumpFile, out string gpErrorFile)
		{
			List<sessioninterfaces.ErrorProcessing.EllaVanError> errors = new List<sessioninterfaces.ErrorProcessing.EllaVanError>();
			string dataPath = ADSnapshot.GetDataPath(taskInfo.strSavePath, taskInfo.strDomainName);
			gpDumpFile = GetGPSnapshotFromADSnapshot(Path.Combine(dataPath, ADSnapshot.ConstructFileName(time)));
			gpErrorFile = gpDumpFile + ADSnapshot.ErrorExtension;
			try
			{
				string dataBaseDir;
				SaveSnapshot(dataPath, time, out gpDumpFile, out dataBaseDir);
				gpErrorFile = gpDumpFile + ADSnapshot.ErrorExtension;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Group policy snapshot of {0} failed: {1}", taskInfo.strDomainName, ex);
				Directory.CreateDirectory(dataPath);
				File.AppendAllText(gpErrorFile, ex.Message + Environment.NewLine);
				errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
				gpDumpFile = string.Empty;
			}
			return errors;
		}
	}
}
