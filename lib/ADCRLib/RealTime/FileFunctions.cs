using System;
using System.Collections.Generic;
using ADCRLib.EventFileEngine;

namespace ADCRLib.RealTime
{
	/// <summary>Files of a domain's real-time passes.</summary>
	public static class FileFunctions
	{
		/// <summary>
		/// Times of the domain's newest snapshot (latest) and of the one before it (previous);
		/// DateTime.MinValue where there is no such snapshot.
		/// </summary>
		public static void GetSnapshotsDateTime(string savePath, string domain, out DateTime latest, out DateTime previous)
		{
			List<DateTime> times = ADSnapshot.GetAvailableSnapshots(savePath, domain);
			latest = times.Count > 0 ? times[times.Count - 1] : DateTime.MinValue;
			previous = times.Count > 1 ? times[times.Count - 2] : DateTime.MinValue;
		}

		/// <summary>
		/// Full names of the domain's collected event files (ControllerEventLogs) with records
		/// between from and to, oldest first; none when the folder is missing.
		/// </summary>
		public static string[] GetEventLogNames(string savePath, string domain, DateTime from, DateTime to)
		{
			string folder = ControllerEventLogs.GetEventFolder(ADSnapshot.GetDataPath(savePath, domain));
			return AdevtFileManager.GetEventFilesInRange(folder, from, to).ToArray();
		}
	

		/// <summary>Cookie files of the main and of a child domain, to add to a real-time folder path.</summary>
		public static readonly string sMainCookieFile = System.IO.Path.DirectorySeparatorChar + RealTimeCookieContainer.MainCookieFile;
		public static readonly string sChildCookieFile = System.IO.Path.DirectorySeparatorChar + RealTimeCookieContainer.ChildCookieFile;
		/// <summary>File the real-time record (TempFile) is kept in, in the real-time folder.</summary>
		public const string TempFileName = "tempfile.bin";

		/// <summary>Extension of the report dumps (the hidden key the collection reads them with).</summary>
		public static string ReportDumpExtension
		{
			get { return StringTable.bzt(638501150); }
		}

		/// <summary>Real-time folder of a domain's data folder.</summary>
		public static string GetRealTimeDataPath(string dataPath)
		{
			return System.IO.Path.Combine(dataPath, "RealTime");
		}

		public static void CheckAndCreateWorkDirectory(string path)
		{
			if (!System.IO.Directory.Exists(path))
				System.IO.Directory.CreateDirectory(path);
		}

		/// <summary>A saved directory-synchronisation cookie; null when none is saved.</summary>
		public static byte[] GetCookie(string file)
		{
			return System.IO.File.Exists(file) ? System.IO.File.ReadAllBytes(file) : null;
		}

		public static void SetCookie(byte[] cookie, string file)
		{
			CheckAndCreateWorkDirectory(System.IO.Path.GetDirectoryName(file));
			System.IO.File.WriteAllBytes(file, cookie ?? new byte[0]);
		}

		/// <summary>
		/// Readies a real-time pass: reads the domain's record (a new one for a first pass), the DNs
		/// of the domain and of its forest root, whether the domain is the root (a child domain
		/// without a cookie yet gets no domain filter, so a cookie is taken first), the report start
		/// of the last full collection and the current one (today's report time, or yesterday's
		/// before it is reached) and the report dump the passes add to.
		/// </summary>
		public static void CheckFiles(string realTimePath, string domainName, double reportingTime, ref TempFile tempFile, ref string domainFilter,
			ref string rootDomainFilter, ref RealTimeCookieContainer cookies, out string childDomainFilter, out DateTime lastStartTime,
			out DateTime currentStartTime, out string lastReportDumpName)
		{
			TempFile stored = new TempFileSerializer().Deserialize(realTimePath);
			if (stored != null)
				tempFile = stored;
			tempFile.sSavePath = realTimePath;
			string dnsName = string.Empty;
			string domainDN = string.Empty;
			try
			{
				EllaVanLib.AD_Utils.GetDomainParameters(domainName, ref dnsName, ref domainDN);
				domainFilter = domainDN;
				rootDomainFilter = EllaVanLib.ADChangeSecure.GetRootDomainDName(domainName);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceWarning("Domain {0} not read: {1}", domainName, ex.Message);
			}
			if (string.IsNullOrEmpty(rootDomainFilter))
				rootDomainFilter = domainFilter;
			cookies.bIfIsMainDomain = string.Equals(domainFilter, rootDomainFilter, StringComparison.OrdinalIgnoreCase);
			childDomainFilter = cookies.bIfIsMainDomain ? string.Empty : domainFilter;
			if (!cookies.bIfIsMainDomain && !System.IO.File.Exists(realTimePath + sChildCookieFile))
				domainFilter = string.Empty;
			lastStartTime = tempFile.dtLastADCRStart;
			currentStartTime = GetCurrentStartTime(DateTime.Now, reportingTime);
			lastReportDumpName = tempFile.sLastReportDumpFileName ?? string.Empty;
		}

		/// <summary>The latest report start not after now: today at reportingTime minutes past midnight, else yesterday's.</summary>
		public static DateTime GetCurrentStartTime(DateTime now, double reportingTime)
		{
			DateTime today = now.Date.AddMinutes(reportingTime);
			return today <= now ? today : today.AddDays(-1);
		}

