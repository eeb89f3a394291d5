using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using EllaVanLib;
using EllaVanLib.DataBase.AD;
using Microsoft.Win32;

namespace ADCRLib
{
	/// <summary>Open directory connections of a run, one per domain, closed together at its end.</summary>
	public class ConnectionSingleton
	{
		private readonly Dictionary<string, DirectoryEntry> connections = new Dictionary<string, DirectoryEntry>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Binds to the domain's root object (once per domain); a domain that does not answer throws.</summary>
		public void OpenConnection(string domainName)
		{
			if (connections.ContainsKey(domainName))
				return;
			DirectoryEntry entry = AD_Utils.GetDomainEntry(domainName, null);
			entry.RefreshCache(new string[] { "objectClass" });
			connections[domainName] = entry;
		}

		public void CloseExistingConnections()
		{
			foreach (DirectoryEntry entry in connections.Values)
				entry.Dispose();
			connections.Clear();
		}
	}

	/// <summary>Deletes the files a collection keeps no longer.</summary>
	public static class FileRetentionManager
	{
		/// <summary>
		/// Deletes the files of folder ending with suffix that are older than the kept time
		/// (monthsToSave months of 31 days with history, else 4 days), except currentFile.
		/// </summary>
		public static int DeleteOldFiles(bool saveHistory, int monthsToSave, string folder, string currentFile, string suffix)
		{
			if (!Directory.Exists(folder))
				return 0;
			int days = saveHistory ? monthsToSave * 31 : 4;
			DateTime limit = DateTime.Now.AddDays(-days);
			int deleted = 0;
			foreach (string file in Directory.GetFiles(folder, "*" + suffix))
			{
				if (string.Equals(Path.GetFullPath(file), Path.GetFullPath(currentFile ?? string.Empty), StringComparison.OrdinalIgnoreCase))
					continue;
				if (File.GetLastWriteTime(file) < limit)
				{
					File.Delete(file);
					deleted++;
				}
			}
			return deleted;
		}
	}
}

namespace ADCRLib.AlertEngine
{
	public static class ChangesToAlertsIssues
	{
		/// <summary>Readies changes for alerts: details marked deleted go, and so do modifications left without details (ADChangeBuilder.Applay_bDeleted).</summary>
		public static void PrepareChanges(ADChanges changes)
		{
			ADChangeBuilder.Applay_bDeleted(changes);
		}
	}
}

namespace ADCRLib.Support
{
	public static class UnparsedMembersIssue
	{
		/// <summary>Traces the member values that are no DN (the directory returned them unresolved); returns how many.</summary>
		public static int TraceValues(ADChanges changes)
		{
			int count = 0;
			foreach (ADChangeElem change in changes.changes)
			{
				foreach (ADChangeDetails detail in change.arrDetails)
				{
					if (!string.Equals(detail.strPropName_Full, "member", StringComparison.OrdinalIgnoreCase))
						continue;
					foreach (string value in (detail.strOldVal + ";" + detail.strNewVal).Split(';'))
					{
						if (value.Trim().Length > 0 && value.IndexOf('=') < 0)
						{
							Trace.TraceWarning("Unparsed member value '{0}' of {1}", value, change.strObjectPath);
							count++;
						}
					}
				}
			}
			return count;
		}
	}
}

namespace ADCRLib.TraceIssues
{
	public static class RegistryTracer
	{
		/// <summary>Traces the settings stored for the domain (its registry node), one line per value.</summary>
		public static void TraceRegistryNodes(string domainName)
		{
			string path = ADCRLib.EllaVanRegistry.RegistryMethods.GetKeyPath(ADCRLib.EllaVanRegistry.RegistryMethods.GetEncodedManagedObjectName(domainName), null);
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
			{
				if (key == null)
				{
					Trace.TraceInformation("No settings stored for {0}", domainName);
					return;
				}
				foreach (string name in key.GetValueNames())
					Trace.TraceInformation("{0}\\{1} = {2}", path, name, key.GetValue(name));
			}
		}
	}

	public static class ChangesTracer
	{
		/// <summary>Traces how many changes there are and the earliest and latest known change time.</summary>
		public static void TraceChangesBorders(ADChanges changes)
		{
			DateTime first = DateTime.MaxValue;
			DateTime last = DateTime.MinValue;
			foreach (ADChangeElem change in changes.changes)
			{
				if (change.when == DateTime.MinValue)
					continue;
				if (change.when < first)
					first = change.when;
				if (change.when > last)
					last = change.when;
			}
			if (last == DateTime.MinValue)
				Trace.TraceInformation("{0} changes, no change time known", changes.changes.Count);
			else
				Trace.TraceInformation("{0} changes from {1:o} to {2:o}", changes.changes.Count, first, last);
		}
	}
}
