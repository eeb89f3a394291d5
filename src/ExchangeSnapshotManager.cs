/*
 * Collects, merges, lists and prunes XML event snapshot files in a per-forest log folder. Each
 * file name carries a server name and a start/stop time, which AALFileConverter.ParseFileName
 * reads back. Most methods scan the folder by extension and filter on those parsed values.
 * ProcessServers first writes an empty baseline file if a server has none. Under a per-server
 * mutex it then collects events from the last saved stop time up to now into an inventory file.
 * RunForAllServers folds each server's inventory files into one completed file. A named read/write
 * lock keyed on the folder name is entered by SetWritingEnabled and left by FlushFileLog.
 */
using ADCRLib;
using ADCRLib.ConnectionValidationEngine.AALConnections;
using ADCRLib.Configurations.DomainConfiguration;
using ADCRLib.Configurations.Exchange;
using ADCRLib.Configurations.Exchange.ExchangeFilters;
using ADCRLib.ErrorHandlers;
using ADCRLib.EventFileEngine;
using ADCRLib.EventFileEngine.EllaVanFileConverters;
using ADCRLib.Exchange2010;
using ADCRLib.Filter;
using ADCRLib.RealTime;
using EllaVanLib.Synchronization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using ADCRLib.Exchange2010.EventCallerCorrector;
using sessioninterfaces;
using sessioninterfaces.Common;

public sealed class ExchangeSnapshotManager : IDisposable
{
	#region Variables

	/// <summary>
	/// Supplies the domain name and the retention settings; every folder lookup on an instance
	/// resolves through it.
	/// </summary>
	private CTaskInfo _task;
	/// <summary>
	/// Read/write lock named after the last component of the log folder path.
	/// </summary>
	readonly NamedResourceLock fileIo;

	/// <summary>
	/// Receives user-facing error messages; only the two-argument constructor sets it, so it is
	/// null otherwise.
	/// </summary>
	private IErrorHandler<string> _errorHandler;
	#endregion

	#region Constructors

	public ExchangeSnapshotManager(CTaskInfo info)
	{
		_task = info;
		// Resolving the folder name here calls InitializeForest for the task's domain during
		// construction.
		fileIo = new NamedResourceLock(Path.GetFileName(GetLogFolder(_task)));
	}

	public ExchangeSnapshotManager(CTaskInfo info, IErrorHandler<string> handler) : this(info)
	{
		_errorHandler = handler;
	}

	#endregion

	#region Methods

	private static string GetCompletedLogFilterEasy()
	{
		// Drops the first character of the stored string and uses the rest as the completed-log
		// extension pattern.
		return StringTable.GetString(638487711).Substring(1);
	}

	public static string GetDateFileSuffix()
	{
		return StringTable.GetString(638487660).Substring(1);
	}

	private static string GetInventoryLogFilter()
	{
		// An inventory extension is the completed extension with a prefix, so an inventory file
		// name also ends with the completed extension text.
		return StringTable.GetString(638487674) + GetCompletedLogFilterEasy();
	}

	/// <summary>
	/// True takes the lock for writing and false for reading; each call must be paired with a later
	/// FlushFileLog, which exits whichever mode was entered.
	/// </summary>
	public void SetWritingEnabled(bool enable)
	{
		if (enable)
			fileIo.EnterWrite();
		else
			fileIo.EnterRead();
	}

	public void FlushFileLog()
	{
		fileIo.ExitLock();
	}

	/// <summary>
	/// Opens in append mode with UTF-16 encoding, so keys are added after existing content, one per
	/// line, and a missing file is created.
	/// </summary>
	private static void WriteFileOriginal(string filename, List<string> keylist)
	{
		using (var swriter = new StreamWriter(filename, true, Encoding.Unicode))
		{
			foreach (var key in keylist)
			{
				swriter.WriteLine(key);
			}
		}
	}