		/// <summary>Writes changes as the report dump name (realTimePath/name + extension).</summary>
		public static void ProcessReportDump(EllaVanLib.DataBase.AD.ADChanges changes, string realTimePath, string name)
		{
			ChangesMerger.WriteChangesFile(System.IO.Path.Combine(realTimePath, name + ReportDumpExtension), changes);
		}

		/// <summary>
		/// Continues a report dump: the changes of lastName (with extension) and changes go to
		/// newName; the old dump is removed when the names differ.
		/// </summary>
		public static void ProcessReportDump(EllaVanLib.DataBase.AD.ADChanges changes, string realTimePath, string lastName, string newName, string extension)
		{
			string last = System.IO.Path.Combine(realTimePath, lastName + extension);
			EllaVanLib.DataBase.AD.ADChanges all = ChangesMerger.ReadChangesFile(last) ?? new EllaVanLib.DataBase.AD.ADChanges();
			all.changes.AddRange(changes.changes);
			all.Refresh();
			string next = System.IO.Path.Combine(realTimePath, newName + extension);
			ChangesMerger.WriteChangesFile(next, all);
			if (!string.Equals(last, next, StringComparison.Ordinal) && System.IO.File.Exists(last))
				System.IO.File.Delete(last);
		}

		/// <summary>Keeps the record in its real-time folder (tempFile.sSavePath).</summary>
		public static void SerializeTempFile(TempFile tempFile)
		{
			new TempFileSerializer().Serialize(tempFile);
		}

		public static void ClearRTAlertDumpFile(string alertDumpFile)
		{
			if (System.IO.File.Exists(alertDumpFile))
				System.IO.File.Delete(alertDumpFile);
		}

		/// <summary>
		/// Deletes the real-time files (report dumps, pass files) written before the older of the
		/// two snapshots still kept; cookies, the record, the alert dump and the pocket stay.
		/// </summary>
		public static int ClearUnnecessaryFiles(string savePath, string domainName, DateTime lastIncremental, DateTime lastBase)
		{
			string folder = GetRealTimeDataPath(ADSnapshot.GetDataPath(savePath, domainName));
			DateTime limit = lastBase != DateTime.MinValue && (lastIncremental == DateTime.MinValue || lastBase < lastIncremental) ? lastBase : lastIncremental;
			if (limit == DateTime.MinValue || !System.IO.Directory.Exists(folder))
				return 0;
			string[] kept = { RealTimeCookieContainer.MainCookieFile, RealTimeCookieContainer.ChildCookieFile, TempFileName, "alerts.dump", RepeatProcessing.ChangesPocketManager.PocketFileName };
			int deleted = 0;
			foreach (string file in System.IO.Directory.GetFiles(folder))
			{
				if (Array.IndexOf(kept, System.IO.Path.GetFileName(file)) >= 0 || System.IO.Path.GetFileName(file).StartsWith("metadata.", StringComparison.Ordinal))
					continue;
				if (System.IO.File.GetLastWriteTimeUtc(file) < limit.ToUniversalTime())
				{
					System.IO.File.Delete(file);
					deleted++;
				}
			}
			return deleted;
		}

		/// <summary>
		/// Leaves out the errors the domain's omit list (omiterrors.txt beside the program, see
		/// ADChangeBuilder.GetFilePathByExecModule) names, each line a wildcard of the message.
		/// </summary>
		public static void OmitErrors(List<sessioninterfaces.ErrorProcessing.EllaVanError> errors, string domainName)
		{
			System.Collections.Hashtable omits = new System.Collections.Hashtable();
			ADChangeBuilder.OmitElementsToHash(ADChangeBuilder.GetFilePathByExecModule("omiterrors.txt", domainName), omits);
			if (omits.Count == 0)
				return;
			errors.RemoveAll(delegate(sessioninterfaces.ErrorProcessing.EllaVanError error)
			{
				foreach (object pattern in omits.Values)
				{
					if (EllaVanLib.AD_Utils.IsInWildcards(error.Message, pattern.ToString()))
						return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Whether the licence state is to be reported: when no valid licence stands (none is
		/// installed, or it expired). With bAddToSessionList the refusal is also kept as an error
		/// session of the directory collection.
		/// </summary>
		public static bool ProcessLicense2(CTaskInfo taskInfo, bool bAddToSessionList, bool bIsBackgroundRT)
		{
			EllaVanLib.LicenseHelper license = Program.License;
			bool report = !license.IsValid || license.IsLicenseExpired;
			if (report && bAddToSessionList)
			{
				one_session session = new one_session();
				session.Provider = sessioninterfaces.eSessionProvider.spAdcr;
				session.DateTimeGenerated = DateTime.UtcNow;
				session.Status = sessioninterfaces.SessionStatus.Error;
				session.ErrorText = "No valid licence.";
				ADSnaps_Shared_functions.FillCollectionFields(session, taskInfo.strDomainName);
				new SessionManager(session.Provider, taskInfo.strSavePath, taskInfo.strDomainName).SaveSession(session);
			}
			return report;
		}
	}
}
