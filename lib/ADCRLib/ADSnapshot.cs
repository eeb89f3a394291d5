using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace ADCRLib
{
	/// <summary>
	/// Directory snapshots of a domain: taking one, naming and finding the snapshot files, and
	/// keeping their folder tidy.
	///
	/// A domain's snapshots lie in GetDataPath(savePath, domain) = savePath\domain. Each file is
	/// named after the UTC time it was taken, "yyyy_MM_dd-HH_mm_ss.xml" (ConstructFileName); its
	/// errors go beside it as "&lt;same name&gt;.err". The file format is described in SnapshotFile.
	/// </summary>
	public static class ADSnapshot
	{
		/// <summary>Time part of a snapshot file name.</summary>
		public const string FileNameFormat = "yyyy_MM_dd-HH_mm_ss";
		/// <summary>Extension of a snapshot file.</summary>
		public const string SnapshotExtension = ".xml";
		/// <summary>Extension of the error file that lies beside a snapshot.</summary>
		public const string ErrorExtension = ".err";

		static readonly string[] DirectoryTimeFormats = new string[]
		{
			"yyyyMMddHHmmss'Z'", "yyyyMMddHHmmss.f'Z'", "yyyyMMddHHmmss.ff'Z'", "yyyyMMddHHmmss.fff'Z'",
			"yyyyMMddHHmmss.ffff'Z'", "yyyyMMddHHmmss.fffff'Z'", "yyyyMMddHHmmss.ffffff'Z'", "yyyyMMddHHmmss.fffffff'Z'",
			FileNameFormat
		};

		#region File names

		/// <summary>Name of the snapshot file taken at the given time (made UTC first), e.g. "2026_12_13-10_45_00.xml".</summary>
		public static string ConstructFileName(DateTime time)
		{
			if (time.Kind == DateTimeKind.Local)
				time = time.ToUniversalTime();
			return time.ToString(FileNameFormat, CultureInfo.InvariantCulture) + SnapshotExtension;
		}

		/// <summary>
		/// UTC time of a snapshot from its file name; a full path or another extension (the error
		/// file's) is accepted. A name that ConstructFileName did not make throws FormatException.
		/// </summary>
		public static DateTime ParseFileName(string fileName)
		{
			DateTime time;
			if (!TryParseFileName(fileName, out time))
				throw new FormatException("Not a snapshot file name: '" + fileName + "'");
			return time;
		}

		/// <summary>ParseFileName that answers false instead of throwing.</summary>
		public static bool TryParseFileName(string fileName, out DateTime time)
		{
			time = DateTime.MinValue;
			if (string.IsNullOrEmpty(fileName))
				return false;
			return DateTime.TryParseExact(GetTimeStampFile(fileName), FileNameFormat, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);
		}

		/// <summary>
		/// A time as the directory or the event files write it, as UTC: generalized time
		/// ("20261213104500Z", "20261213104500.0Z"), the snapshot file-name form, or any form
		/// DateTime.Parse reads (taken as UTC when it has no zone). An empty text is
		/// DateTime.MinValue; an unreadable one throws FormatException.
		/// </summary>
		public static DateTime ParseDateTime(string text)
		{
			if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
				return DateTime.MinValue;
			text = text.Trim();
			DateTime time;
			if (DateTime.TryParseExact(text, DirectoryTimeFormats, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
				return time;
			if (DateTime.TryParse(text, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
				return time;
			throw new FormatException("Not a time: '" + text + "'");
		}

		/// <summary>Folder of a domain's snapshots: savePath\domain.</summary>
		public static string GetDataPath(string savePath, string domain)
		{
			return Path.Combine(savePath ?? string.Empty, domain ?? string.Empty);
		}

		/// <summary>
		/// Full name of a new snapshot file of the domain for now, its folder made when missing.
		/// When a snapshot of this second is already there, the next free second is named, so
		/// names stay distinct and in the order taken.
		/// </summary>
		public static string GetDataFileName(string savePath, string domain)
		{
			string folder = GetDataPath(savePath, domain);
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);
			DateTime now = DateTime.UtcNow;
			now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Utc);
			string file = Path.Combine(folder, ConstructFileName(now));
			while (File.Exists(file) || File.Exists(GetErrorFileName(file)))
			{
				now = now.AddSeconds(1);
				file = Path.Combine(folder, ConstructFileName(now));
			}
			return file;
		}

		/// <summary>Full name of the domain's newest snapshot, or an empty text when there is none.</summary>
		public static string GetSnapshotFileName(string savePath, string domain)
		{
			List<DateTime> times = GetAvailableSnapshots(savePath, domain);
			if (times.Count == 0)
				return string.Empty;
			return Path.Combine(GetDataPath(savePath, domain), ConstructFileName(times[times.Count - 1]));
		}

		/// <summary>
		/// The time stamp a data file stands for, as its name without folder and extension
		/// ("2026_12_13-10_45_00"); ParseFileName reads it back.
		/// </summary>
		public static string GetTimeStampFile(string dataFileName)
		{
			string name = Path.GetFileName(dataFileName ?? string.Empty);
			int dot = name.IndexOf('.');
			return dot >= 0 ? name.Substring(0, dot) : name;
		}

		/// <summary>The error file beside a snapshot file.</summary>
		public static string GetErrorFileName(string snapshotFile)
		{
			return Path.ChangeExtension(snapshotFile, ErrorExtension);
		}

		/// <summary>
		/// UTC times of the domain's snapshots in its folder, oldest first; files whose names are
		/// not snapshot names are left out. A missing folder gives an empty list.
		/// </summary>
		public static List<DateTime> GetAvailableSnapshots(string savePath, string domain)
		{
			List<DateTime> times = new List<DateTime>();
			string folder = GetDataPath(savePath, domain);
			if (!Directory.Exists(folder))
				return times;
			foreach (string file in Directory.GetFiles(folder, "*" + SnapshotExtension))
			{
				DateTime time;
				if (IsSnapshotName(file) && TryParseFileName(file, out time))
					times.Add(time);
			}
			times.Sort();
			return times;
		}

		static bool IsSnapshotName(string file)
		{
			string name = Path.GetFileName(file);
			return name.Length == FileNameFormat.Length + SnapshotExtension.Length
				&& name.EndsWith(SnapshotExtension, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Full name of the snapshot taken last before the given one, in the same folder, or an
		/// empty text when there is none.
		/// </summary>
		public static string GetPreviousDump(string dumpFile)
		{
			DateTime current = ParseFileName(dumpFile);
			string folder = Path.GetDirectoryName(Path.GetFullPath(dumpFile));
			string previous = string.Empty;
			DateTime previousTime = DateTime.MinValue;
			foreach (string file in Directory.GetFiles(folder, "*" + SnapshotExtension))
			{
				DateTime time;
				if (!IsSnapshotName(file) || !TryParseFileName(file, out time))
					continue;
				if (time < current && time > previousTime)
				{
					previousTime = time;
					previous = file;
				}
			}
			return previous;
		}

		#endregion

		#region Retention

		/// <summary>
		/// Deletes the snapshots (and their error files) in dumpFile's folder taken more than
		/// daysToKeep days before dumpFile. dumpFile itself and the snapshot before it stay in any
		/// case, so the next comparison still has its two ends.
		/// </summary>
		public static void ManageOldDumps(string dumpFile, int daysToKeep)
		{
			DateTime current = ParseFileName(dumpFile);
			DateTime limit = current.AddDays(-daysToKeep);
			string keep = GetPreviousDump(dumpFile);
			string folder = Path.GetDirectoryName(Path.GetFullPath(dumpFile));
			foreach (string file in Directory.GetFiles(folder, "*" + SnapshotExtension))
			{
				DateTime time;
				if (!IsSnapshotName(file) || !TryParseFileName(file, out time))
					continue;
				if (time >= limit || string.Equals(file, keep, StringComparison.OrdinalIgnoreCase))
					continue;
				File.Delete(file);
				string errorFile = GetErrorFileName(file);
				if (File.Exists(errorFile))
					File.Delete(errorFile);
				Trace.TraceInformation("Old snapshot deleted: {0}", file);
			}
		}

		/// <summary>Deletes the files in folder (and its subfolders) last written more than daysToKeep days ago.</summary>
		public static void DeleteOldEvents(string folder, int daysToKeep)
		{
			if (!Directory.Exists(folder))
				return;
			DateTime limit = DateTime.UtcNow.AddDays(-daysToKeep);
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				if (File.GetLastWriteTimeUtc(file) < limit)
					File.Delete(file);
			}
		}

		#endregion

		#region Host checks and report data

		/// <summary>
		/// Whether this machine runs Terminal Services (the TermService service is registered),
		/// whose session data the reports use to name who was logged on.
		/// </summary>
		public static bool IsTerminalServicesAvailable()
		{
			try
			{
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\TermService"))
				{
					return key != null;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Adds to a run's data (error) file one line per account that cleared a controller's
		/// event log (lastChangeTimes: account to the time text of its last such event), so the
		/// report tells that events may be missing. Lines already in the file are not repeated.
		/// </summary>
		public static void FillEventLogWasClearedByUserFields(string dataFile, Hashtable lastChangeTimes)
		{
			if (string.IsNullOrEmpty(dataFile) || lastChangeTimes == null || lastChangeTimes.Count == 0)
				return;
			HashSet<string> present = new HashSet<string>(File.Exists(dataFile) ? File.ReadAllLines(dataFile) : new string[0]);
			List<string> accounts = new List<string>();
			foreach (object account in lastChangeTimes.Keys)
				accounts.Add(account.ToString());
			accounts.Sort(StringComparer.OrdinalIgnoreCase);
			using (StreamWriter writer = new StreamWriter(dataFile, true))
			{
				foreach (string account in accounts)
				{
					string when = Convert.ToString(lastChangeTimes[account], CultureInfo.InvariantCulture);
					try
					{
						when = ParseDateTime(when).ToLocalTime().ToString(CultureInfo.CurrentCulture);
					}
					catch (FormatException)
					{
					}
					string line = string.Format("The event log was cleared by {0} at {1}.", account, when);
					if (present.Add(line))
						writer.WriteLine(line);
				}
			}
		}

		#endregion

		#region Taking a snapshot

		/// <summary>The directory dumper (see DirectoryDumper).</summary>
		public static ADDUMPLib.IADDumper CreateADDumper()
		{
			return new DirectoryDumper();
		}


		/// <summary>
		/// Takes a snapshot of the task's domain: every object under the domain's DN (and the
		/// configuration and schema naming contexts when the task asks for them and the
		/// controller names them), read through System.DirectoryServices with the domain's
		/// mapped controller and account (AD_Utils.GetDomainEntry). dumpFile is the new
		/// snapshot, errorFile the errors beside it (always made, empty without errors). A
		/// domain whose own DN cannot be read throws, leaving no snapshot file and dumpFile empty.
		/// </summary>
		public static void SaveSnapshot(CTaskInfo taskInfo, out string dumpFile, out string errorFile, bool fullVersion, int scanVersion)
		{
			dumpFile = GetDataFileName(taskInfo.strSavePath, taskInfo.strDomainName);
			errorFile = GetErrorFileName(dumpFile);
			File.WriteAllText(errorFile, string.Empty);
			List<string> errors = new List<string>();
			DateTime time = ParseFileName(dumpFile);
			Trace.TraceInformation("Snapshot of {0} to {1}", taskInfo.strDomainName, dumpFile);
			try
			{
				WriteSnapshot(taskInfo.strDomainName, dumpFile, time, taskInfo.bCollectConfiguration, taskInfo.bCollectSchema, fullVersion, scanVersion, errors);
			}
			catch
			{
				// No snapshot was made: the caller is left with the error file only.
				dumpFile = string.Empty;
				throw;
			}
			finally
			{
				if (errors.Count > 0)
					File.AppendAllLines(errorFile, errors);
			}
		}

		/// <summary>
		/// Writes a snapshot of the domain to file (see SaveSnapshot); errors met in the extra
		/// naming contexts are added to errors. Written to a temporary name first and moved into
		/// place when complete.
		/// </summary>
		public static void WriteSnapshot(string domain, string file, DateTime time, bool configuration, bool schema, bool fullVersion, int scanVersion, List<string> errors)
		{
			string temp = file + ".tmp";
			try
			{
				string domainDN;
				using (DirectoryEntry root = EllaVanLib.AD_Utils.GetDomainEntry(domain, null))
				{
					domainDN = DNOfPath(root.Path);
				}
				string configurationDN = string.Empty;
				string schemaDN = string.Empty;
				if (configuration || schema)
					ReadNamingContexts(domain, ref configurationDN, ref schemaDN, errors);

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.Encoding = new UTF8Encoding(false);
				settings.CheckCharacters = false;
				int count = 0;
				using (XmlWriter writer = XmlWriter.Create(temp, settings))
				{
					writer.WriteStartElement(SnapshotFile.RootElement);
					writer.WriteAttributeString("domain", domain);
					writer.WriteAttributeString("server", EllaVanLib.AD_Utils.GetLdapServer(domain));
					writer.WriteAttributeString("time", time.ToString("o", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("domainDN", domainDN);
					writer.WriteAttributeString("configurationDN", configurationDN);
					writer.WriteAttributeString("schemaDN", schemaDN);
					writer.WriteAttributeString("version", scanVersion.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("full", fullVersion ? "1" : "0");

					// The domain itself must be readable; the extra contexts only add errors.
					count += WriteSubtree(writer, domain, domainDN);
					if (configuration && configurationDN.Length > 0)
						count += WriteSubtreeOrError(writer, domain, configurationDN, errors);
					if (schema && schemaDN.Length > 0)
						count += WriteSubtreeOrError(writer, domain, schemaDN, errors);
					writer.WriteEndElement();
				}
				if (File.Exists(file))
					File.Delete(file);
				File.Move(temp, file);
				Trace.TraceInformation("Snapshot of {0}: {1} objects", domain, count);
			}
			finally
			{
				if (File.Exists(temp))
					File.Delete(temp);
			}
		}

		static void ReadNamingContexts(string domain, ref string configurationDN, ref string schemaDN, List<string> errors)
		{
			try
			{
				using (DirectoryEntry rootDse = EllaVanLib.AD_Utils.GetDomainEntry(domain, "RootDSE"))
				{
					object value = rootDse.Properties["configurationNamingContext"].Value;
					if (value != null)
						configurationDN = value.ToString();
					value = rootDse.Properties["schemaNamingContext"].Value;
					if (value != null)
						schemaDN = value.ToString();
				}
			}
			catch (Exception e)
			{
				errors.Add("RootDSE of " + domain + ": " + e.Message);
			}
		}

		static int WriteSubtreeOrError(XmlWriter writer, string domain, string dn, List<string> errors)
		{
			try
			{
				return WriteSubtree(writer, domain, dn);
			}
			catch (Exception e)
			{
				errors.Add(dn + ": " + e.Message);
				return 0;
			}
		}

		/// <summary>Operational attributes asked for by name (they do not come with "*").</summary>
		static readonly string[] OperationalAttributes = new string[]
		{
			"entryUUID", "createTimestamp", "modifyTimestamp", "creatorsName", "modifiersName"
		};

		static int WriteSubtree(XmlWriter writer, string domain, string dn)
		{
			int count = 0;
			using (DirectoryEntry root = EllaVanLib.AD_Utils.GetDomainEntry(domain, dn))
			using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=*)"))
			{
				searcher.SearchScope = SearchScope.Subtree;
				searcher.PageSize = 500;
				searcher.PropertiesToLoad.Add("*");
				searcher.PropertiesToLoad.AddRange(OperationalAttributes);
				using (SearchResultCollection results = searcher.FindAll())
				{
					foreach (SearchResult result in results)
					{
						SnapshotObject item = SnapshotObject.FromSearchResult(result);
						item.Write(writer);
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>The DN part of an LDAP path ("LDAP://server/dn" gives "dn").</summary>
		public static string DNOfPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return string.Empty;
			int scheme = path.IndexOf("://", StringComparison.Ordinal);
			if (scheme < 0)
				return path;
			int slash = path.IndexOf('/', scheme + 3);
			return slash < 0 ? string.Empty : path.Substring(slash + 1);
		}

		#endregion
	}
}