	/// <summary>
	/// Adds each non-empty line that the list does not already hold, so duplicates within a file or
	/// across files are kept once; for lines "a", "", "a", "b" the list gains "a" and "b".
	/// </summary>
	private static void ReadFileToKeyList(string filename, List<string> keylist)
	{
		using (StreamReader streamReader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)))
		{
			string key = string.Empty;

			do
			{
				key = streamReader.ReadLine();

				bool isNotEmpty = !String.IsNullOrEmpty(key) && !keylist.Contains(key);

				if (isNotEmpty)
				{
					keylist.Add(key);
				}
			} while (!streamReader.EndOfStream);
		}
	}

	/// <summary>
	/// Gathers the keys from date-suffixed files whose parsed time falls in the half-open range
	/// (start, stop], appends the combined keys to every target path, then removes the source
	/// files.
	/// </summary>
	public static void MergeSnapshotFiles(CTaskInfo task, DateTime start, DateTime stop, string logFolder, string[] addFilesPath)
	{
		string[] filters = Directory.GetFiles(logFolder, "*." + GetDateFileSuffix(), SearchOption.TopDirectoryOnly);

		List<string> keycompilation = new List<string>();
		List<string> filesToDelete = new List<string>();

		foreach (var filterpath in filters)
		{
			try
			{
				DateTime filterTime = ADSnaps_Shared_functions.ParseDateTime(Path.GetFileName(filterpath), GetDateFileSuffix());

				// The lower bound is exclusive: with start 10:00 and stop 11:00, a file stamped
				// 10:00 is skipped and one stamped 11:00 is read.
				if (filterTime > start && filterTime <= stop)
				{
					ReadFileToKeyList(filterpath, keycompilation);
					filesToDelete.Add(filterpath);
				}
			}
			catch (Exception)
			{ }
		}

		// Each target is written even when no keys were collected, which creates an empty file if
		// the target is missing.
		foreach (var path in addFilesPath)
		{
			WriteFileOriginal(path, keycompilation);
		}

		// Deletion comes after all writes, so if a write throws the method exits and the source
		// files stay in place.
		foreach (string file in filesToDelete)
		{
			try
			{
				File.Delete(file);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Returns the completed logs whose time span overlaps the window, or all parseable ones when
	/// eldest is set; it returns an empty list for an invalid domain or when any exception occurs.
	/// </summary>
	public static List<string> GetFilesInDateRange(CTaskInfo task, DateTime start, DateTime stop, List<EllaVanFileByServer> servers, bool eldest)
	{
		string[] periodInfo = new[]
		{
			StringTable.GetString(638487666),
			start.ToString(),
			StringTable.GetString(638455379),
			stop.ToString(),
			StringTable.GetString(638451881)
		};

		Trace.TraceInformation(String.Concat(periodInfo));

		List<string> logfiles = new List<string>();
		List<string> all_logfiles;
		LatestFileFilter filter;

		try
		{
			bool isDomainValid = IsDomainValid(task.strDomainName);
			if (!isDomainValid)
				return logfiles;

			string logFolder = GetLogFolder(task);

			Trace.TraceInformation("Looking files in folder: " + logFolder);

			all_logfiles = new List<string>(Directory.GetFiles(logFolder, "*." + GetCompletedLogFilterEasy(), SearchOption.TopDirectoryOnly));
			if (servers != null)
			{
				filter = new LatestFileFilter();
				// When servers are given, the list is first narrowed by LatestFileFilter, which
				// may also replace the servers list through the ref argument.
				all_logfiles = filter.FilterFilesForRealTime(all_logfiles, new AALFileConverter(), ref servers);
			}

			Trace.TraceInformation("***Time to filter***");
			foreach (string filename in all_logfiles)
			{
				string currentServerName = string.Empty;
				DateTime fileStart = DateTime.MinValue;
				DateTime fileStop = DateTime.MinValue;

				bool success = AALFileConverter.ParseFileName(Path.GetFileNameWithoutExtension(filename), ref fileStart, ref fileStop, ref currentServerName);

				if (!success)
					continue;

				if (!eldest)
				{
					// File times are converted to UTC before the comparison, so start and stop are
					// treated as UTC values.
					fileStart = fileStart.ToUniversalTime();
					fileStop = fileStop.ToUniversalTime();

					// The clauses cover a start inside the window, a stop inside it, or a span
					// that covers it; for window 10:00–12:00, a file 09:00–13:00 matches the third
					// clause and a file 09:00–09:30 matches none.
					if ((fileStart >= start && fileStart <= stop) || (fileStop >= start && fileStop <= stop) || (fileStart < start && fileStop > stop))
					{
						logfiles.Add(filename);
						Trace.TraceInformation(Path.GetFileName(filename) + " - " + fileStart + " - " + fileStop);
					}
				}
				else
				{
					logfiles.Add(filename);
					Trace.TraceInformation(Path.GetFileName(filename) + " - " + fileStart + " - " + fileStop);
				}
			}

			if (logfiles.Count == 0)
			{
				Trace.TraceInformation("No complete logfiles found for period " + start.ToString() + " - " + stop.ToString() + StringTable.GetString(638451881));
			}
		}
		catch (Exception ex)
		{
			Trace.TraceInformation("Error when reading files in log folder: " + ex.ToString());
		}

		return logfiles;
	}

	private static string GetLogFolder(CTaskInfo task)
	{
		// Forest name plus a fixed suffix, resolved under the save path of Program.CurrentTaskInfo
		// rather than that of the task argument.
		string domainFolder = Singleton<DomainConfiguration>.Instance.InitializeForest(task.strDomainName) + StringTable.GetString(638487891);

		return ADSnapshot.GetDataPath(Program.CurrentTaskInfo.strSavePath, domainFolder);
	}

	private string GetLogFolder()
	{
		return GetLogFolder(_task);
	}

	private static string GetDateShortTimeString(DateTime time)
	{
		// Formats the value from StringFunctions.TimeToDWORD, which is the time text embedded in
		// file names.
		return string.Format(StringTable.GetString(638487840), StringFunctions.TimeToDWORD(time));
	}

	private DateTime GetFirstRemainingFilterDate(string serverName, bool isMailboxFilter)
	{
		return GetFirstRemainingDate(serverName, isMailboxFilter, true, false);
	}

	/// <summary>
	/// Looks first at inventory files and then at completed files, counting only files that load
	/// and hold at least one event; the ref argument changes only when a date is found.
	/// </summary>
	private bool GetLatestInventoryDateTime(ref DateTime latestInventoryDateTime)
	{
		DateTime latestDateTime = GetFirstRemainingDate(string.Empty, false, true, true);

		if (latestDateTime == DateTime.MinValue)
			latestDateTime = GetFirstRemainingDate(string.Empty, true, true, true);

		if (latestDateTime != DateTime.MinValue)
		{
			latestInventoryDateTime = latestDateTime;
		}

		return latestDateTime != DateTime.MinValue;
	}

	/// <summary>
	/// With isEldest set it returns the latest stop time among matching files, otherwise the
	/// earliest start time; the default (MinValue or MaxValue) comes back when nothing matches. For
	/// stops at 10:00 and 12:00 with isEldest, the result is 12:00.
	/// </summary>
	private DateTime GetFirstRemainingDate(string serverName, bool isMailboxFilter, bool isEldest, bool isInventoryAction)
	{
		DateTime defaultdate = isEldest ? DateTime.MinValue : DateTime.MaxValue;

		// The body returns at the end of its first pass, so this acts as a single domain check; an
		// invalid domain yields the default.
		while (IsDomainValid(_task.strDomainName))
		{
			DateTime outdate = defaultdate;

			string logFolder = GetLogFolder();

			string[] files = Directory.GetFiles(logFolder, "*." + (isMailboxFilter ? GetCompletedLogFilterEasy() : GetInventoryLogFilter()), SearchOption.TopDirectoryOnly);

			foreach (string file in files)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);

				string fileServerName = string.Empty;
				DateTime fileStart = DateTime.MinValue;
				DateTime fileStop = DateTime.MinValue;

				bool success = AALFileConverter.ParseFileName(fileNameWithoutExtension, ref fileStart, ref fileStop, ref fileServerName);

				// An empty serverName matches files of every server; otherwise names are compared
				// case-insensitively.
				bool isServerNameIdentical = serverName.Length > 0 ? (serverName.ToUpper() == fileServerName.ToUpper()) : true;

				if (!success || !isServerNameIdentical)
					continue;

				if (!isInventoryAction)
				{
					if (isEldest && fileStop > outdate)
					{
						outdate = fileStop;
					}

					if (!isEldest && fileStart < outdate)
					{
						outdate = fileStart;
					}
				}
				else
				{
					// For inventory checks a file counts only if it loads and holds events; files
					// that throw on load or are empty are skipped.
					try
					{
						AALResult result = AALResult.GetSearchResultsFromXmlFile(file);

						if (result.Events.Count == 0)
							continue;
					}
					catch (Exception)
					{
						continue;
					}

					if (isEldest && fileStop > outdate)
					{
						outdate = fileStop;
					}

					if (!isEldest && fileStart < outdate)
					{
						outdate = fileStart;
					}
				}
			}

			return outdate;
		}

		return defaultdate;
	}

	/// <summary>
	/// Checks inventory files first and falls back to completed files; MinValue means neither kind
	/// exists for the server.
	/// </summary>
	private DateTime GetFirstRemainingInventoryDate(string serverName)
	{
		DateTime date = GetFirstRemainingDate(serverName, false, true, false);
		if (date == DateTime.MinValue)
			date = GetFirstRemainingDate(serverName, true, true, false);

		return date;
	}

	private static string GetRuleString(ServerCatalog server)
	{
		// Upper-cased name joined to the upper-cased domain; ProcessEvents compares this string
		// with the server name parsed from file names.
		if (server.Domain.Length > 0)
			return server.Name.ToUpper() + StringTable.GetString(638451881) + server.Domain.ToUpper();
		return server.Name.ToUpper();
	}

	/// <summary>
	/// A failure to read the catalogs is logged and reported as false.
	/// </summary>
	public bool HasExchangeServers()
	{
		List<ServerCatalog> servers = null;

		bool result = false;

		try
		{
			servers = GetServerConfigurations(_task.strDomainName);

			result = servers != null && servers.Count > 0;
		}
		catch (Exception ex)
		{
			Trace.TraceError("Error: {0}", ex);

			_errorHandler.LogError(String.Format(StringTable.GetString(638487280), ex.Message));
		}

		return result;
	}

	/// <summary>
	/// Writes an empty completed file stamped with the current time when no file exists for the
	/// server, or for any server in eldest mode, so later lookups find a start point instead of
	/// MinValue.
	/// </summary>
	private void ProcessAndSaveInventoryServerInternal(string serverName, bool eldest)
	{
		DateTime lastSaveTime = GetFirstRemainingInventoryDate(serverName);

		if (lastSaveTime != DateTime.MinValue)
		{
			return;
		}

		lastSaveTime = GetFirstRemainingInventoryDate(eldest ? string.Empty : serverName);

		if (lastSaveTime != DateTime.MinValue)
		{
			return;
		}

		DateTime now = DateTime.Now;

		now.AddSeconds(-1);

		// Start and stop are both `now`, so the baseline covers a zero-length span.
		string filename = GetLogFolder() + StringTable.GetString(638457612) + GetLogFilename(now, now, serverName, true);

		try
		{
			AALResult emptyResult = new AALResult();

			AALResult.SaveSearchResultsToXmlFile(filename, emptyResult);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Runs the baseline pass and then the collection pass; with eldest set each loop handles only
	/// the first name.
	/// </summary>
	public void ProcessServers(List<string> names, bool eldest)
	{
		Trace.TraceInformation("Process inventory files for appropriate servers");

		if (names != null && names.Count != 0)
		{
			#region Eldest file

			foreach (string name in names)
			{
				ProcessAndSaveInventoryServerInternal(name, eldest);

				if (eldest)
					break;
			}

			#endregion

			#region Latest file

			// Captured once, so every server in this run shares the same upper bound.
			DateTime now = DateTime.Now;

			foreach (string name in names)
			{
				Mutex mutex = null;

				try
				{
					// The mutex is named after the server, so collections for the same server are
					// serialized.
					mutex = SynchronizationPrimitives.CreateMutex(String.Format("UAC2200AAL_{0}", name));
					mutex.WaitOne();

					// The latest saved stop time becomes the lower bound; events at or before it
					// are dropped in CollectEvents.
					DateTime lastSaveTime = GetFirstRemainingInventoryDate(eldest ? string.Empty : name);

					CollectEvents(name, lastSaveTime, now);
				}
				catch (Exception ex)
				{
					Trace.TraceError("Error when resaving inventory files for {0}: {1}", name, ex);

					_errorHandler.LogError(string.Format(StringTable.GetString(638487521), ex.Message));
				}
				finally
				{
					// Released in finally, so the mutex is freed even when collection throws.
					if (mutex != null)
					{
						mutex.ReleaseMutex();
						mutex.Dispose();
					}
				}

				if (eldest)
					break;
			}

			#endregion

			Trace.TraceInformation(StringTable.GetString(638487461));
		}
		else
		{
			Trace.TraceWarning(StringTable.GetString(638487191));
		}
	}

	private static List<ServerCatalog> GetServerConfigurations(string forestName)
	{
		return AALConnectionManager.ServerCatalogs(forestName);
	}

	public void DeleteExpiredFiles()
	{
		if (!IsDomainValid(_task.strDomainName))
			return;

		Trace.TraceInformation(FunctionName.Get());

		int daysToKeep;

		// Retention is months × 31 days when history is kept, otherwise 4 days; 3 months gives 93
		// days.
		if (_task.bSaveHistory)
			daysToKeep = _task.iMonthsToSave * 31;
		else
			daysToKeep = 4;

		var logFiles = Directory.GetFiles(GetLogFolder(), "*." + GetCompletedLogFilterEasy(), SearchOption.TopDirectoryOnly);
		string currentServerName;
		DateTime filterStart;
		DateTime filterStop;

		foreach (var file in logFiles)
		{
			currentServerName = string.Empty;

			filterStart = DateTime.MinValue;
			filterStop = DateTime.MinValue;

			bool success = AALFileConverter.ParseFileName(Path.GetFileNameWithoutExtension(file), ref filterStart, ref filterStop, ref currentServerName);

			if (!success)
				continue;

			TimeSpan timeToKeep = DateTime.Now - filterStop;

			// TimeSpan.Days truncates, so with 4-day retention a file whose stop was 4 days 23
			// hours ago is kept.
			if (timeToKeep.Days <= daysToKeep)
				continue;
			try
			{
				File.Delete(file);
			}
			catch (Exception)
			{ }
		}
	}

	public void RunForAllServers()
	{
		Exchange2010Filter filter = new Exchange2010Filter();
		List<ServerCatalog> servers = Singleton<ExchangeConfiguration2>.Instance.GetForestExchangeServers(_task.strDomainName, filter);

		foreach (ServerCatalog server in servers)
		{
			ProcessEvents(GetRuleString(server));
		}
	}

	/// <summary>
	/// Merges every inventory file of one server into a single completed file spanning their
	/// earliest start to latest stop, then deletes the merged files.
	/// </summary>
	private void ProcessEvents(string filterServer)
	{
		if (!IsDomainValid(_task.strDomainName))
			return;

		try
		{
			Trace.TraceInformation(FunctionName.Get());

			DateTime start = DateTime.MaxValue;
			DateTime stop = DateTime.MinValue;

			string logFolder = GetLogFolder();

			string[] filters = Directory.GetFiles(logFolder, "*." + GetInventoryLogFilter(), SearchOption.TopDirectoryOnly);

			AALResult resultOut = new AALResult();

			List<string> filesToDelete = new List<string>();

			for (int index = 0; index < filters.Length; index++)
			{
				string fileName = Path.GetFileNameWithoutExtension(filters[index]);
				string currentServerName = string.Empty;
				DateTime fileStart = DateTime.MinValue;
				DateTime fileStop = DateTime.MinValue;

				bool success = AALFileConverter.ParseFileName(fileName, ref fileStart, ref fileStop, ref currentServerName);

				if (!success || filterServer.ToUpper() != currentServerName.ToUpper())
					continue;

				if (fileStop > stop)
				{
					stop = fileStop;
				}

				if (fileStart < start)
				{
					start = fileStart;
				}

				// A file that fails to load throws to the outer catch, which abandons the whole
				// merge before anything is saved or deleted.
				resultOut.Events.AddRange(AALResult.GetSearchResultsFromXmlFile(filters[index]).Events);

				filesToDelete.Add(filters[index]);
			}

			// When the merged files hold no events, nothing is saved but the files are still
			// deleted.
			if (resultOut.Events.Count > 0)
			{
				AALResult.SaveSearchResultsToXmlFile(GetLogFolder() + StringTable.GetString(638457612) + GetLogFilename(start, stop, filterServer, true), resultOut);
			}

			foreach (string file in filesToDelete)
			{
				try
				{
					System.IO.File.Delete(file);
				}
				catch
				{ }
			}
		}
		catch (Exception)
		{ }
	}

	private static string GetLogFilename(DateTime start, DateTime stop, string serverName, bool isCompleteLog)
	{
		// The name is the upper-cased server, then start and stop in the TimeToDWORD form, then
		// the completed or inventory extension.
		string timeinterval = GetDateShortTimeString(start) + StringTable.GetString(638487674) + GetDateShortTimeString(stop);

		return serverName.ToUpper() + StringTable.GetString(638487674) + timeinterval + StringTable.GetString(638451881) + (isCompleteLog ? GetCompletedLogFilterEasy() : GetInventoryLogFilter());
	}

	private static bool IsDomainValid(string domainName)
	{
		string forestname = Singleton<DomainConfiguration>.Instance.InitializeForest(domainName);
		// A domain counts as valid when InitializeForest yields a non-empty forest name.
		return !String.IsNullOrEmpty(forestname);
	}

	/// <summary>
	/// Fetches the newest events through a script, enlarging the request until the answer reaches
	/// back to asyncStart. It keeps events in (asyncStart, asyncStop], reports a possible gap, and
	/// saves the kept events as an inventory file.
	/// </summary>
	private void CollectEvents(string serverName, DateTime asyncStart, DateTime asyncStop)
	{
		Trace.TraceInformation(StringTable.GetString(638486688));

		EcrPowerShell ps = new EcrPowerShell(serverName);

		var forestName = Singleton<DomainConfiguration>.Instance.InitializeForest(_task.strDomainName);

		if (string.IsNullOrEmpty(forestName))
		{
			_errorHandler.LogError(StringTable.GetString(638486657) + _task.strDomainName + StringTable.GetString(638486595));
			return;
		}

		var param = new[] { string.Empty };

		string scriptPath = StringTable.GetString(638467592) + Path.Combine(Shared_Methods.GetProviderIntallPath(eSessionProvider.Exchange2010Auditing), StringTable.GetString(638486619)) + StringTable.GetString(638467592);

		Trace.TraceInformation(StringTable.GetString(638486565) + scriptPath);

		AALResult result = null;

		try
		{
			// Doubled before each run, so requests ask for 20, 40, 80 and so on events.
			int n = 10;
			bool needMoreEvents = false;
			bool existsPreviousEvents = true;

			// Earliest event time seen across all passes; it measures the gap reported when the
			// log does not reach back far enough.
			DateTime minRunDateUTC = DateTime.MaxValue;

			DateTime asyncStartUTC = asyncStart.ToUniversalTime();
			DateTime asyncStopUTC = asyncStop.ToUniversalTime();

			do
			{
				existsPreviousEvents = true;

				n = n * 2;

				Trace.TraceInformation("PowerShell GetEventLog: Got Size==" + n);

				param[0] = Convert.ToString(n);

				try
				{
					// Each pass replaces the result, so only the events of the last, largest
					// request are kept.
					result = AALResult.GetSearchResultsFromXmlString(ps.RunScriptFile(scriptPath, param));
				}
				catch (AALResultException ex)
				{
					Trace.TraceError("PowerShell GetEventLog: Error when getting events {0}", ex);

					_errorHandler.LogError(ex.Message);

					return;
				}

				// A full answer (n events) means the log may hold older ones, so another pass is
				// needed; fewer than requested means the log holds no more. The removal below
				// ends the loop once the window is covered.
				needMoreEvents = result.Events.Count >= n;

				Trace.TraceInformation("Exchange2010Auditing Events Got Latest: " + result.Events.Count);

				// Walking backwards lets RemoveAt run without shifting entries not yet visited.
				for (int index = result.Events.Count - 1; index >= 0; index--)
				{
					AALResult._Event current = result.Events[index];

					DateTime runDateUTC = Convert.ToDateTime(current.RunDateUTC).ToUniversalTime();

					Trace.TraceInformation("\tRunDate: " + runDateUTC);

					if (runDateUTC < minRunDateUTC)
					{
						minRunDateUTC = runDateUTC;
					}

					if (runDateUTC <= asyncStartUTC) // Ignores events <= last event
					{
						result.Events.RemoveAt(index);
						// An event this old shows the answer reaches back past the window, so no
						// further pass is needed.
						needMoreEvents = false;
						existsPreviousEvents = false;
					}
					else if (runDateUTC > asyncStopUTC) // Remove new events too
					{
						result.Events.RemoveAt(index);
					}
				}

				Trace.TraceInformation("Exchange2010Auditing Events Not Earlier Or Equal Last: " + result.Events.Count);

			} while (needMoreEvents);

			DateTime minInventoryTime = DateTime.MinValue;

			// If no pass returned an event at or before the start, events may be missing; this is
			// reported only when an earlier file with events exists.
			if (existsPreviousEvents && GetLatestInventoryDateTime(ref minInventoryTime))
			{
				if (result.Events.Count > 0)
				{
					// The gap is in whole hours, truncated: a start of 08:00 with an earliest
					// event at 11:30 reports 3.
					_errorHandler.LogError(String.Format(StringTable.GetString(638486932), serverName, asyncStartUTC, minRunDateUTC, (int)(minRunDateUTC - asyncStartUTC).TotalHours));
				}
				else
				{
					_errorHandler.LogError(String.Format(StringTable.GetString(638498486), serverName, minInventoryTime));
				}
			}
		}
		catch (Exception ex)
		{
			Trace.TraceError(StringTable.GetString(638498799), MessageText.GetText(), ex);

			_errorHandler.LogError(String.Format(StringTable.GetString(638498799), MessageText.GetText(), ex.Message));
			return;
		}

		if (result.Events.Count > 0)
		{
			// Local-time bounds of the kept events name the saved inventory file.
			DateTime minRunTime = Convert.ToDateTime(result.Events[0].RunDateUTC).ToLocalTime();
			DateTime maxRunTime = minRunTime;

			foreach (var item in result.Events)
			{
				DateTime runTime = Convert.ToDateTime(item.RunDateUTC).ToLocalTime();

				if (runTime > maxRunTime)
					maxRunTime = runTime;
				if (runTime < minRunTime)
					minRunTime = runTime;
			}

			string logFolder = GetLogFolder();
			string filename = logFolder + StringTable.GetString(638457612) + GetLogFilename(minRunTime, maxRunTime, serverName, false);

			// Both calls run before saving, so the file holds whatever changes they make to the
			// result.
			ScanTask.ProcessEvents(result, _task);

			AALEventCallerCorrector.CorrectCNs(result);

			AALResult.SaveSearchResultsToXmlFile(filename, result);

			string[] addTraceInfo = new[]
			{
				StringTable.GetString(638498812),
				Path.GetFileName(filename),
				StringTable.GetString(638498753),
				minRunTime.ToString(),
				StringTable.GetString(638498750),
				maxRunTime.ToString()
			};

			Trace.TraceInformation(String.Concat(addTraceInfo));
		}

		Trace.TraceInformation(StringTable.GetString(638498713));
	}

	#endregion

	#region IDisposable Members

	public void Dispose()
	{
		// Releases the named lock; the instance should not be used afterwards.
		fileIo.Dispose();
	}

	#endregion
}
