/*
 * Runs one scheduled collection for a single domain described by a task file, and defines TRACE so
 * every Trace call in the file is compiled in. RunCollection loads the task, holds a named mutex,
 * and in the full version pulls real-time directory changes through DirSync connections and
 * collected event logs, then filters, enriches, stores and forwards them. It then decides whether
 * a full or fast snapshot pass follows. That pass saves AD and GP dumps, runs the ECR scan through
 * CollectExchange, diffs dumps in GenerateReports, writes changes and zero sessions to the
 * database, saves per-provider sessions and mails three HTML reports. The instance fields carry
 * state across these steps, and most failures are caught, traced and turned into error entries or
 * error sessions instead of ending the run.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Holds state for one run. Nothing in the class clears errors or the report error lists, so a
/// second RunCollection on the same instance would start with the entries left by the first.
/// </summary>
internal sealed class ReportCoordinator
{
	public bool IsRunning = false;

	/// <summary>
	/// Opened by OpenConnections for the task domain and, when it differs, for its root domain.
	/// CloseConnections is public and is not called inside RunCollection, so the caller decides
	/// when the connections are released.
	/// </summary>
	private ADCRLib.ConnectionSingleton connection;

	/// <summary>
	/// Collects AD errors, the AD report body set in GenerateReports and an optional database
	/// error. Its ToString output is the AD body passed to SendReportsMail at the end of the
	/// snapshot pass.
	/// </summary>
	private ADCRLib.Reporting.HtmlReport adReport;

	/// <summary>
	/// GP counterpart of adReport. It receives snapshot errors, missing-console errors, copies of
	/// file-loaded errors and any session-save failure, and it is filtered by OmitErrors before
	/// mailing.
	/// </summary>
	private ADCRLib.Reporting.HtmlReport gpReport;

	/// <summary>
	/// ECR counterpart of adReport. CollectExchange fills its error list from the scan output
	/// lines, and that list also drives the ecrScomWriter status.
	/// </summary>
	private ADCRLib.Reporting.HtmlReport ecrReport;

	/// <summary>
	/// Used only by LoadErrorsFromFiles. It is built with an ADErrorStringParser, so the lines read
	/// from error files are parsed in the AD error format.
	/// </summary>
	private sessioninterfaces.ErrorProcessing.ErrorsMngr errorsManager;

	/// <summary>
	/// Run-wide error list shared with the event writer factory, ProcessErrorsRealTime,
	/// ProcessErrors, SaveReportDump and SyncErrorTypes. Real-time failures are added here rather
	/// than to adReport, and the list is what adScomWriter reports as its final status.
	/// </summary>
	private List<sessioninterfaces.ErrorProcessing.EllaVanError> errors;

	private List<sessioninterfaces.ErrorProcessing.EllaVanError> pendingErrors;

	/// <summary>
	/// Keeps its own view of which event files were already handled. FilterFilesForRealTime also
	/// updates tempFile.lastSavedAdevtFiles by reference, and that list is persisted when tempFile
	/// is serialized.
	/// </summary>
	private ADCRLib.EventFileEngine.LatestFileFilter latestFileFilter;

	/// <summary>
	/// Becomes true once UpgradeDatabase succeeds, either in the real-time database step or in the
	/// snapshot pass. This lets the snapshot pass skip a second upgrade. The field is never set
	/// back to false.
	/// </summary>
	private bool databaseReady;

	/// <summary>
	/// Resolved once in the constructor and passed to every LoadFilters and WriteEvents call, so
	/// all event writers read their filters from the same folder.
	/// </summary>
	private string scomFiltersPath;

	/// <summary>
	/// Created and owned by EnsureSingleInstance and kept in a field so the mutex stays referenced
	/// for the rest of the process. A later process using the same task name then finds it through
	/// OpenExisting.
	/// </summary>
	protected System.Threading.Mutex instanceMutex;

	/// <summary>
	/// Replaced through a ref argument by LoadTaskInfo. Nearly every method reads its domain name,
	/// save path and collection flags, so LoadTaskInfo must succeed before any other public method
	/// is useful.
	/// </summary>
	internal ADCRLib.CTaskInfo taskInfo;

	/// <summary>
	/// Used only by AddUserGroups to look up the groups of the users recorded as changing an
	/// object.
	/// </summary>
	private EllaVanLib.ADChangeSecure changeSecure;

	/// <summary>
	/// Only allocates helper objects and resolves the filter path. No directory, database or
	/// network call is made here, so construction cannot fail because the domain or database is
	/// unreachable.
	/// </summary>
	public ReportCoordinator()
	{
		adReport = new ADCRLib.Reporting.HtmlReport();
		gpReport = new ADCRLib.Reporting.HtmlReport();
		ecrReport = new ADCRLib.Reporting.HtmlReport();
		errors = new List<sessioninterfaces.ErrorProcessing.EllaVanError>();
		pendingErrors = new List<sessioninterfaces.ErrorProcessing.EllaVanError>();
		latestFileFilter = new ADCRLib.EventFileEngine.LatestFileFilter();
		databaseReady = false;
		scomFiltersPath = ADCRLib.CommonSharedFunctions.get_path(MessageText.bdk());
		changeSecure = new EllaVanLib.ADChangeSecure();
		taskInfo = new ADCRLib.CTaskInfo();
		errorsManager = new sessioninterfaces.ErrorProcessing.ErrorsMngr(new sessioninterfaces.ErrorProcessing.ADErrorStringParser());
		connection = new ADCRLib.ConnectionSingleton();
	}

	/// <summary>
	/// Compares the shared TraceHelper level with Verbose. RunCollection uses it to decide whether
	/// to dump every change, detail and event file name, which can produce very large traces.
	/// </summary>
	private bool IsVerboseTrace()
	{
		return EllaVanLib.TraceHelper.TraceLevel == System.Diagnostics.TraceLevel.Verbose;
	}

	/// <summary>
	/// Returns the newest timestamp parsed from the names of matching files in folder, or
	/// DateTime.MinValue when there are none. A file whose name does not parse is skipped by the
	/// empty catch rather than ending the scan. If the folder does not exist, GetFiles throws, and
	/// CollectExchange's outer catch records the generic ECR error.
	/// </summary>
	private DateTime GetLatestEventFileDate(string folder)
	{
		DateTime result = DateTime.MinValue;
		string[] files = Directory.GetFiles(folder, StringTable.bzt(638505259));
		foreach (string path in files)
		{
			try
			{
				DateTime fileTime = ADCRLib.ADSnaps_Shared_functions.ParseDateTime(Path.GetFileName(path), StringTable.bzt(638505272));
				if (fileTime > result)
				{
					result = fileTime;
				}
			}
			catch (System.Exception)
			{
			}
		}
		return result;
	}

	/// <summary>
	/// Reads fileName line by line, trims each line, drops blank ones and wraps each in an
	/// OutputLine with number 0. The file is opened read-only with FileShare.Read, so it can be
	/// read while another reader has it open. A missing file throws to the caller.
	/// </summary>
	private ICollection<ScanTask.OutputLine> ReadOutputLines(string fileName)
	{
		string line = null;
		List<ScanTask.OutputLine> lines = new List<ScanTask.OutputLine>();
		using (StreamReader streamReader = new StreamReader(new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
		{
			while (!streamReader.EndOfStream)
			{
				line = streamReader.ReadLine().Trim();
				if (!string.IsNullOrEmpty(line))
				{
					lines.Add(new ScanTask.OutputLine(line, 0));
				}
			}
		}
		return lines;
	}

	/// <summary>
	/// Runs the ECR part of the snapshot pass. RunExchangeScan produces the scan; in the full
	/// version the server snapshots are taken and merged and the merged lines are appended to the
	/// scan output. The outcome then becomes ecrSession and ecrErrorFile through the two ref
	/// parameters. Every output line ends up as an ecrReport error or warning, and when scomWriter
	/// is not null the start and final statuses bracket the whole call.
	/// </summary>
	private void CollectExchange(string adDumpFile, ADCRLib.EllaVanLog.ISCOMEventWriterWrapper scomWriter, DateTime startTime, ref string ecrErrorFile, ref ADCRLib.one_session ecrSession)
	{
		Trace.TraceInformation(StringTable.bzt(638505267));
		string errorText = string.Empty;
		if (scomWriter != null)
		{
			scomWriter.WriteStartStatus();
		}
		ecrErrorFile = string.Empty;
		try
		{
			Trace.TraceInformation(StringTable.bzt(638505235));
			// Read before the scan runs. The value becomes the start of the window passed to
			// MergeSnapshotFiles, which closes at the current UTC time.
			DateTime latestEventTime = GetLatestEventFileDate(Path.GetDirectoryName(adDumpFile));
			// RunExchangeScan catches its own exceptions. It returns null only when ScanTask
			// construction was not reached; in every failure case it leaves the reason in
			// taskInfo.strErrorEcr.
			ScanTask scanTask = RunExchangeScan(adDumpFile);
			if (Program.IsFullVersion)
			{
				ADCRLib.ErrorHandlers.DefaultErrorHandler errorLogger = new ADCRLib.ErrorHandlers.DefaultErrorHandler(ADCRLib.RealTime.StringFunctions.GetAALErrorFile(adDumpFile), new ADCRLib.ErrorHandlers.AALErrorFilter());
				ExchangeSnapshotManager snapshotManager = new ExchangeSnapshotManager(Program.CurrentTaskInfo, errorLogger);
				try
				{
					snapshotManager.SetWritingEnabled(true);
					if (snapshotManager.HasExchangeServers())
					{
						try
						{
							Trace.TraceInformation(StringTable.bzt(638508745));
							ADCRLib.Exchange2010.EcrPowerShell.ThrowExceptionIfPowerShell2IsNotInstalled();
							// GetAALSnapshotServers supplies the server list, and the boolean
							// argument is true only when AALCollectionVersion equals 1. Missing
							// PowerShell 2 throws before this line, so the catch below logs to
							// both Trace and the AAL error file, and the merge step still runs.
							snapshotManager.ProcessServers(ADCRLib.Exchange2010.AALSnapshotServerManager.GetAALSnapshotServers(taskInfo.strDomainName, errorLogger), ADCRLib.Exchange2010.AALSnapshotServerManager.AALCollectionVersion == 1);
							snapshotManager.RunForAllServers();
							snapshotManager.DeleteExpiredFiles();
							Trace.TraceInformation(StringTable.bzt(638508709));
						}
						catch (System.Exception ex)
						{
							Trace.TraceError(StringTable.bzt(638508674), ex);
							errorLogger.LogError(string.Format(StringTable.bzt(638508674), ex.Message));
						}
					}
					string mergedFile = Path.ChangeExtension(adDumpFile, StringTable.bzt(638508617));
					ExchangeSnapshotManager.MergeSnapshotFiles(taskInfo, latestEventTime, DateTime.Now.ToUniversalTime(), Path.GetDirectoryName(adDumpFile), new string[1] { mergedFile });
					scanTask.GetOutputLines().AddRange(ReadOutputLines(mergedFile));
					// Applies the history setting to files with the date suffix used by
					// ExchangeSnapshotManager in the dump folder. When bSaveHistory is false, only
					// the months count passed alongside it is ignored by the shown code path.
					ADCRLib.FileRetentionManager.DeleteOldFiles(taskInfo.bSaveHistory, taskInfo.iMonthsToSave, Path.GetDirectoryName(adDumpFile), Path.ChangeExtension(adDumpFile, ExchangeSnapshotManager.GetDateFileSuffix()), ExchangeSnapshotManager.GetDateFileSuffix());
				}
				finally
				{
					// Disposed even when merging or reading throws, so the writers it enabled are
					// released before the outer catch runs.
					if (snapshotManager != null)
					{
						snapshotManager.Dispose();
					}
				}
			}
			// The error file name is the first output file plus a fixed suffix. It is set only
			// when at least one output line exists; otherwise the caller keeps an empty name and
			// nothing is attached for ECR.
			if (scanTask != null && scanTask.GetOutputLines().Count > 0)
			{
				ecrErrorFile = scanTask.GetOutputFiles()[0] + StringTable.bzt(638472590);
			}
			// The scan counts as failed when there is no task, no output file list, or no dump
			// file on disk. The message wraps either the first output line or the stored
			// strErrorEcr. Example: a scan whose first line reads "access denied" yields prefix +
			// "access denied" + suffix as an ecrReport error.
			if (scanTask == null || scanTask.GetOutputFiles() == null || !System.IO.File.Exists(scanTask.dumpFile))
			{
				errorText = StringTable.bzt(638508631) + ((scanTask != null && scanTask.GetOutputLines() != null && scanTask.GetOutputLines().Count > 0) ? scanTask.GetOutputLines()[0].Text : taskInfo.strErrorEcr) + StringTable.bzt(638456865);
				ecrReport.Errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, errorText, taskInfo.strDomainName));
			}
			if (string.IsNullOrEmpty(errorText))
			{
				ecrSession = ADCRLib.ADSnaps_Shared_functions.GetDumpSession(scanTask.GetOutputFiles()[0], ecrErrorFile, sessioninterfaces.eSessionProvider.spECR, taskInfo.strDomainName);
			}
			if (scanTask != null && scanTask.GetOutputLines() != null)
			{
				AddExchangeErrors(scanTask.GetOutputLines());
			}
			Trace.TraceInformation(StringTable.bzt(638508555));
		}
		catch (System.Exception ex)
		{
			Trace.TraceError(ex.ToString());
			errorText = errorText + StringTable.bzt(638508631) + taskInfo.strErrorEcr;
		}
		if (!string.IsNullOrEmpty(errorText))
		{
			ecrSession = CreateSession(startTime, errorText, sessioninterfaces.eSessionProvider.spECR);
		}
		// Event output happens only when the writer exists and there are ECR errors. The shared
		// errors list is passed as well, so WriteEvents can record its own failures there.
		if (scomWriter != null && ecrReport.Errors.Count > 0)
		{
			Trace.TraceInformation(StringTable.bzt(638509053));
			ADCRLib.EllaVanSCOMLog.SCOMEventWriterCommon.WriteEvents(scomFiltersPath, StringTable.bzt(638508997), taskInfo.strDomainName, ecrReport.Errors, ADCRLib.ResourceEx.SCOM_ECR, errors);
			scomWriter.SetCurrentStatus(ecrReport.Errors);
		}
		if (scomWriter != null)
		{
			scomWriter.WriteCurrentStatus();
		}
		Trace.TraceInformation(StringTable.bzt(638508969));
	}

	/// <summary>
	/// Main entry point for a collection run. The order is task load, mutex, registry setup, then
	/// in the full version the real-time block, real-time error processing, the full-or-fast
	/// decision and the snapshot pass, and finally event writer statuses. A false return from
	/// LoadTaskInfo skips everything and only logs. The last check logs any snapshot error left in
	/// taskInfo.strError.
	/// </summary>
	public void RunCollection(string[] args)
	{
		if (LoadTaskInfo(args))
		{
			// Can end the process through Environment.Exit when another run already holds the
			// mutex named after the task argument. It runs only after LoadTaskInfo has confirmed
			// that args[0] exists.
			EnsureSingleInstance(args);
			sessioninterfaces.Common.Singleton<ADCRLib.EllaVanRegistry.RegistryClasses.RegistryKeysManager>.Instance.InitializeMORegistryNode(taskInfo.strDomainName);
			Trace.TraceInformation(ADCRLib.EllaVanRegistry.RegistrySettingsManager.TraceSQLTimeouts(taskInfo.strDomainName));
			ADCRLib.TraceIssues.RegistryTracer.TraceRegistryNodes(taskInfo.strDomainName);
			string adDumpFile = string.Empty;
			string adErrorFile = string.Empty;
			string gpDumpFile = string.Empty;
			string gpErrorFile = string.Empty;
			DateTime collectionTime = DateTime.Now;
			string auditErrors = string.Empty;
			// The per-domain folder under the save path is created up front so later file writes
			// in it do not fail on a missing directory.
			string domainFolder = Path.Combine(taskInfo.strSavePath, taskInfo.strDomainName);
			if (!Directory.Exists(domainFolder))
			{
				Directory.CreateDirectory(domainFolder);
			}
			string adDbErrorMessage = string.Empty;
			string ecrDbErrorMessage = string.Empty;
			string gpDbErrorMessage = string.Empty;
			string ecrErrorFile = string.Empty;
			// These stay null unless a dump or an error path fills them. The save block near the
			// end skips any null session, so a provider that never ran writes no session.
			ADCRLib.one_session adSession = null;
			ADCRLib.one_session gpSession = null;
			ADCRLib.one_session ecrSession = null;
			ADCRLib.EllaVanLog.ISCOMEventWriterWrapper adScomWriter = null;
			ADCRLib.EllaVanLog.ISCOMEventWriterWrapper ecrScomWriter = null;
			ADCRLib.EllaVanLog.ISCOMEventWriterWrapper gpScomWriter = null;
			// Writers are created only for providers whose integration flag is set. Every later
			// use of a writer repeats the same IsFullVersion and flag test, which keeps the null
			// ones from being touched.
			if (Program.IsFullVersion)
			{
				ADCRLib.EllaVanSCOMLog.SCOMEventWriterWrapperFactory scomeventWriterWrapperFactory = new ADCRLib.EllaVanSCOMLog.SCOMEventWriterWrapperFactory(taskInfo.strDomainName, errors);
				if (taskInfo.bSCOMIntegrationADCR)
				{
					adScomWriter = scomeventWriterWrapperFactory.CreateEventWriter(ADCRLib.ResourceEx.SCOM_ADCR);
				}
				if (taskInfo.bSCOMIntegrationECR)
				{
					ecrScomWriter = scomeventWriterWrapperFactory.CreateEventWriter(ADCRLib.ResourceEx.SCOM_ECR);
				}
				if (taskInfo.bSCOMIntegrationGPCR)
				{
					gpScomWriter = scomeventWriterWrapperFactory.CreateEventWriter(ADCRLib.ResourceEx.SCOM_GPCR);
				}
			}
			if (Program.IsFullVersion && taskInfo.bSCOMIntegrationADCR)
			{
				adScomWriter.LoadFilters(scomFiltersPath, StringTable.bzt(638508943));
				adScomWriter.WriteStartStatus();
			}
			DateTime startTimeUtc = DateTime.Now.ToUniversalTime();
			bool isFullOrFastCollection = false;
			DateTime lastStartTime = DateTime.MinValue;
			DateTime currentStartTime = DateTime.MinValue;
			string lastReportDumpName = string.Empty;
			string reportDumpName = string.Empty;
			// Filled from changeImporter.lastChangeTimes after event import. It stays empty when
			// the real-time block is skipped or fails before import, and it is passed as-is to
			// both error managers.
			Hashtable lastChangeTimes = new Hashtable();
			ADCRLib.RealTime.RealTimeCookieContainer realTimeCookieContainer = new ADCRLib.RealTime.RealTimeCookieContainer();
			string realTimePath = ADCRLib.RealTime.FileFunctions.GetRealTimeDataPath(ADCRLib.ADSnapshot.GetDataPath(taskInfo.strSavePath, taskInfo.strDomainName));
			string previousDataFile = string.Empty;
			string childDomainFilter = string.Empty;
			string domainFilter = string.Empty;
			string rootDomainFilter = string.Empty;
			string dataFileName = ADCRLib.ADSnapshot.GetDataFileName(taskInfo.strSavePath, taskInfo.strDomainName);
			string errorFile = ADCRLib.RealTime.StringFunctions.GetErrorFileName(dataFileName);
			string alertDumpFile = ADCRLib.RealTime.StringFunctions.MakeAlertDumpFileName(realTimePath);
			string currentDataFile = ADCRLib.ADSnapshot.GetDataFileName(taskInfo.strSavePath, taskInfo.strDomainName);
			ADCRLib.RealTime.TempFile tempFile = new ADCRLib.RealTime.TempFile();
			tempFile.sSavePath = realTimePath;
			ADCRLib.RealTime.FileFunctions.CheckAndCreateWorkDirectory(realTimePath);
			// Either a matching shared-memory value or a matching provider registry value forces a
			// full collection. The shared object is removed once read, so that trigger applies to
			// one run only, while the registry value keeps applying until it changes.
			bool forceFullCollection = false;
			if (Program.IsFullVersion)
			{
				EllaVanLib.SharedMemory.SharedMemoryClass sharedMemoryClass = new EllaVanLib.SharedMemory.SharedMemoryClass(StringTable.bzt(638508946) + taskInfo.strDomainName);
				string sharedValue = sharedMemoryClass.ReadFromSM<string>();
				if (!string.IsNullOrEmpty(sharedValue) && sharedValue == StringTable.bzt(638508912))
				{
					forceFullCollection = true;
					Trace.TraceInformation(StringTable.bzt(638508843));
					sharedMemoryClass.RemoveObject();
				}
				if (!forceFullCollection)
				{
					forceFullCollection = sessioninterfaces.Shared_Methods.GetProviderRegistryValue(sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spAdcr), StringTable.bzt(638508265), StringTable.bzt(638452344)) == StringTable.bzt(638461191);
				}
			}
			// Name of the database connection entry, built from the product name and the encoded
			// domain name. The same expression is rebuilt in several helpers, and all of them must
			// stay in step.
			string connectString = Program.DirectoryProductName + StringTable.bzt(638457612) + sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName);
			if (Program.IsFullVersion)
			{
				try
				{
					string ruleStorageFolder = sessioninterfaces.RealTimeMethods.RTMethods.GetRuleStorageFolder(sessioninterfaces.eSessionProvider.spAdcr, sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName));
					OpenConnections();
					// Loads the saved temp file state and returns the domain, root and child
					// filters, the cookie container contents, the last and current start times and
					// the last report dump name. Each later real-time step depends on these
					// values.
					ADCRLib.RealTime.FileFunctions.CheckFiles(realTimePath, taskInfo.strDomainName, taskInfo.dReportingTime, ref tempFile, ref domainFilter, ref rootDomainFilter, ref realTimeCookieContainer, out childDomainFilter, out lastStartTime, out currentStartTime, out lastReportDumpName);
					// A new report dump name is formed from the current UTC time plus a fixed
					// suffix. Changes from this run are written under it, and lastReportDumpName
					// points at the previous one.
					reportDumpName = EllaVanLib.AD_Utils.ConstructFileName(DateTime.Now.ToUniversalTime());
					reportDumpName += StringTable.bzt(638508230);
					ADCRLib.RealTime.TempFileManager tempFileManager = new ADCRLib.RealTime.TempFileManager(tempFile, new ADCRLib.RealTime.TempFileSerializer());
					bool auditCheckFailed = false;
					string auditCheckError = string.Empty;
					// When this registry value matches, audit findings are still traced but never
					// copied into auditErrors, so they reach neither the AD error file nor the
					// reports.
					bool skipAuditWarnings = sessioninterfaces.Shared_Methods.GetProviderRegistryValue(sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spAdcr), StringTable.bzt(638508250), StringTable.bzt(638508212)) == StringTable.bzt(638461191);
					bool checkSchemaAuditing = ADCRLib.AD_Audit_Functions.Check_Registry_for_schema_auditing();
					// Defaults to three false entries, so if the check throws,
					// GetAuditingContaintersErrorText is never reached and the catch text is used
					// instead. Index 2 is meaningful only when checkSchemaAuditing is true.
					bool[] auditStates = new bool[3];
					try
					{
						if (Program.HighTraceLevel)
						{
							Trace.TraceInformation(StringTable.bzt(638508168));
						}
						auditStates = ADCRLib.AD_Audit_Functions.NewChechAudit(taskInfo.strDomainName, ref auditErrors, checkSchemaAuditing, Program.HighTraceLevel);
						if (Program.HighTraceLevel)
						{
							Trace.TraceInformation(auditStates[0] ? StringTable.bzt(638508154) : StringTable.bzt(638508141));
							Trace.TraceInformation(auditStates[1] ? StringTable.bzt(638508075) : StringTable.bzt(638508102));
							if (checkSchemaAuditing)
							{
								Trace.TraceInformation(auditStates[2] ? StringTable.bzt(638508059) : StringTable.bzt(638508046));
							}
						}
					}
					catch (System.Exception ex)
					{
						auditCheckFailed = true;
						auditCheckError = ADCRLib.AD_Audit_Functions.GetFormatedAuditingErrorTextFromResources(taskInfo.strDomainName, ex.Message);
						Trace.TraceError(StringTable.bzt(638508519) + auditCheckError);
						Trace.TraceError(ex.ToString());
					}
					// A failed check replaces auditErrors with the formatted exception text.
					// Otherwise a non-empty container text is wrapped in a format string, and an
					// empty one leaves auditErrors as NewChechAudit set it.
					if (!skipAuditWarnings)
					{
						if (auditCheckFailed)
						{
							auditErrors = auditCheckError;
						}
						else
						{
							string auditingContaintersErrorText = ADCRLib.AD_Audit_Functions.GetAuditingContaintersErrorText(auditStates, checkSchemaAuditing);
							if (!string.IsNullOrEmpty(auditingContaintersErrorText))
							{
								auditErrors = (string.IsNullOrEmpty(auditingContaintersErrorText) ? auditingContaintersErrorText : string.Format(MessageText.bdv(), auditingContaintersErrorText));
							}
						}
					}
					Trace.TraceInformation(StringTable.bzt(638508487));
					// errorFile is rebuilt from the data file name before collection, so the
					// collector and ProcessErrorsRealTime use the same file.
					errorFile = dataFileName + StringTable.bzt(638472590);
					CollectEventLogs(dataFileName, errorFile);
					// Contacts the ECR servers during the real-time block but, unlike
					// CollectExchange, does not run, merge or delete files. Failures are logged to
					// Trace and the AAL error file and do not stop the real-time block.
					if (taskInfo.bCollectExchange)
					{
						ADCRLib.ErrorHandlers.DefaultErrorHandler errorLogger = new ADCRLib.ErrorHandlers.DefaultErrorHandler(ADCRLib.RealTime.StringFunctions.GetAALErrorFile(dataFileName), new ADCRLib.ErrorHandlers.AALErrorFilter());
						ExchangeSnapshotManager exchangeManager = new ExchangeSnapshotManager(taskInfo, errorLogger);
						try
						{
							exchangeManager.SetWritingEnabled(true);
							if (exchangeManager.HasExchangeServers())
							{
								try
								{
									Trace.TraceInformation(StringTable.bzt(638508745));
									ADCRLib.Exchange2010.EcrPowerShell.ThrowExceptionIfPowerShell2IsNotInstalled();
									exchangeManager.ProcessServers(ADCRLib.Exchange2010.AALSnapshotServerManager.GetAALSnapshotServers(taskInfo.strDomainName, errorLogger), ADCRLib.Exchange2010.AALSnapshotServerManager.AALCollectionVersion == 1);
									Trace.TraceInformation(StringTable.bzt(638508709));
								}
								catch (System.Exception ex)
								{
									Trace.TraceError(StringTable.bzt(638508472), ex);
									errorLogger.LogError(string.Format(StringTable.bzt(638508674), ex.Message));
								}
							}
						}
						finally
						{
							if (exchangeManager != null)
							{
								exchangeManager.Dispose();
							}
						}
					}
					currentDataFile = ADCRLib.ADSnapshot.GetDataFileName(taskInfo.strSavePath, taskInfo.strDomainName);
					if (IsProviderLicensed(sessioninterfaces.eSessionProvider.spAdcr))
					{
						isFullOrFastCollection = ADCRLib.RealTime.StringFunctions.isFullOrFastCollection(taskInfo, currentStartTime, lastStartTime, forceFullCollection);
						if (isFullOrFastCollection)
						{
							Trace.TraceInformation(StringTable.bzt(638508411));
						}
						else
						{
							Trace.TraceInformation(StringTable.bzt(638508383));
						}
						// A child domain with no domain filter gets a fresh child cookie.
						// InitializeCookie walks the DirSync results to set it, and ObjectsCount
						// starts at zero so the traced count covers only this walk. A failure here
						// is traced and the run continues.
						if (!realTimeCookieContainer.bIfIsMainDomain && domainFilter == string.Empty)
						{
							try
							{
								byte[] bCookie = null;
								ADCRLib.RealTime.DirSyncConnect dirSyncConnect = new ADCRLib.RealTime.DirSyncConnect(taskInfo.strDomainName, childDomainFilter, (string[])null);
								dirSyncConnect.ObjectsCount = 0L;
								dirSyncConnect.InitializeCookie(out bCookie);
								Trace.TraceInformation(StringTable.bzt(638508323), dirSyncConnect.ObjectsCount.ToString());
								ADCRLib.RealTime.FileFunctions.CheckAndCreateWorkDirectory(realTimePath);
								ADCRLib.RealTime.FileFunctions.SetCookie(bCookie, realTimePath + ADCRLib.RealTime.FileFunctions.sChildCookieFile);
							}
							catch (System.Exception ex)
							{
								Trace.TraceError(StringTable.bzt(638508316), ex);
							}
						}
						// Real-time changes are read only when CheckFiles reports a new start
						// time. When the times match, the block is skipped, and the main cookie is
						// re-initialised later in the snapshot pass instead.
						if (lastStartTime != currentStartTime)
						{
							ADCRLib.RealTime.FileFunctions.CheckAndCreateWorkDirectory(realTimePath);
							// DirSync searches request only this single attribute. The converters
							// later expand the returned objects into change entries.
							string[] strAttributes = new string[1] { StringTable.bzt(638460796) };
							List<ADCRLib.RealTime.DirSyncChangesObject> arOnScreenChanges = new List<ADCRLib.RealTime.DirSyncChangesObject>();
							List<ADCRLib.RealTime.DirSyncChangesObject> arOnScreenChanges_Configuration = new List<ADCRLib.RealTime.DirSyncChangesObject>();
							List<ADCRLib.RealTime.DirSyncChangesObject> arOnScreenChanges_Schema = new List<ADCRLib.RealTime.DirSyncChangesObject>();
							ArrayList arlFakeADChanges = new ArrayList();
							ArrayList arlFakeADChanges_Configuration = new ArrayList();
							ArrayList arlFakeADChanges_Schema = new ArrayList();
							ADCRLib.RealTime.DirSyncDataConverter.DirSyncToADChangesConverter dirSyncToADChangesConverter = new ADCRLib.RealTime.DirSyncDataConverter.DirSyncToADChangesConverter(taskInfo.strDomainName);
							// The domain pass reads the child or main cookie according to
							// bIfIsMainDomain and saves back to the same file. Changes found here
							// update metadata and are converted to fake AD changes, and
							// ReadAndSaveChanges runs even when nothing was found.
							if (domainFilter != string.Empty)
							{
								Trace.TraceInformation(StringTable.bzt(638507769), domainFilter);
								if (!realTimeCookieContainer.bIfIsMainDomain)
								{
									realTimeCookieContainer.byteCurrentCookie = ADCRLib.RealTime.FileFunctions.GetCookie(realTimePath + ADCRLib.RealTime.FileFunctions.sChildCookieFile);
								}
								else
								{
									realTimeCookieContainer.byteCurrentCookie = ADCRLib.RealTime.FileFunctions.GetCookie(realTimePath + ADCRLib.RealTime.FileFunctions.sMainCookieFile);
								}
								ADCRLib.RealTime.DirSyncConnect domainConnection = new ADCRLib.RealTime.DirSyncConnect(taskInfo.strDomainName, domainFilter, strAttributes);
								if (!realTimeCookieContainer.bIfIsMainDomain)
								{
									domainConnection.OperateConnection(ref realTimeCookieContainer, ref arOnScreenChanges, realTimePath + ADCRLib.RealTime.FileFunctions.sChildCookieFile);
								}
								else
								{
									domainConnection.OperateConnection(ref realTimeCookieContainer, ref arOnScreenChanges, realTimePath + ADCRLib.RealTime.FileFunctions.sMainCookieFile);
								}
								domainConnection.DisconnectFromServer();
								Trace.TraceInformation(StringTable.bzt(638507708), arOnScreenChanges.Count);
								if (arOnScreenChanges.Count != 0)
								{
									ADCRLib.ActiveDirectoryMetadata.MetadataManager.UpdateAndSaveMetadata(taskInfo.strDomainName, arOnScreenChanges, realTimePath, lastReportDumpName, reportDumpName, ADCRLib.RealTime.DirSyncRoots.ADRoot);
									arlFakeADChanges = dirSyncToADChangesConverter.Convert(arOnScreenChanges, ADCRLib.LDAPOperations.LdapSearchRoots.eADRoot);
								}
								ADCRLib.RealTime.DirSyncChangesManager.ReadAndSaveChanges(arOnScreenChanges, realTimePath, lastReportDumpName, reportDumpName, ADCRLib.RealTime.DirSyncRoots.ADRoot);
								arOnScreenChanges.Clear();
							}
							else
							{
								Trace.TraceError(StringTable.bzt(638507677));
							}
							// Configuration and schema are read under the root filter with the
							// main cookie. When the container was set for a child domain, it is
							// switched to main here, with bCookieIsSet cleared, before the
							// configuration search. A skipped configuration search leaves that
							// switch undone for the schema search.
							if (rootDomainFilter != string.Empty)
							{
								if (taskInfo.bCollectConfiguration)
								{
									Trace.TraceInformation(StringTable.bzt(638507554), rootDomainFilter);
									if (!realTimeCookieContainer.bIfIsMainDomain)
									{
										realTimeCookieContainer.bIfIsMainDomain = true;
										realTimeCookieContainer.byteCurrentCookie = ADCRLib.RealTime.FileFunctions.GetCookie(realTimePath + ADCRLib.RealTime.FileFunctions.sMainCookieFile);
										realTimeCookieContainer.bCookieIsSet = false;
									}
									string configurationFilter = ADCRLib.RealTime.StringFunctions.MakeConfigurationSearchString(rootDomainFilter);
									ADCRLib.RealTime.DirSyncConnect configurationConnection = new ADCRLib.RealTime.DirSyncConnect(taskInfo.strDomainName, configurationFilter, strAttributes);
									configurationConnection.OperateConnection(ref realTimeCookieContainer, ref arOnScreenChanges_Configuration, realTimePath + ADCRLib.RealTime.FileFunctions.sMainCookieFile);
									configurationConnection.DisconnectFromServer();
									Trace.TraceInformation(StringTable.bzt(638508028), arOnScreenChanges_Configuration.Count);
									if (arOnScreenChanges_Configuration.Count != 0)
									{
										ADCRLib.ActiveDirectoryMetadata.MetadataManager.UpdateAndSaveMetadata(taskInfo.strDomainName, arOnScreenChanges_Configuration, realTimePath, lastReportDumpName, reportDumpName, ADCRLib.RealTime.DirSyncRoots.ConfigurationRoot);
										arlFakeADChanges_Configuration = dirSyncToADChangesConverter.Convert(arOnScreenChanges_Configuration, ADCRLib.LDAPOperations.LdapSearchRoots.eConfiguration);
									}
									ADCRLib.RealTime.DirSyncChangesManager.ReadAndSaveChanges(arOnScreenChanges_Configuration, realTimePath, lastReportDumpName, reportDumpName, ADCRLib.RealTime.DirSyncRoots.ConfigurationRoot);
									arOnScreenChanges_Configuration.Clear();
								}
								if (taskInfo.bCollectSchema)
								{
									Trace.TraceInformation(StringTable.bzt(638507988), rootDomainFilter);
									string schemaFilter = ADCRLib.RealTime.StringFunctions.MakeSchemaSearchString(rootDomainFilter);
									ADCRLib.RealTime.DirSyncConnect schemaConnection = new ADCRLib.RealTime.DirSyncConnect(taskInfo.strDomainName, schemaFilter, strAttributes);
									schemaConnection.OperateConnection(ref realTimeCookieContainer, ref arOnScreenChanges_Schema, realTimePath + ADCRLib.RealTime.FileFunctions.sMainCookieFile);
									schemaConnection.DisconnectFromServer();
									if (arOnScreenChanges_Schema.Count != 0)
									{
										ADCRLib.ActiveDirectoryMetadata.MetadataManager.UpdateAndSaveMetadata(taskInfo.strDomainName, arOnScreenChanges_Schema, realTimePath, lastReportDumpName, reportDumpName, ADCRLib.RealTime.DirSyncRoots.SchemaRoot);
										arlFakeADChanges_Schema = dirSyncToADChangesConverter.Convert(arOnScreenChanges_Schema, ADCRLib.LDAPOperations.LdapSearchRoots.eSchema);
									}
									ADCRLib.RealTime.DirSyncChangesManager.ReadAndSaveChanges(arOnScreenChanges_Schema, realTimePath, lastReportDumpName, reportDumpName, ADCRLib.RealTime.DirSyncRoots.SchemaRoot);
									arOnScreenChanges_Schema.Clear();
								}
							}
							else
							{
								Trace.TraceError(StringTable.bzt(638507935));
							}
							// realTimeChanges is the single list that every later real-time step
							// reads and modifies, from alert dump processing through database,
							// events and report dump.
							EllaVanLib.DataBase.AD.ADChanges realTimeChanges = new EllaVanLib.DataBase.AD.ADChanges();
							bool isADObjectPropertiesStorePopulated = false;
							string snapshotFileName = ADCRLib.ADSnapshot.GetSnapshotFileName(taskInfo.strSavePath, taskInfo.strDomainName);
							ADCRLib.ADChangeBuilder changeBuilder = new ADCRLib.ADChangeBuilder(taskInfo);
							try
							{
								// Applies the omit lists to all three converted lists before they
								// are used. A failure is recorded in errors and the unfiltered
								// lists are processed.
								changeBuilder.OmitChanges(arlFakeADChanges, arlFakeADChanges_Configuration, arlFakeADChanges_Schema);
							}
							catch (System.Exception ex)
							{
								errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
							}
							// AD changes go through the alert dump with an ObjPropsToContainer.
							// AddFakeDetails runs first, the fake lists are cleared after
							// processing, and FillObjPropsAndDeleteFakeDetails copies properties
							// into realTimeChanges. isADObjectPropertiesStorePopulated marks that
							// at least one batch was attempted.
							if (arlFakeADChanges.Count != 0)
							{
								try
								{
									ADCRLib.ObjPropsToContainer objPropsToContainer = new ADCRLib.ObjPropsToContainer();
									objPropsToContainer.AddFakeDetails(arlFakeADChanges);
									isADObjectPropertiesStorePopulated = true;
									new ADCRLib.RealTime.AlertDump.AlertDump(alertDumpFile).ProcessChangesThruAlertDump(arlFakeADChanges, snapshotFileName, taskInfo, realTimeChanges, objPropsToContainer);
									arlFakeADChanges.Clear();
									objPropsToContainer.FillObjPropsAndDeleteFakeDetails(realTimeChanges);
								}
								catch (System.Exception ex)
								{
									errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
								}
							}
							ADCRLib.Support.UnparsedMembersIssue.TraceValues(realTimeChanges);
							ADCRLib.DBReporting.ChangesToDatabaseIssues.SaveGroupsId(realTimeChanges, taskInfo.strDomainName);
							// Runs between the AD batch and the configuration and schema batches,
							// so only properties of objects added by the AD batch are filled here.
							try
							{
								ADCRLib.AsqToObjProps.FillObjProps(realTimeChanges);
							}
							catch (System.Exception ex)
							{
								Trace.TraceError(StringTable.bzt(638507789) + ex.ToString());
							}
							// Configuration and schema batches use the same alert dump without a
							// property container. The schema batch also requires bCollectSchema,
							// although its list can only be filled when that flag was set.
							if (arlFakeADChanges_Configuration.Count != 0)
							{
								try
								{
									isADObjectPropertiesStorePopulated = true;
									new ADCRLib.RealTime.AlertDump.AlertDump(alertDumpFile).ProcessChangesThruAlertDump(arlFakeADChanges_Configuration, snapshotFileName, taskInfo, realTimeChanges, null);
									arlFakeADChanges_Configuration.Clear();
								}
								catch (System.Exception ex)
								{
									errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
								}
							}
							if (taskInfo.bCollectSchema && arlFakeADChanges_Schema.Count != 0)
							{
								try
								{
									isADObjectPropertiesStorePopulated = true;
									new ADCRLib.RealTime.AlertDump.AlertDump(alertDumpFile).ProcessChangesThruAlertDump(arlFakeADChanges_Schema, snapshotFileName, taskInfo, realTimeChanges, null);
									arlFakeADChanges_Schema.Clear();
								}
								catch (System.Exception ex)
								{
									errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
								}
							}
							// Removes ECR-related entries from the AD list before it is counted,
							// traced, stored or forwarded.
							RemoveExchangeChanges(realTimeChanges, taskInfo.strDomainName);
							Trace.TraceInformation(StringTable.bzt(638507213));
							Trace.TraceInformation(StringTable.bzt(638507187), realTimeChanges.changes.Count);
							if (isADObjectPropertiesStorePopulated && IsVerboseTrace())
							{
								Trace.TraceInformation(StringTable.bzt(638507103));
								for (int i = 0; i < realTimeChanges.changes.Count; i++)
								{
									EllaVanLib.DataBase.AD.ADChangeElem changeElem = (EllaVanLib.DataBase.AD.ADChangeElem)realTimeChanges.changes[i];
									Trace.TraceInformation(StringTable.bzt(638507070), i);
									Trace.TraceInformation(StringTable.bzt(638507009), changeElem.strObjectType);
									Trace.TraceInformation(StringTable.bzt(638507498), changeElem.strObjectPath_New);
									Trace.TraceInformation(StringTable.bzt(638507507), changeElem.ctChangeType.ToString());
									Trace.TraceInformation(StringTable.bzt(638507476), changeElem.strObjectType);
									for (int j = 0; j < changeElem.arrDetails.Count; j++)
									{
										EllaVanLib.DataBase.AD.ADChangeDetails changeDetails = (EllaVanLib.DataBase.AD.ADChangeDetails)changeElem.arrDetails[j];
										Trace.TraceInformation(StringTable.bzt(638507430), changeDetails.strPropName);
										Trace.TraceInformation(StringTable.bzt(638507404), changeDetails.strOldVal);
										Trace.TraceInformation(StringTable.bzt(638507418), changeDetails.strNewVal);
									}
								}
							}
							// The start of the event file range is the snapshot file when no
							// previous data file is recorded, or otherwise the recorded file name
							// placed in the current data folder.
							if (string.IsNullOrEmpty(tempFile.sLastFileName))
							{
								previousDataFile = snapshotFileName;
							}
							else
							{
								previousDataFile = Path.Combine(ADCRLib.ADSnapshot.GetDataPath(taskInfo.strSavePath, taskInfo.strDomainName), Path.GetFileName(tempFile.sLastFileName));
							}
							List<string> eventLogFiles = new List<string>();
							ADCRLib.EventFileEngine.AdevtFileManager adevtFileManager = new ADCRLib.EventFileEngine.AdevtFileManager();
							eventLogFiles = adevtFileManager.GetEventLogNames(previousDataFile, currentDataFile);
							if (IsVerboseTrace())
							{
								Trace.TraceInformation(StringTable.bzt(638507360));
								foreach (string item in eventLogFiles)
								{
									Trace.TraceInformation(StringTable.bzt(638507356), item);
								}
								if (tempFile.lastSavedAdevtFiles != null)
								{
									Trace.TraceInformation(StringTable.bzt(638507306));
									foreach (ADCRLib.EventFileEngine.EllaVanFileByServer lastSavedAdevtFile in tempFile.lastSavedAdevtFiles)
									{
										Trace.TraceInformation(StringTable.bzt(638507292), lastSavedAdevtFile.ServerName);
										foreach (ADCRLib.EventFileEngine.EllaVanEventFile file in lastSavedAdevtFile.files)
										{
											Trace.TraceInformation(file.FullPath);
										}
									}
								}
							}
							Trace.TraceInformation(StringTable.bzt(638502628) + eventLogFiles.Count + StringTable.bzt(638451881));
							// The count is traced before and after filtering. The filter also
							// updates tempFile.lastSavedAdevtFiles by reference, so files handled
							// here are excluded from the next run once tempFile is serialized.
							eventLogFiles = latestFileFilter.FilterFilesForRealTime(eventLogFiles, new ADCRLib.EventFileEngine.EllaVanFileConverters.AdevtFileConverter(), ref tempFile.lastSavedAdevtFiles);
							Trace.TraceInformation(StringTable.bzt(638502616) + eventLogFiles.Count + StringTable.bzt(638451881));
							foreach (string item in eventLogFiles)
							{
								Trace.TraceInformation(StringTable.bzt(638507356), item);
							}
							DateTime previousSnapshotTime = ADCRLib.ADSnapshot.ParseFileName(Path.GetFileName(previousDataFile));
							DateTime currentSnapshotTime = ADCRLib.ADSnapshot.ParseFileName(Path.GetFileName(currentDataFile));
							// Recorded before import, so the next run starts its range at this
							// run's data file even if import fails.
							tempFile.sLastFileName = Path.GetFileName(currentDataFile);
							ChangeImporter changeImporter = new ChangeImporter();
							EllaVanLib.DataBase.GP.GPChanges gpChanges = new EllaVanLib.DataBase.GP.GPChanges();
							ADCRLib.RealTime.RepeatProcessing.ChangesPocketManager realTimePocketManager = ADCRLib.RealTime.RepeatProcessing.ChangesPocketManagerBuilder.GetRealTimePocketManager(taskInfo.strDomainName);
							// Changes parked by an earlier run are appended before import, so they
							// are processed together with this run's changes.
							EllaVanLib.DataBase.AD.ADChanges pocketChanges = realTimePocketManager.ReadChanges(realTimePath, true);
							if (pocketChanges != null)
							{
								realTimeChanges.changes.AddRange(pocketChanges.changes);
							}
							Trace.TraceInformation(StringTable.bzt(638502576));
							// Import merges event data into realTimeChanges with allowNewElements
							// off, then applies deletions, adds ECR events and removes computer
							// accounts. A failure is traced and rethrown, so the outer catch
							// records it and the rest of the real-time block is skipped.
							try
							{
								changeImporter.allowNewElements = false;
								changeImporter.ProcessChangeFiles(realTimeChanges, gpChanges, eventLogFiles, taskInfo.strDomainName, previousSnapshotTime, currentSnapshotTime, true);
								ADCRLib.TraceIssues.ChangesTracer.TraceChangesBorders(realTimeChanges);
								ADCRLib.ADChangeBuilder.Applay_bDeleted(realTimeChanges);
								AddExchangeEvents(realTimeChanges, previousSnapshotTime, currentSnapshotTime, tempFile.lastSavedAALFiles);
								ADCRLib.ExchangeAccountRemover.RemoveExchange2010ComputerAccountsADCR(realTimeChanges, taskInfo.strDomainName);
								lastChangeTimes = changeImporter.lastChangeTimes;
								adevtFileManager.DeleteRootDomainFiles();
							}
							catch (System.Exception ex)
							{
								Trace.TraceError(StringTable.bzt(638502500), ex.Message, ex.StackTrace);
								throw;
							}
							Trace.TraceInformation(StringTable.bzt(638502437));
							// Runs only when there are changes. The stored changes file is deleted
							// first so the saves below rewrite it.
							if (realTimeChanges.changes.Count > 0)
							{
								try
								{
									realTimePocketManager.DeleteChangesFile(realTimePath, StringTable.bzt(638502420));
									// Outside a full or fast run, changes matching this pattern
									// are saved to the pocket and removed from realTimeChanges
									// through bDoDelete. They return through ReadChanges on a
									// later run.
									if (!isFullOrFastCollection)
									{
										Trace.TraceInformation(StringTable.bzt(638502909), realTimeChanges.changes.Count);
										realTimePocketManager.GetProblematicChangesAndSave(realTimeChanges, new ADCRLib.RealTime.RepeatProcessing.etalonADChangeDetail(ADCRLib.RealTime.RepeatProcessing.NWBool.NW_NOT_VALID, ADCRLib.RealTime.RepeatProcessing.NWBool.NW_NOT_VALID, ADCRLib.RealTime.RepeatProcessing.NWBool.NW_DONT_CARE), new ADCRLib.RealTime.RepeatProcessing.etalonADChangeElem(ADCRLib.RealTime.RepeatProcessing.NWBool.NW_NOT_VALID), realTimePath, bDoDelete: true);
										Trace.TraceInformation(StringTable.bzt(638502835), realTimeChanges.changes.Count);
									}
									Trace.TraceInformation(StringTable.bzt(638502763), realTimeChanges.changes.Count);
									EllaVanLib.DataBase.AD.ADChanges problematicChanges = realTimePocketManager.GetProblematicChanges(realTimeChanges, new ADCRLib.RealTime.RepeatProcessing.etalonADChangeDetail(ADCRLib.RealTime.RepeatProcessing.NWBool.NW_DONT_CARE, ADCRLib.RealTime.RepeatProcessing.NWBool.NW_NOT_VALID, ADCRLib.RealTime.RepeatProcessing.NWBool.NW_RETURN_TRUE), new ADCRLib.RealTime.RepeatProcessing.etalonADChangeElem(ADCRLib.RealTime.RepeatProcessing.NWBool.NW_DONT_CARE), bDelete: false);
									Trace.TraceInformation(StringTable.bzt(638502704), realTimeChanges.changes.Count, problematicChanges.changes.Count);
									if (problematicChanges.changes.Count > 0)
									{
										Trace.TraceInformation(StringTable.bzt(638502081), problematicChanges.changes.Count);
										SaveReportDump(lastReportDumpName, reportDumpName, realTimePath, problematicChanges);
										tempFile.sLastReportDumpFileName = reportDumpName;
										tempFileManager.sLastReportDumpFileName = reportDumpName;
										lastReportDumpName = reportDumpName;
									}
								}
								catch (System.Exception ex)
								{
									Trace.TraceError(StringTable.bzt(638502064), ex.ToString());
								}
							}
							// Attaches monitored group names to each change. A failure is recorded
							// and the list stays usable.
							if (realTimeChanges.changes.Count > 0)
							{
								try
								{
									AddUserGroups(realTimeChanges, changeBuilder);
								}
								catch (System.Exception ex)
								{
									Trace.TraceError(StringTable.bzt(638501985), ex.Message, ex.StackTrace);
									errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
								}
							}
							if (realTimeChanges.changes.Count > 0)
							{
								ADCRLib.ADChangeBuilder propsChangeBuilder = new ADCRLib.ADChangeBuilder(taskInfo);
								propsChangeBuilder.FakeADDumper();
								// These static lists must be loaded before ProcessPropNames, which
								// runs on the same ADObject type. A ProcessPropNames failure is
								// traced and rethrown to the outer catch.
								ADCRLib.ADObject.m_OmitProps = ADCRLib.ADObject.LoadProperties(StringTable.bzt(638501921), taskInfo.strDomainName);
								ADCRLib.ADObject.m_OmitStoreProps = ADCRLib.ADObject.LoadProperties(StringTable.bzt(638501897), taskInfo.strDomainName);
								ADCRLib.ADObject.m_OmitOnRenameProps = ADCRLib.ADObject.LoadProperties(StringTable.bzt(638501906), taskInfo.strDomainName);
								Trace.TraceInformation(StringTable.bzt(638502390));
								try
								{
									propsChangeBuilder.ProcessPropNames(realTimeChanges);
									Trace.TraceInformation(StringTable.bzt(638502354), realTimeChanges.changes.Count);
									if (IsVerboseTrace())
									{
										for (int i = 0; i < realTimeChanges.changes.Count; i++)
										{
											Trace.TraceInformation(StringTable.bzt(638502249));
											EllaVanLib.DataBase.AD.ADChangeElem changeElem = (EllaVanLib.DataBase.AD.ADChangeElem)realTimeChanges.changes[i];
											Trace.TraceInformation(StringTable.bzt(638507070), i);
											Trace.TraceInformation(StringTable.bzt(638507009), changeElem.strObjectType);
											Trace.TraceInformation(StringTable.bzt(638507498), changeElem.strObjectPath_New);
											Trace.TraceInformation(StringTable.bzt(638507507), changeElem.ctChangeType.ToString());
											foreach (string key in changeElem.hWhoChanged.Keys)
											{
												Trace.TraceInformation(StringTable.bzt(638502237), key);
												Trace.TraceInformation(StringTable.bzt(638502189), changeElem.hWhoChanged[key]);
											}
											Trace.TraceInformation(StringTable.bzt(638502206), changeElem.strObjectType);
											for (int j = 0; j < changeElem.arrDetails.Count; j++)
											{
												EllaVanLib.DataBase.AD.ADChangeDetails changeDetails = (EllaVanLib.DataBase.AD.ADChangeDetails)changeElem.arrDetails[j];
												Trace.TraceInformation(StringTable.bzt(638507430), changeDetails.strPropName);
												Trace.TraceInformation(StringTable.bzt(638507404), changeDetails.strOldVal);
												Trace.TraceInformation(StringTable.bzt(638507418), changeDetails.strNewVal);
												foreach (string key in changeDetails.hWhoChanged.Keys)
												{
													Trace.TraceInformation(StringTable.bzt(638502237), key);
													Trace.TraceInformation(StringTable.bzt(638502189), changeDetails.hWhoChanged[key]);
												}
											}
										}
									}
								}
								catch (System.Exception ex)
								{
									Trace.TraceError(StringTable.bzt(638502159), ex.Message, ex.StackTrace);
									throw;
								}
								Trace.TraceInformation(StringTable.bzt(638501623));
								// Fills change-level who-changed data from the details, so the
								// rules and database steps below see it.
								ADCRLib.ProcessChangesMethods.UpdateADChangesWhoFromDetails(realTimeChanges);
								if (realTimeChanges.changes.Count > 0)
								{
									// Rules run only when at least one is enabled. They receive
									// the list returned by CloneChangesAndApply rather than
									// realTimeChanges, and a failure is added to errors.
									string[] enabledRules = ADCRLib.RealTime.CheckRealTimeRules.GetEnabledRules(ruleStorageFolder);
									if (enabledRules.Length != 0)
									{
										Trace.TraceInformation(StringTable.bzt(638501549));
										try
										{
											EllaVanLib.DataBase.AD.ADChanges ruleChanges = ChangeListUtil.CloneChangesAndApply(realTimeChanges, taskInfo.strDomainName, false);
											ADCRLib.RealTime.RulesMatchingManager rulesMatchingManager = new ADCRLib.RealTime.RulesMatchingManager();
											rulesMatchingManager.ProcessRules(ruleChanges, ruleStorageFolder, enabledRules, taskInfo, MessageText.bks(), MessageText.bku());
											Trace.TraceInformation(StringTable.bzt(638501518));
										}
										catch (System.Exception ex)
										{
											Trace.TraceError(StringTable.bzt(638501482), ex.ToString(), ex.StackTrace);
											errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
										}
									}
								}
							}
							// Database storage requires changes, the Ar_enabled key and an enabled
							// database setting. A successful upgrade sets databaseReady, so the
							// snapshot pass does not upgrade again. Changes are stored only when a
							// zero session already exists and are sorted first.
							if (realTimeChanges.changes.Count > 0 && ((ADCRLib.EllaVanRegistry.RegistryClasses.DatabaseSettingsKeys)sessioninterfaces.Common.Singleton<ADCRLib.EllaVanRegistry.RegistryClasses.RegistryKeysManager>.Instance.ManagementObjectKeys.DatabaseSettings).Ar_enabled && IsDbSettingEnabled(StringTable.bzt(638501413)))
							{
								try
								{
									UpgradeDatabase();
									databaseReady = true;
									string dbConnectString = EllaVanLib.DB_Utils.GetDBConnectString(StringTable.bzt(638467965), connectString);
									ADCRLib.DBReporting.BulkCopyManager bulkCopyManager = new ADCRLib.DBReporting.BulkCopyManager(dbConnectString, taskInfo.strDomainName, true);
									if (bulkCopyManager.IfZeroSessionExists(Program.DirectoryProductId))
									{
										ADCRLib.ADChangeCompare changeComparer = new ADCRLib.ADChangeCompare();
										realTimeChanges.changes.Sort(changeComparer);
										ADCRLib.DBReporting.ChangesToDB changesToDB = new ADCRLib.DBReporting.ChangesToDB(currentStartTime, taskInfo);
										List<sessioninterfaces.SRSConfigurationReporting.IConfRepChanges> confRepChanges = changesToDB.GetChangesList(realTimeChanges);
										bulkCopyManager.InitializeChangesStoringSession();
										bulkCopyManager.SaveChangesToDatabase(confRepChanges);
									}
									else
									{
										Trace.TraceInformation(StringTable.bzt(638501380));
									}
								}
								catch (System.Exception ex)
								{
									Trace.TraceError(StringTable.bzt(638501860), ex.Message, ex.StackTrace);
									Trace.TraceWarning(StringTable.bzt(638501803));
									errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, string.Concat(MessageText.bfc(), ex.Message), taskInfo.strDomainName));
								}
							}
							// Writes to the event log whenever the AD integration is on,
							// regardless of the database outcome.
							WriteAdChangesToScom(realTimeChanges);
							if (realTimeChanges.changes.Count > 0)
							{
								Trace.TraceInformation(StringTable.bzt(638501725), realTimeChanges.changes.Count);
								realTimePocketManager.GetProblematicChanges(realTimeChanges, new ADCRLib.RealTime.RepeatProcessing.etalonADChangeDetail(ADCRLib.RealTime.RepeatProcessing.NWBool.NW_DONT_CARE, ADCRLib.RealTime.RepeatProcessing.NWBool.NW_NOT_VALID, ADCRLib.RealTime.RepeatProcessing.NWBool.NW_RETURN_TRUE), new ADCRLib.RealTime.RepeatProcessing.etalonADChangeElem(ADCRLib.RealTime.RepeatProcessing.NWBool.NW_DONT_CARE), bDelete: true);
								Trace.TraceInformation(StringTable.bzt(638501648), realTimeChanges.changes.Count);
							}
							// Merges this run's changes onto the previous report dump when it
							// exists. Cookies are saved only after all processing, so a failure
							// earlier in the block keeps the old cookies and the same changes are
							// read again next run.
							SaveReportDump(lastReportDumpName, reportDumpName, realTimePath, realTimeChanges);
							try
							{
								realTimeCookieContainer.SaveCookiesToFiles(realTimePath);
							}
							catch (System.Exception ex)
							{
								errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message, taskInfo.strDomainName));
							}
							tempFile.sLastReportDumpFileName = reportDumpName;
							tempFileManager.sLastReportDumpFileName = reportDumpName;
						}
					}
				}
				catch (System.Exception ex)
				{
					errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, ex.Message?.Replace(System.Environment.NewLine, StringTable.bzt(638456865))?.Trim(), taskInfo.strDomainName));
				}
				// Runs even when the real-time block failed, so errors gathered so far reach the
				// error file.
				ADCRLib.RealTime.ErrorsProcessing.ADCRErrorManager.ProcessErrorsRealTime(errors, errorFile, lastChangeTimes, currentStartTime, taskInfo, tempFile, Program.License);
				// Writes run-wide errors when any integration is on. The AD filters and AD
				// resource are always used, even when only the GP or ECR flag triggered the write.
				if (errors.Count > 0 && Program.IsFullVersion && (taskInfo.bSCOMIntegrationADCR || (taskInfo.bCollectGP && taskInfo.bSCOMIntegrationGPCR) || (taskInfo.bCollectExchange && taskInfo.bSCOMIntegrationECR)))
				{
					ADCRLib.EllaVanSCOMLog.SCOMEventWriterCommon.WriteEvents(scomFiltersPath, StringTable.bzt(638508943), taskInfo.strDomainName, errors, ADCRLib.ResourceEx.SCOM_ADCR, errors);
				}
			}
			isFullOrFastCollection = ADCRLib.RealTime.StringFunctions.isFullOrFastCollection(taskInfo, currentStartTime, lastStartTime, forceFullCollection);
			try
			{
				// The snapshot pass saves an AD dump with scan version 3, then builds adSession
				// from it. collectionTime is taken from the dump name here.
				if (isFullOrFastCollection)
				{
					Trace.TraceInformation(StringTable.bzt(638501109));
					int iADScanVersion = 3;
					ADCRLib.ADSnapshot.SaveSnapshot(taskInfo, out adDumpFile, out adErrorFile, Program.IsFullVersion, iADScanVersion);
					ADCRLib.DBReporting.ChangesToDatabaseIssues.SaveGroupsId(taskInfo.strDomainName);
					// Snapshot-time error processing runs only in the full version and only when
					// the start times differ.
					if (currentStartTime != lastStartTime && Program.IsFullVersion)
					{
						ADCRLib.RealTime.ErrorsProcessing.ADCRErrorManager.ProcessErrors(errors, adErrorFile, lastChangeTimes, currentStartTime, taskInfo, tempFile, rootDomainFilter, Program.License);
					}
					adSession = ADCRLib.ADSnaps_Shared_functions.GetDumpSession(adDumpFile, adErrorFile, sessioninterfaces.eSessionProvider.spAdcr, taskInfo.strDomainName);
					collectionTime = ADCRLib.ADSnapshot.ParseFileName(adDumpFile);
					// Audit findings are appended to the AD error file. When the write fails, they
					// go to the application event log instead.
					if (!string.IsNullOrEmpty(auditErrors))
					{
						try
						{
							StreamWriter streamWriter = new StreamWriter(adErrorFile, append: true);
							streamWriter.WriteLine(auditErrors);
							streamWriter.Close();
						}
						catch (System.Exception)
						{
							EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), auditErrors);
						}
					}
					try
					{
						// Keeps iMonthsToSave times 31 days of dumps when history is saved,
						// otherwise 4 days. Example: 6 months gives 186 days.
						ADCRLib.ADSnapshot.ManageOldDumps(adDumpFile, taskInfo.bSaveHistory ? (taskInfo.iMonthsToSave * 31) : 4);
					}
					catch (System.Exception ex)
					{
						EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), string.Format(MessageText.bjd(), ex.Message));
					}
					// When the start times match, a fresh main cookie is built from the root
					// configuration container, so the next real-time read starts from this
					// snapshot. A failure is only traced.
					if (currentStartTime == lastStartTime && taskInfo.mbFullVersion)
					{
						try
						{
							byte[] bCookie = null;
							string rootDomainDN = EllaVanLib.ADChangeSecure.GetRootDomainDName(taskInfo.strDomainName);
							string configurationFilter = ADCRLib.RealTime.StringFunctions.MakeConfigurationSearchString(rootDomainDN);
							ADCRLib.RealTime.DirSyncConnect dirSyncConnect = new ADCRLib.RealTime.DirSyncConnect(taskInfo.strDomainName, configurationFilter, (string[])null);
							dirSyncConnect.ObjectsCount = 0L;
							dirSyncConnect.InitializeCookie(out bCookie);
							Trace.TraceInformation(StringTable.bzt(638508323), dirSyncConnect.ObjectsCount.ToString());
							ADCRLib.RealTime.FileFunctions.CheckAndCreateWorkDirectory(realTimePath);
							ADCRLib.RealTime.FileFunctions.SetCookie(bCookie, realTimePath + ADCRLib.RealTime.FileFunctions.sMainCookieFile);
						}
						catch (System.Exception ex)
						{
							Trace.TraceError(StringTable.bzt(638508316), ex);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				taskInfo.strError = StringTable.bzt(638501074) + ex.Message;
				Trace.TraceError(StringTable.bzt(638501017) + ex.Message + StringTable.bzt(638500967) + ex.StackTrace);
				string snapshotErrorMessage = StringTable.bzt(638500982) + ex.Message;
				adSession = CreateSession(startTimeUtc, snapshotErrorMessage, sessioninterfaces.eSessionProvider.spAdcr);
				if (!string.IsNullOrEmpty(snapshotErrorMessage))
				{
					try
					{
						StreamWriter streamWriter = new StreamWriter(adErrorFile, append: true);
						streamWriter.WriteLine(snapshotErrorMessage);
						streamWriter.Close();
					}
					catch (System.Exception)
					{
						EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), snapshotErrorMessage);
					}
				}
			}
			Trace.TraceInformation(StringTable.bzt(638500949));
			string gpErrorMessage = string.Empty;
			// GP, ECR, reporting, database, sessions and mail all run only in a full or fast run.
			if (isFullOrFastCollection)
			{
				if (Program.IsFullVersion && taskInfo.bCollectGP && taskInfo.bSCOMIntegrationGPCR)
				{
					gpScomWriter.WriteStartStatus();
				}
				if (taskInfo.bCollectGP)
				{
					Trace.TraceInformation(StringTable.bzt(638500878));
					try
					{
						// When EnableGPO returns false, no GP work happens and no error is
						// recorded. When the management console is missing, an error naming this
						// machine and domain is added instead.
						if (ADCRLib.GPSnapshot.EnableGPO())
						{
							if (ADCRLib.GPSnapshot.IsGPMCInstalled())
							{
								List<sessioninterfaces.ErrorProcessing.EllaVanError> gpErrors = ADCRLib.GPSnapshot.SaveSnapshotAndHandleErrors(taskInfo, collectionTime, out gpDumpFile, out gpErrorFile);
								gpReport.Errors.AddRange(gpErrors);
								gpSession = ADCRLib.ADSnaps_Shared_functions.GetDumpSession(gpDumpFile, gpErrorFile, sessioninterfaces.eSessionProvider.spGpcr, taskInfo.strDomainName);
								try
								{
									ADCRLib.GPSnapshot.ManageOldDumps(adDumpFile, taskInfo.bSaveHistory ? (taskInfo.iMonthsToSave * 31) : 4);
								}
								catch (System.Exception ex)
								{
									EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), string.Format(MessageText.bjd(), ex.Message));
								}
							}
							else
							{
								gpErrorMessage = string.Concat(StringTable.bzt(638501355), MessageText.bjn());
								gpReport.Errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, gpErrorMessage, string.Format(StringTable.bzt(638501322), System.Environment.MachineName.ToLower(), taskInfo.strDomainName)));
							}
						}
					}
					catch (System.Exception ex)
					{
						taskInfo.strErrorGP = StringTable.bzt(638501336) + ex.Message;
						Trace.TraceError(StringTable.bzt(638501259) + ex.Message + StringTable.bzt(638500967) + ex.StackTrace);
						gpErrorMessage = gpErrorMessage + StringTable.bzt(638501259) + ex.Message;
						gpReport.Errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, taskInfo.strErrorGP, taskInfo.strDomainName));
					}
					if (!string.IsNullOrEmpty(gpErrorMessage))
					{
						gpSession = CreateSession(startTimeUtc, gpErrorMessage, sessioninterfaces.eSessionProvider.spGpcr);
					}
					Trace.TraceInformation(StringTable.bzt(638501265));
				}
				else
				{
					// Clears this database setting when GP is not collected, so the next GP
					// database step does a full load.
					SetDbSetting(StringTable.bzt(638501194), 0);
				}
				if (taskInfo.bCollectExchange)
				{
					// The writer is passed only when ECR integration is on; otherwise
					// CollectExchange receives null and writes no statuses or events.
					CollectExchange(adDumpFile, (Program.IsFullVersion && taskInfo.bSCOMIntegrationECR) ? ecrScomWriter : null, startTimeUtc, ref ecrErrorFile, ref ecrSession);
				}
				Trace.TraceInformation(StringTable.bzt(638501155));
				bool reportOption = false;
				string reportAttachment = string.Empty;
				string gpAttachment = string.Empty;
				EllaVanLib.DataBase.AD.ADChanges adChanges = null;
				EllaVanLib.DataBase.GP.GPChanges gpReportChanges = null;
				EllaVanLib.DataBase.AD.ADChanges ecrChanges = null;
				try
				{
					// The previous dump is looked up only when an AD dump name exists. After a
					// failed snapshot it stays empty.
					string previousDump = string.Empty;
					if (adDumpFile.Length > 0)
					{
						previousDump = ADCRLib.ADSnapshot.GetPreviousDump(adDumpFile);
					}
					string rootDomainName = string.Empty;
					string domainController = string.Empty;
					try
					{
						EllaVanLib.AD_Utils.GetDomainParameters(taskInfo.strDomainName, ref rootDomainName, ref domainController);
					}
					catch
					{
					}
					// Points at the report dump file for this run. GenerateReports reads it back
					// when mbFullVersion is set, and retention then cleans that folder.
					string reportDumpPath = Path.Combine(realTimePath, reportDumpName) + StringTable.bzt(638501150);
					GenerateReports(previousDump, adDumpFile, adErrorFile, rootDomainName, reportOption, auditErrors, reportDumpPath, ecrErrorFile, ref reportAttachment, ref adChanges, ref gpReportChanges, ref ecrChanges);
					ADCRLib.FileRetentionManager.DeleteOldFiles(taskInfo.bSaveHistory, taskInfo.iMonthsToSave, realTimePath, reportDumpPath, StringTable.bzt(638504685));
					if (taskInfo.bCollectGP && ADCRLib.GPSnapshot.EnableGPO())
					{
						gpAttachment = ADCRLib.GPSnapshot.GetAttach(adErrorFile);
					}
				}
				catch (System.Exception ex)
				{
					Trace.TraceInformation(StringTable.bzt(638504697) + ex.ToString());
					if (string.IsNullOrEmpty(taskInfo.strError))
					{
						taskInfo.strError = string.Format(MessageText.bgo(), ex.Message);
						EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), taskInfo.strError);
					}
					if (string.IsNullOrEmpty(taskInfo.strErrorGP))
					{
						taskInfo.strErrorGP = string.Format(MessageText.bgo(), ex.Message);
						EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), taskInfo.strErrorGP);
					}
					if (string.IsNullOrEmpty(taskInfo.strErrorEcr))
					{
						taskInfo.strErrorEcr = string.Format(MessageText.bgo(), ex.Message);
						EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), taskInfo.strErrorEcr);
					}
					sessioninterfaces.ErrorProcessing.EllaVanError error = new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, taskInfo.strError, taskInfo.strDomainName);
					errors.Add(error);
					ecrReport.Errors.Add(error);
					gpReport.Errors.Add(error);
				}
				Trace.TraceInformation(StringTable.bzt(638504665));
				string provider = string.Empty;
				Trace.TraceInformation(StringTable.bzt(638504624));
				// When Ar_enabled is off, the GP setting is cleared. Otherwise the database is
				// upgraded unless the real-time block already did it, and a failure becomes the
				// database error on all three reports.
				if (Program.IsFullVersion)
				{
					if (!((ADCRLib.EllaVanRegistry.RegistryClasses.DatabaseSettingsKeys)sessioninterfaces.Common.Singleton<ADCRLib.EllaVanRegistry.RegistryClasses.RegistryKeysManager>.Instance.ManagementObjectKeys.DatabaseSettings).Ar_enabled)
					{
						SetDbSetting(StringTable.bzt(638501194), 0);
						Trace.TraceInformation(StringTable.bzt(638504598));
					}
					else if (!databaseReady)
					{
						try
						{
							UpgradeDatabase();
							databaseReady = true;
						}
						catch (System.Exception ex)
						{
							Trace.TraceError(StringTable.bzt(638504524), ex);
							SetDatabaseError(string.Concat(MessageText.bfc(), ex.Message, StringTable.bzt(638473104), MessageText.blo()));
						}
					}
				}
				if (databaseReady && isFullOrFastCollection)
				{
					// The support hook, account-expiry processing and change save run in this
					// order on adChanges before any zero session work.
					ADCRLib.SupportChangesManager.SaveChanges(taskInfo.strDomainName, adChanges, ADCRLib.SupportBreakpoints.BeforeDatabaseSave);
					ADCRLib.DBReporting.ChangesToDatabaseIssues.ProcessAccountExpires(ref adChanges);
					SaveChangesToDatabase(adChanges, gpReportChanges, ecrChanges, collectionTime);
					if (databaseReady)
					{
						string dbConnectName = Program.DirectoryProductName + StringTable.bzt(638457612) + sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName);
						string dbConnectString = EllaVanLib.DB_Utils.GetDBConnectString(StringTable.bzt(638467965), dbConnectName);
						try
						{
							if (IsProviderLicensed(sessioninterfaces.eSessionProvider.spAdcr))
							{
								ADCRLib.DBReporting.BulkCopyManager bulkCopyManager = new ADCRLib.DBReporting.BulkCopyManager(dbConnectString, taskInfo.strDomainName, true);
								bool zeroSessionExists = bulkCopyManager.IfZeroSessionExists(Program.DirectoryProductId);
								// The AD snapshot is written as a zero session when the first
								// setting is enabled, or when the second is enabled and no zero
								// session exists. IsSnapshotRefreshNeeded then decides whether the
								// existing session is replaced.
								if (IsDbSettingEnabled(StringTable.bzt(638504511)) || (IsDbSettingEnabled(StringTable.bzt(638501413)) && !zeroSessionExists))
								{
									DateTime snapshotTime = EllaVanLib.AD_Utils.ParseDateTime(adDumpFile, string.Empty);
									DateTime zeroSessionTime = bulkCopyManager.GetZeroSessionFullDateTime(Program.DirectoryProductId);
									bool refreshNeeded = IsSnapshotRefreshNeeded(snapshotTime, zeroSessionTime);
									if (refreshNeeded)
									{
										Trace.TraceInformation(StringTable.bzt(638504459));
										bulkCopyManager.DeleteZeroSession(Program.DirectoryProductId);
										ADCRLib.DBReporting.SnapshotProcessor snapshotProcessor = new ADCRLib.DBReporting.SnapshotProcessor(taskInfo, bulkCopyManager);
										bulkCopyManager.InitializeDatabaseStoringSession();
										snapshotProcessor.SnapshotToDatabase(adDumpFile);
										Trace.TraceInformation(StringTable.bzt(638504957));
									}
								}
							}
						}
						catch (System.Exception ex)
						{
							string dbError = MessageText.bfc() + ex.Message;
							Trace.TraceInformation(dbError);
							Trace.TraceInformation(StringTable.bzt(638466999) + ex.StackTrace);
							SetDatabaseError(dbError + StringTable.bzt(638473104) + MessageText.blo());
						}
						if (taskInfo.bCollectGP && IsProviderLicensed(sessioninterfaces.eSessionProvider.spGpcr) && IsDbSettingEnabled(StringTable.bzt(638504907)))
						{
							try
							{
								ADCRLib.DBReportingGPO.BulkCopyManagerGPO bulkCopyManagerGPO = new ADCRLib.DBReportingGPO.BulkCopyManagerGPO(dbConnectString, taskInfo.strDomainName, true);
								bool zeroSessionExists = bulkCopyManagerGPO.IfZeroSessionExists(Program.GroupPolicyProductId);
								// A full GP load replaces the zero session when none exists or
								// when the setting is off, and it then sets the setting to 1.
								// Otherwise only the GPOs named in this run's changes are
								// rewritten.
								if (!zeroSessionExists || !IsDbSettingEnabled(StringTable.bzt(638501194)))
								{
									if (zeroSessionExists)
									{
										bulkCopyManagerGPO.DeleteZeroSession(Program.GroupPolicyProductId);
									}
									ADCRLib.DBReportingGPO.SnapshotProcessorGPO snapshotProcessorGPO = new ADCRLib.DBReportingGPO.SnapshotProcessorGPO(taskInfo, bulkCopyManagerGPO);
									bulkCopyManagerGPO.InitializeDatabaseStoringSession();
									snapshotProcessorGPO.SnapshotToDatabase(gpDumpFile);
									SetDbSetting(StringTable.bzt(638501194), 1);
								}
								else
								{
									// Added and modified GPOs are rewritten, and modified and
									// deleted ones are removed. A modified GPO is in both lists,
									// so it is removed and then written again. Example: changes
									// Added A, Modified B, Deleted C give updated {A, B} and
									// removed {B, C}.
									if (gpReportChanges != null && gpReportChanges.changes != null && gpReportChanges.changes.Count > 0)
									{
										List<string> updatedGpos = new List<string>();
										foreach (EllaVanLib.DataBase.GP.GPChangeElem change in gpReportChanges.changes)
										{
											if (change.ctChangeType == EllaVanLib.DataBase.ChangeType.Modified || change.ctChangeType == EllaVanLib.DataBase.ChangeType.Added)
											{
												updatedGpos.Add(change.strGPOGuid);
											}
										}
										List<string> removedGpos = new List<string>();
										foreach (EllaVanLib.DataBase.GP.GPChangeElem change in gpReportChanges.changes)
										{
											if (change.ctChangeType == EllaVanLib.DataBase.ChangeType.Modified || change.ctChangeType == EllaVanLib.DataBase.ChangeType.Deleted)
											{
												removedGpos.Add(change.strGPOGuid);
											}
										}
										ADCRLib.DBReportingGPO.SnapshotProcessorGPO snapshotProcessorGPO = new ADCRLib.DBReportingGPO.SnapshotProcessorGPO(taskInfo, bulkCopyManagerGPO, updatedGpos);
										if (removedGpos != null && removedGpos.Count > 0)
										{
											snapshotProcessorGPO.RemoveGPOs(removedGpos);
										}
										bulkCopyManagerGPO.InitializeDatabaseStoringSession();
										snapshotProcessorGPO.SnapshotToDatabase(gpDumpFile);
									}
								}
							}
							catch (System.Exception ex)
							{
								string dbError = MessageText.bfc() + ex.Message;
								Trace.TraceInformation(dbError);
								Trace.TraceInformation(StringTable.bzt(638466999) + ex.StackTrace);
								SetDatabaseError(dbError + StringTable.bzt(638473104) + MessageText.blo());
							}
						}
					}
				}
				else if (!string.IsNullOrEmpty(EllaVanLib.DB_Utils.UncompatibleDB))
				{
					Trace.TraceWarning(EllaVanLib.DB_Utils.UncompatibleDB);
					SetDatabaseError(EllaVanLib.DB_Utils.UncompatibleDB);
				}
				ADCRLib.ADSnaps_Shared_functions.UpdateErrorField(adSession, adDumpFile, adErrorFile);
				if (Program.IsFullVersion && ((ADCRLib.EllaVanRegistry.RegistryClasses.DatabaseSettingsKeys)sessioninterfaces.Common.Singleton<ADCRLib.EllaVanRegistry.RegistryClasses.RegistryKeysManager>.Instance.ManagementObjectKeys.DatabaseSettings).Ar_enabled)
				{
					Trace.TraceInformation(StringTable.bzt(638504913));
					// Queries the subscriptions and adds log location warnings or service errors
					// to each report before sessions are saved and mail is sent.
					AddLogLocationErrors(adReport.Errors, gpReport.Errors, ecrReport.Errors);
					Trace.TraceInformation(StringTable.bzt(638504836));
				}
				if (IsProviderLicensed(sessioninterfaces.eSessionProvider.spAdcr))
				{
					if (Program.IsFullVersion && taskInfo.bSCOMIntegrationECR && ecrChanges != null && ecrChanges.changes != null)
					{
						ADCRLib.EllaVanSCOMLog.ADCRSCOMEventLog ecrScomLog = new ADCRLib.EllaVanSCOMLog.ECRSCOMEventLog();
						ecrScomLog.LoadFilters(scomFiltersPath, StringTable.bzt(638508997));
						ecrScomLog.WriteChangesToEventLog(ecrChanges, taskInfo.strDomainName, ADCRLib.ResourceEx.SCOM_ECR);
						Trace.TraceInformation(StringTable.bzt(638504827));
					}
					if (Program.IsFullVersion && taskInfo.bSCOMIntegrationGPCR && gpReportChanges != null && gpReportChanges.changes != null)
					{
						ADCRLib.EllaVanSCOMLog.GPCRSCOMEventLog gpScomLog = new ADCRLib.EllaVanSCOMLog.GPCRSCOMEventLog();
						gpScomLog.LoadFilters(scomFiltersPath, StringTable.bzt(638504790));
						gpScomLog.WriteChangesToEventLog(gpReportChanges, taskInfo.strDomainName, ADCRLib.ResourceEx.SCOM_GPCR);
						Trace.TraceInformation(StringTable.bzt(638504761));
					}
				}
				// Persists real-time state after the snapshot pass. A forced run leaves
				// dtLastADCRStart unchanged. An empty report dump under a new name becomes the
				// next base, and tempFile is serialized both before and after
				// ProcessRealTimeFiles.
				if (taskInfo.mbFullVersion)
				{
					try
					{
						if (!forceFullCollection)
						{
							tempFile.dtLastADCRStart = currentStartTime;
						}
						tempFile.sLastFileName = Path.GetFileName(currentDataFile);
						DateTime lastBaseSnap = DateTime.MinValue;
						DateTime lastIncrementalSnap = DateTime.MinValue;
						ADCRLib.RealTime.FileFunctions.GetSnapshotsDateTime(taskInfo.strSavePath, taskInfo.strDomainName, out lastBaseSnap, out lastIncrementalSnap);
						EllaVanLib.DataBase.AD.ADChanges emptyChanges = new EllaVanLib.DataBase.AD.ADChanges();
						reportDumpName = EllaVanLib.AD_Utils.ConstructFileName(DateTime.Now.ToUniversalTime());
						reportDumpName += StringTable.bzt(638508230);
						ADCRLib.RealTime.FileFunctions.ProcessReportDump(emptyChanges, realTimePath, reportDumpName);
						tempFile.sLastReportDumpFileName = reportDumpName;
						ADCRLib.RealTime.FileFunctions.SerializeTempFile(tempFile);
						ADCRLib.RealTime.FileFunctions.ClearRTAlertDumpFile(alertDumpFile);
						ChangeCleaner.DropCoveredPocketChanges(taskInfo, lastIncrementalSnap, lastBaseSnap);
						ADCRLib.RealTime.FileFunctions.ClearUnnecessaryFiles(taskInfo.strSavePath, taskInfo.strDomainName, lastIncrementalSnap, lastBaseSnap);
						RealTimeFileProcessor.ProcessRealTimeFiles(taskInfo, tempFile);
						ADCRLib.RealTime.FileFunctions.SerializeTempFile(tempFile);
					}
					catch (System.Exception ex)
					{
						Trace.TraceError(StringTable.bzt(638464954), ex.Message, ex.StackTrace);
					}
				}
				// Sessions are saved AD first. MergeSessionErrors then prefixes the AD error text
				// to the GP and ECR sessions and raises their status to match. A save failure is
				// added to that provider's report.
				if (Program.IsFullVersion)
				{
					try
					{
						if (adSession != null)
						{
							AppendAdSessionErrors(adSession, provider, adDbErrorMessage);
							ADCRLib.SessionManager sessionManager = new ADCRLib.SessionManager(sessioninterfaces.eSessionProvider.spAdcr, taskInfo.strSavePath, taskInfo.strDomainName);
							sessionManager.SaveSession(adSession);
						}
						Trace.TraceInformation(StringTable.bzt(638504725));
					}
					catch (System.Exception ex)
					{
						string content = string.Format(StringTable.bzt(638504188), ex.Message);
						adReport.Errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, content, taskInfo.strDomainName));
						Trace.TraceError(StringTable.bzt(638504156), ex.ToString());
					}
					try
					{
						if (gpSession != null)
						{
							MergeSessionErrors(adSession, gpSession);
							AppendGpSessionErrors(gpSession, provider, gpDbErrorMessage);
							ADCRLib.SessionManager sessionManager = new ADCRLib.SessionManager(sessioninterfaces.eSessionProvider.spGpcr, taskInfo.strSavePath, taskInfo.strDomainName);
							sessionManager.SaveSession(gpSession);
						}
						Trace.TraceInformation(StringTable.bzt(638504127));
					}
					catch (System.Exception ex)
					{
						string content = string.Format(StringTable.bzt(638504188), ex.Message);
						gpReport.Errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, content, taskInfo.strDomainName));
						Trace.TraceError(StringTable.bzt(638504070), ex.ToString());
					}
					try
					{
						if (ecrSession != null)
						{
							MergeSessionErrors(adSession, ecrSession);
							AppendExchangeSessionErrors(ecrSession, provider, ecrDbErrorMessage);
							ADCRLib.SessionManager sessionManager = new ADCRLib.SessionManager(sessioninterfaces.eSessionProvider.spECR, taskInfo.strSavePath, taskInfo.strDomainName);
							sessionManager.SaveSession(ecrSession);
						}
						Trace.TraceInformation(StringTable.bzt(638504033));
					}
					catch (System.Exception ex)
					{
						string content = string.Format(StringTable.bzt(638504188), ex.Message);
						ecrReport.Errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, content, taskInfo.strDomainName));
						Trace.TraceError(StringTable.bzt(638504009), ex.ToString());
					}
				}
				Trace.TraceInformation(StringTable.bzt(638503973));
				// Filters the GP error list before it is written to events and mailed.
				ADCRLib.RealTime.FileFunctions.OmitErrors(gpReport.Errors, taskInfo.strDomainName);
				if (Program.IsFullVersion && taskInfo.bCollectGP && taskInfo.bSCOMIntegrationGPCR && gpReport.Errors.Count > 0)
				{
					ADCRLib.EllaVanSCOMLog.SCOMEventWriterCommon.WriteEvents(scomFiltersPath, StringTable.bzt(638504790), taskInfo.strDomainName, gpReport.Errors, ADCRLib.ResourceEx.SCOM_GPCR, errors);
					gpScomWriter.SetCurrentStatus(gpReport.Errors);
				}
				Trace.TraceInformation(StringTable.bzt(638503943));
				// Mails all three reports, whether or not the steps above recorded errors.
				ReportWriter reportWriter = new ReportWriter();
				reportWriter.SendReportsMail(taskInfo, adDumpFile, adErrorFile, adReport.ToString(), reportAttachment, gpAttachment, ecrErrorFile, gpReport.ToString(), ecrReport.ToString());
				Trace.TraceInformation(StringTable.bzt(638504447));
			}
			// The AD status uses the run-wide errors list and is written even when the snapshot
			// pass was skipped. The GP status is closed only when that pass ran.
			if (Program.IsFullVersion && taskInfo.bSCOMIntegrationADCR)
			{
				adScomWriter.SetCurrentStatus(errors);
				adScomWriter.WriteCurrentStatus();
				Trace.TraceInformation(StringTable.bzt(638504403));
			}
			if (Program.IsFullVersion && isFullOrFastCollection)
			{
				if (taskInfo.bCollectGP && taskInfo.bSCOMIntegrationGPCR)
				{
					gpScomWriter.WriteCurrentStatus();
				}
				Trace.TraceInformation(StringTable.bzt(638504344));
			}
		}
		else
		{
			// Reached when the task could not be loaded. The event log and the trace both receive
			// the same message.
			EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), MessageText.bgk());
			Trace.TraceError(MessageText.bgk());
		}
		if (!string.IsNullOrEmpty(taskInfo.strError))
		{
			EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), string.Format(MessageText.bfz(), taskInfo.strError));
		}
	}

	/// <summary>
	/// Queries events between the two snapshot times, keeps those that pass the domain filter and
	/// writes them into changes. The saved file list comes from tempFile.lastSavedAALFiles.
	/// </summary>
	private void AddExchangeEvents(EllaVanLib.DataBase.AD.ADChanges changes, DateTime startTime, DateTime endTime, List<ADCRLib.EventFileEngine.EllaVanFileByServer> savedFiles)
	{
		EventQueryProvider queryProvider = new EventQueryProvider(taskInfo);
		List<ADCRLib.Exchange2010.AALResult._Event> events = queryProvider.GetEvents(startTime, endTime, savedFiles, true);
		events = TaskFilter.FilterEvents(events, new DomainEventFilter(taskInfo.strDomainName));
		ExchangeChangesWriter.WriteEvents(changes, events, taskInfo, true);
	}

	private void RemoveExchangeChanges(EllaVanLib.DataBase.AD.ADChanges changes, string domainName)
	{
		new ADCRLib.ReportCreatorStub(domainName).RemoveECRFromAD(changes, domainName, false);
	}

	/// <summary>
	/// Writes only in the full version with AD integration and a non-null list. It passes the
	/// result of CloneChangesAndApply, not changes, to PrepareChanges and the event writer.
	/// </summary>
	private void WriteAdChangesToScom(EllaVanLib.DataBase.AD.ADChanges changes)
	{
		bool canWrite = taskInfo != null && Program.IsFullVersion && taskInfo.bSCOMIntegrationADCR && changes != null && changes.changes != null;
		if (canWrite)
		{
			EllaVanLib.DataBase.AD.ADChanges scomChanges = ChangeListUtil.CloneChangesAndApply(changes, taskInfo.strDomainName, false);
			ADCRLib.AlertEngine.ChangesToAlertsIssues.PrepareChanges(scomChanges);
			ADCRLib.EllaVanSCOMLog.ADCRSCOMEventLog scomLog = new ADCRLib.EllaVanSCOMLog.ADCRSCOMEventLog();
			scomLog.LoadFilters(scomFiltersPath, StringTable.bzt(638508943));
			scomLog.WriteChangesToEventLog(scomChanges, taskInfo.strDomainName, ADCRLib.ResourceEx.SCOM_ADCR);
			Trace.TraceInformation(StringTable.bzt(638504256));
		}
	}

	/// <summary>
	/// The factory picks a collector for the domain. Logs go under the save path, with the time
	/// stamp file derived from dataFileName, and collection errors go to errorFile.
	/// </summary>
	private void CollectEventLogs(string dataFileName, string errorFile)
	{
		ADCRLib.EventCollectorEngine.ILogCollector collector = ADCRLib.EventCollectorEngine.LogCollectorFactory.GetCollector(taskInfo.strDomainName);
		collector.CollectLogs(taskInfo.strSavePath, taskInfo.strDomainName, ADCRLib.ADSnapshot.GetTimeStampFile(dataFileName), errorFile, taskInfo.bUseAgents);
		Trace.TraceInformation(StringTable.bzt(638504252));
	}

	/// <summary>
	/// Returns true when the snapshot is newer than the zero session by more than the registry day
	/// count, which defaults to 1, or when the count is 0. Example: 10 days newer with "7" gives
	/// true; with "14" it gives false. Any exception, including a non-numeric value, returns true.
	/// </summary>
	private bool IsSnapshotRefreshNeeded(DateTime snapshotTime, DateTime zeroSessionTime)
	{
		try
		{
			bool result = false;
			string encodedManObjName = ADCRLib.EllaVanRegistry.RegistryMethods.GetEncodedManagedObjectName(taskInfo.strDomainName);
			string registryKey = ADCRLib.EllaVanRegistry.RegistryMethods.GetRegistryKey(encodedManObjName, StringTable.bzt(638467965), ADCRLib.EllaVanRegistry.RegistryKeys.DaysToUpdateSnapshot.ToString());
			Trace.TraceInformation(StringTable.bzt(638504208), registryKey);
			if (DateTime.Compare(snapshotTime, zeroSessionTime) > 0)
			{
				TimeSpan timeSpan = snapshotTime - zeroSessionTime;
				int days = 1;
				if (!string.IsNullOrEmpty(registryKey))
				{
					days = Convert.ToInt32(registryKey);
				}
				result = days == 0 || timeSpan.TotalDays > days;
			}
			return result;
		}
		catch (System.Exception ex)
		{
			Trace.TraceWarning(StringTable.bzt(638503670), ex.ToString());
			return true;
		}
	}

	/// <summary>
	/// With no previous name, a new dump is written. With an existing previous file, changes are
	/// merged onto it under the new name. When the previous file is missing, a warning is recorded
	/// and a new dump is written, so changes are never dropped.
	/// </summary>
	private void SaveReportDump(string lastDumpName, string newDumpName, string realTimePath, EllaVanLib.DataBase.AD.ADChanges changes)
	{
		if (string.IsNullOrEmpty(lastDumpName))
		{
			ADCRLib.RealTime.FileFunctions.ProcessReportDump(changes, realTimePath, newDumpName);
		}
		else if (System.IO.File.Exists(Path.Combine(realTimePath, lastDumpName + StringTable.bzt(638501150))))
		{
			ADCRLib.RealTime.FileFunctions.ProcessReportDump(changes, realTimePath, lastDumpName, newDumpName, StringTable.bzt(638501150));
		}
		else
		{
			Trace.TraceWarning(StringTable.bzt(638503591), lastDumpName);
			string content = StringTable.bzt(638503521) + lastDumpName + StringTable.bzt(638503518);
			errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Warning, content, taskInfo.strDomainName));
			ADCRLib.RealTime.FileFunctions.ProcessReportDump(changes, realTimePath, newDumpName);
		}
	}

	/// <summary>
	/// Sets the same message as a separate error object on all three reports. Each call replaces
	/// the previous database error.
	/// </summary>
	private void SetDatabaseError(string message)
	{
		adReport.DataBaseError = new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, message, taskInfo.strDomainName);
		gpReport.DataBaseError = new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, message, taskInfo.strDomainName);
		ecrReport.DataBaseError = new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, message, taskInfo.strDomainName);
	}

	/// <summary>
	/// Appends both texts when non-empty and raises the status to at least Warning without lowering
	/// it. Example: an Ok session with a database error becomes Warning, and an Error session stays
	/// Error.
	/// </summary>
	private void AppendExchangeSessionErrors(ADCRLib.one_session session, string providerError, string dbError)
	{
		if (!string.IsNullOrEmpty(providerError))
		{
			session.ErrorText += providerError;
			if (session.Status < sessioninterfaces.SessionStatus.Warning)
			{
				session.Status = sessioninterfaces.SessionStatus.Warning;
			}
		}
		if (!string.IsNullOrEmpty(dbError))
		{
			session.ErrorText += dbError;
			if (session.Status < sessioninterfaces.SessionStatus.Warning)
			{
				session.Status = sessioninterfaces.SessionStatus.Warning;
			}
		}
	}

	/// <summary>
	/// Saves each provider's changes only when licensed and non-empty. GP and ECR also need their
	/// collection flags and program switches. Any failure becomes the database error on all
	/// reports, and changes saved before it stay saved.
	/// </summary>
	private void SaveChangesToDatabase(EllaVanLib.DataBase.AD.ADChanges adChanges, EllaVanLib.DataBase.GP.GPChanges gpChanges, EllaVanLib.DataBase.AD.ADChanges ecrChanges, DateTime sessionTime)
	{
		string connectName = Program.DirectoryProductName + StringTable.bzt(638457612) + sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName);
		Trace.TraceInformation(StringTable.bzt(638503475));
		Trace.TraceInformation(StringTable.bzt(638503441), (adChanges != null) ? adChanges.changes.Count : 0, (gpChanges != null) ? gpChanges.changes.Count : 0, (ecrChanges != null) ? ecrChanges.changes.Count : 0);
		ADCRLib.DBReporting.DBSaverEngine.DatabaseSaver databaseSaver = new ADCRLib.DBReporting.DBSaverEngine.DatabaseSaver();
		try
		{
			ADCRLib.DBReporting.ChangesToDatabaseIssues.PrepareChanges(adChanges, taskInfo);
			if (IsProviderLicensed(sessioninterfaces.eSessionProvider.spAdcr) && adChanges != null && adChanges.changes.Count > 0)
			{
				databaseSaver.SaveToDB(adChanges, sessionTime, Program.DirectoryProductId, connectName, taskInfo.strDomainName);
			}
			if (taskInfo.bCollectGP && Program.buf && Program.IsFullVersion && IsProviderLicensed(sessioninterfaces.eSessionProvider.spGpcr) && gpChanges != null && gpChanges.changes.Count > 0)
			{
				databaseSaver.SaveToDB(gpChanges, sessionTime, Program.GroupPolicyProductId, connectName, taskInfo.strDomainName);
			}
			if (taskInfo.bCollectExchange && Program.IsEcrEnabled && Program.IsFullVersion && IsProviderLicensed(sessioninterfaces.eSessionProvider.spECR) && ecrChanges != null && ecrChanges.changes.Count > 0)
			{
				databaseSaver.SaveToDB(ecrChanges, sessionTime, Program.MailServerProductId, connectName, taskInfo.strDomainName);
			}
		}
		catch (System.Exception ex)
		{
			string dbError = MessageText.bfc() + ex.Message;
			Trace.TraceInformation(dbError);
			Trace.TraceInformation(StringTable.bzt(638466999) + ex.StackTrace);
			SetDatabaseError(dbError + StringTable.bzt(638473104) + MessageText.blo());
		}
	}

	/// <summary>
	/// Does nothing when either session is null or the source has no error text. Otherwise the
	/// source text is put in front of the target text and the target status is raised to the source
	/// status when lower.
	/// </summary>
	private void MergeSessionErrors(ADCRLib.one_session sourceSession, ADCRLib.one_session targetSession)
	{
		if (!(sourceSession == null || targetSession == null) && !string.IsNullOrEmpty(sourceSession.ErrorText))
		{
			targetSession.ErrorText = sourceSession.ErrorText + targetSession.ErrorText;
			if (targetSession.Status < sourceSession.Status)
			{
				targetSession.Status = sourceSession.Status;
			}
		}
	}

	/// <summary>
	/// Same rule as AppendExchangeSessionErrors, applied to the GP session.
	/// </summary>
	private void AppendGpSessionErrors(ADCRLib.one_session session, string providerError, string dbError)
	{
		if (!string.IsNullOrEmpty(providerError))
		{
			session.ErrorText += providerError;
			if (session.Status < sessioninterfaces.SessionStatus.Warning)
			{
				session.Status = sessioninterfaces.SessionStatus.Warning;
			}
		}
		if (!string.IsNullOrEmpty(dbError))
		{
			session.ErrorText += dbError;
			if (session.Status < sessioninterfaces.SessionStatus.Warning)
			{
				session.Status = sessioninterfaces.SessionStatus.Warning;
			}
		}
	}

	/// <summary>
	/// Same rule as AppendExchangeSessionErrors, applied to the AD session.
	/// </summary>
	private void AppendAdSessionErrors(ADCRLib.one_session session, string providerError, string dbError)
	{
		if (!string.IsNullOrEmpty(providerError))
		{
			session.ErrorText += providerError;
			if (session.Status < sessioninterfaces.SessionStatus.Warning)
			{
				session.Status = sessioninterfaces.SessionStatus.Warning;
			}
		}
		if (!string.IsNullOrEmpty(dbError))
		{
			session.ErrorText += dbError;
			if (session.Status < sessioninterfaces.SessionStatus.Warning)
			{
				session.Status = sessioninterfaces.SessionStatus.Warning;
			}
		}
	}

	/// <summary>
	/// For each licensed provider, asks ReportWriter for its subscription and adds a warning per
	/// returned log path. GP and ECR are queried only when collected. Network and SOAP failures on
	/// AD get their own prefix, and every other failure becomes a service error.
	/// </summary>
	private void AddLogLocationErrors(List<sessioninterfaces.ErrorProcessing.EllaVanError> adErrors, List<sessioninterfaces.ErrorProcessing.EllaVanError> gpErrors, List<sessioninterfaces.ErrorProcessing.EllaVanError> ecrErrors)
	{
		ReportWriter reportWriter = new ReportWriter();
		string[] logPaths;
		if (IsProviderLicensed(sessioninterfaces.eSessionProvider.spAdcr))
		{
			try
			{
				logPaths = null;
				reportWriter.SendAdSubscription(taskInfo, out logPaths);
				if (logPaths != null && logPaths.Length > 0)
				{
					foreach (string logPath in logPaths)
					{
						AddLogLocationWarning(adErrors, logPath);
					}
				}
			}
			catch (System.Web.Services.Protocols.SoapException ex)
			{
				AddFormattedError(adErrors, ex.Message, StringTable.bzt(638503844));
				Trace.TraceError(StringTable.bzt(638503825) + ex.ToString());
			}
			catch (System.Net.WebException ex)
			{
				AddFormattedError(adErrors, ex.Message, StringTable.bzt(638503844));
				Trace.TraceError(StringTable.bzt(638503825) + ex.ToString());
			}
			catch (System.Exception ex)
			{
				AddServiceError(adErrors, ex.Message);
				Trace.TraceError(StringTable.bzt(638503749) + ex.ToString());
			}
		}
		if (IsProviderLicensed(sessioninterfaces.eSessionProvider.spECR))
		{
			try
			{
				logPaths = null;
				if (taskInfo.bCollectExchange)
				{
					reportWriter.SendExchangeSubscription(taskInfo, out logPaths);
				}
				if (logPaths != null && logPaths.Length > 0)
				{
					foreach (string logPath in logPaths)
					{
						AddLogLocationWarning(ecrErrors, logPath);
					}
				}
			}
			catch (System.Exception ex)
			{
				AddServiceError(ecrErrors, ex.Message);
				Trace.TraceError(StringTable.bzt(638503716) + ex.ToString());
			}
		}
		if (IsProviderLicensed(sessioninterfaces.eSessionProvider.spGpcr))
		{
			try
			{
				logPaths = null;
				if (taskInfo.bCollectGP)
				{
					reportWriter.SendGpSubscription(taskInfo, out logPaths);
				}
				if (logPaths != null && logPaths.Length > 0)
				{
					foreach (string logPath in logPaths)
					{
						AddLogLocationWarning(gpErrors, logPath);
					}
				}
			}
			catch (System.Exception ex)
			{
				AddServiceError(gpErrors, ex.Message);
				Trace.TraceError(StringTable.bzt(638503691) + ex.ToString());
			}
		}
	}

	/// <summary>
	/// Uses the fixed service prefix, so all services report through one format.
	/// </summary>
	private void AddServiceError(List<sessioninterfaces.ErrorProcessing.EllaVanError> errorList, string message)
	{
		AddFormattedError(errorList, message, StringTable.bzt(638503147));
	}

	/// <summary>
	/// prefix plus a fixed format is used as the format string, with message as its argument, so
	/// the prefix itself must not contain stray braces.
	/// </summary>
	private void AddFormattedError(List<sessioninterfaces.ErrorProcessing.EllaVanError> errorList, string message, string prefix)
	{
		errorList.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Error, string.Format(prefix + StringTable.bzt(638503118), message), taskInfo.strDomainName));
	}

	/// <summary>
	/// Log locations are added as warnings, not errors, so they do not raise the error count used
	/// by the event writers.
	/// </summary>
	private void AddLogLocationWarning(List<sessioninterfaces.ErrorProcessing.EllaVanError> errorList, string logPath)
	{
		errorList.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(sessioninterfaces.ErrorProcessing.ErrorTypes.Warning, string.Format(StringTable.bzt(638503105), logPath), taskInfo.strDomainName));
	}

	/// <summary>
	/// Builds the AD, GP and ECR report bodies from the dump diff. With mbFullVersion it replaces
	/// adChanges with the report dump contents, drops duplicates and rebuilds the AD body from
	/// them. Finally it loads file errors into all three reports.
	/// </summary>
	public void GenerateReports(string previousDump, string currentDump, string errorFile, string rootDomainName, bool reportOption, string auditErrors, string reportDumpPath, string ecrErrorFile, ref string reportAttachment, ref EllaVanLib.DataBase.AD.ADChanges adChanges, ref EllaVanLib.DataBase.GP.GPChanges gpChanges, ref EllaVanLib.DataBase.AD.ADChanges ecrChanges)
	{
		Trace.TraceInformation(StringTable.bzt(638503098));
		ChangeReportGenerator reportGenerator = new ChangeReportGenerator();
		reportGenerator.exchangeReportPath = ecrErrorFile;
		string adContent = string.Empty;
		string gpContent = string.Empty;
		adContent = reportGenerator.BuildReport(previousDump, currentDump, errorFile, taskInfo.strError, taskInfo.strErrorGP, ref reportAttachment, rootDomainName, ref adChanges, ref gpChanges, ref ecrChanges, ref gpContent, reportOption, auditErrors);
		adReport.Content = adContent;
		gpReport.Content = gpContent;
		ecrReport.Content = reportGenerator.exchangeReport.ToString();
		if (taskInfo.mbFullVersion)
		{
			Trace.TraceInformation(StringTable.bzt(638503061));
			Trace.TraceInformation(StringTable.bzt(638503028), reportDumpPath);
			adChanges = ADCRLib.ChangesMerger.GetADChangesFromFiles(new string[1] { reportDumpPath });
			ADCRLib.ADChangeCompare comparer = new ADCRLib.ADChangeCompare();
			comparer.FilterDuplicateChanges(adChanges);
			// The body is rebuilt when the read returned changes. previousDump is never null in
			// the shown caller, so that half of the test does not change the result there.
			if (adChanges != null || previousDump == null)
			{
				adContent = reportGenerator.CompareAdChanges(errorFile, taskInfo.strError, ref reportAttachment, rootDomainName, reportOption, auditErrors, adChanges);
				adReport.Content = adContent;
			}
		}
		LoadErrorsFromFiles(taskInfo.strDomainName, errorFile);
	}

	/// <summary>
	/// Keeps only the entries of changes that match a reference entry by SID, GUID and change type,
	/// in reference order. It takes the larger who-changed table and removes each match from
	/// changes so it is matched once. An empty input is returned as is, and on an exception the
	/// partly reduced input is returned.
	/// </summary>
	private EllaVanLib.DataBase.AD.ADChanges MergeChanges(EllaVanLib.DataBase.AD.ADChanges changes, EllaVanLib.DataBase.AD.ADChanges referenceChanges)
	{
		try
		{
			if (changes.changes.Count == 0)
			{
				return changes;
			}
			EllaVanLib.DataBase.AD.ADChanges merged = new EllaVanLib.DataBase.AD.ADChanges();
			foreach (EllaVanLib.DataBase.AD.ADChangeElem reference in referenceChanges.changes)
			{
				int index = 0;
				while (index < changes.changes.Count)
				{
					EllaVanLib.DataBase.AD.ADChangeElem changeElem = (EllaVanLib.DataBase.AD.ADChangeElem)changes.changes[index];
					if (changeElem.ObjectSid == reference.ObjectSid && changeElem.strObjectGuid == reference.strObjectGuid && changeElem.ctChangeType == reference.ctChangeType)
					{
						if (changeElem.hWhoChanged.Count < reference.hWhoChanged.Count)
						{
							changeElem.hWhoChanged = reference.hWhoChanged;
						}
						merged.changes.Add(changeElem);
						break;
					}
					index++;
				}
				if (index < changes.changes.Count)
				{
					changes.changes.RemoveAt(index);
				}
			}
			changes = merged;
		}
		catch (System.Exception ex)
		{
			Trace.TraceWarning(StringTable.bzt(638502952), ex.ToString());
		}
		return changes;
	}

	/// <summary>
	/// Skips blank lines. A line starting with the marker has its first eight characters cut off
	/// and becomes a warning; every other line is an error.
	/// </summary>
	private void AddExchangeErrors(List<ScanTask.OutputLine> lines)
	{
		foreach (ScanTask.OutputLine line in lines)
		{
			if (!string.IsNullOrEmpty(line.Text.Trim()))
			{
				bool isError = true;
				string text = line.Text;
				if (text.StartsWith(StringTable.bzt(638502942)))
				{
					text = text.Substring(8);
					isError = false;
				}
				ecrReport.Errors.Add(new sessioninterfaces.ErrorProcessing.EllaVanError(isError ? sessioninterfaces.ErrorProcessing.ErrorTypes.Error : sessioninterfaces.ErrorProcessing.ErrorTypes.Warning, text, taskInfo.strDomainName));
			}
		}
	}

	/// <summary>
	/// Loads the error file, copies types from matching run-wide errors and adds the same entries
	/// to all three reports.
	/// </summary>
	private void LoadErrorsFromFiles(string domainName, string errorFile)
	{
		List<sessioninterfaces.ErrorProcessing.EllaVanError> loadedErrors = errorsManager.LoadErrorsFromFiles(domainName, new string[1] { errorFile });
		SyncErrorTypes(ref loadedErrors);
		adReport.Errors.AddRange(loadedErrors);
		gpReport.Errors.AddRange(loadedErrors);
		ecrReport.Errors.AddRange(loadedErrors);
	}

	/// <summary>
	/// Builds a session marked Error with the given time, provider and text. FillCollectionFields
	/// completes the domain fields, so callers only supply what failed.
	/// </summary>
	public ADCRLib.one_session CreateSession(DateTime generatedTime, string errorText, sessioninterfaces.eSessionProvider provider)
	{
		ADCRLib.one_session session = new ADCRLib.one_session();
		session.DateTimeGenerated = generatedTime;
		session.Provider = provider;
		session.ErrorText = errorText;
		session.Status = sessioninterfaces.SessionStatus.Error;
		ADCRLib.ADSnaps_Shared_functions.FillCollectionFields(session, taskInfo.strDomainName);
		return session;
	}

	/// <summary>
	/// Builds the ECR dump name from the AD dump name with its last extension replaced, applies the
	/// omit list, runs the scan and cleans old snapshots and events. An AD dump name with no dot
	/// makes Substring throw, which lands in the outer catch and fills strErrorEcr.
	/// </summary>
	private ScanTask RunExchangeScan(string adDumpFile)
	{
		ScanTask scanTask = null;
		try
		{
			string rootDomainName = string.Empty;
			string domainController = string.Empty;
			EllaVanLib.AD_Utils.GetDomainParameters(taskInfo.strDomainName, ref rootDomainName, ref domainController);
			string dumpFile = adDumpFile.Substring(0, adDumpFile.LastIndexOf('.'));
			dumpFile = dumpFile + ADCRLib.Exchange2010.EcrGlobals.DumpFileExt();
			Trace.TraceInformation(StringTable.bzt(638503405) + dumpFile);
			scanTask = new ScanTask(taskInfo, dumpFile);
			string listName = ADCRLib.EllaVanLists.EllaVanListNames.ListName[ADCRLib.EllaVanLists.UserListNames.OmitExchangeList];
			string ellaVanFileFolder = sessioninterfaces.Shared_Methods.GetEllaVanFileFolder(sessioninterfaces.eSessionProvider.spAdcr, sessioninterfaces.EllaVanFolders.Default, string.Empty, listName);
			Trace.TraceInformation(StringTable.bzt(638503408), Path.Combine(ellaVanFileFolder, listName));
			ADCRLib.EllaVanLists.OmitContainer omitContainer = new ADCRLib.EllaVanLists.OmitContainer(new ADCRLib.EllaVanLists.TxtFileReader(Path.Combine(ellaVanFileFolder, listName)), false);
			scanTask.SetOmitList(omitContainer);
			scanTask.Run();
			// Cleanup failures are logged and do not change the result, so a completed scan is
			// still returned.
			try
			{
				for (int i = 0; i < scanTask.GetOutputFiles().Count; i++)
				{
					// Keeps iMonthsToSave times 31 days when history is saved, otherwise 4 days,
					// the same rule used for AD and GP dumps.
					int daysToKeep = taskInfo.bSaveHistory ? (taskInfo.iMonthsToSave * 31) : 4;
					ScanTask.CleanOldSnapshots(scanTask.GetOutputFiles()[i], daysToKeep);
					string auditingPath = ADCRLib.CommonSharedFunctions.GetExchangeAuditingPath(taskInfo.strSavePath, taskInfo.strDomainName);
					if (Directory.Exists(auditingPath))
					{
						ADCRLib.ADSnapshot.DeleteOldEvents(auditingPath, daysToKeep);
					}
				}
			}
			catch (System.Exception ex)
			{
				EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.bzt(638476015), string.Format(MessageText.bje(), ex.Message));
				Trace.TraceError(string.Format(MessageText.bjd(), ex.Message));
			}
		}
		catch (System.Exception ex)
		{
			taskInfo.strErrorEcr = StringTable.bzt(638503332) + ex.Message;
			Trace.TraceError(StringTable.bzt(638503314) + ex.ToString());
		}
		return scanTask;
	}

	/// <summary>
	/// Picks the license text for an old license generation or an expired license, otherwise the
	/// default, and mails the same body as the AD, GP and ECR report with no files attached.
	/// </summary>
	public void ReportLicenseStatus()
	{
		string provider = MessageText.bhf();
		if (Program.License.IsOldLicenseGeneration)
		{
			provider = EllaVanLib.LicenseHelper.GetOldLicenseGenerationText(true, StringTable.bzt(638484220), Program.License.licenseSupportExpired);
		}
		else if (Program.License.IsLicenseExpired)
		{
			provider = MessageText.bex();
		}
		ReportWriter objEmailReporter = new ReportWriter();
		string body = MessageText.bks();
		body += MessageText.bku();
		body += string.Format(MessageText.bfz(), StringTable.bzt(638503245) + provider + StringTable.bzt(638503255));
		body += StringTable.bzt(638503201);
		body += string.Format(MessageText.bia(), ChangeReportGenerator.ResolveHostAndDomain());
		body += MessageText.bkt();
		body += MessageText.bkr();
		objEmailReporter.SendReportsMail(taskInfo, string.Empty, string.Empty, body, string.Empty, string.Empty, string.Empty, body, body);
	}

	/// <summary>
	/// Sends the license report only when the task file loads.
	/// </summary>
	public void RunLicenseCheck(string[] args)
	{
		if (LoadTaskInfo(args))
		{
			ReportLicenseStatus();
		}
	}

	/// <summary>
	/// Uses args[0] minus its first four characters as the mutex name. When a mutex with that name
	/// exists, a warning is traced and the process exits with code 0. When OpenExisting throws, a
	/// new owned mutex is created and waited on.
	/// </summary>
	protected void EnsureSingleInstance(string[] args)
	{
		string name = args[0].Substring(4);
		try
		{
			instanceMutex = System.Threading.Mutex.OpenExisting(name);
			try
			{
				Trace.TraceWarning(string.Format(MessageText.blt(), name));
			}
			catch
			{
			}
			System.Environment.Exit(0);
		}
		catch
		{
			instanceMutex = new System.Threading.Mutex(true, name);
			instanceMutex.WaitOne();
		}
	}

	/// <summary>
	/// Accepts only a first argument that starts with the expected marker and takes the rest after
	/// four characters as the task file path. Any load failure is traced and returns false, and
	/// taskInfo may be partly filled.
	/// </summary>
	protected bool LoadTaskInfo(string[] args)
	{
		try
		{
			if (args.Length > 0 && args[0].IndexOf(StringTable.bzt(638489019)) == 0)
			{
				string taskFile = args[0].Substring(4);
				ADCRLib.ConfigFileEngine.TaskInfoXMLManager taskInfoXMLManager = new ADCRLib.ConfigFileEngine.TaskInfoXMLManager();
				taskInfoXMLManager.LoadTaskInfo(taskFile, ref taskInfo);
				Program.CurrentTaskInfo = taskInfo;
				taskInfoXMLManager.TraceTaskInfo(taskInfo, StringTable.bzt(638503216));
				return true;
			}
		}
		catch (System.Exception ex)
		{
			Trace.TraceError(StringTable.bzt(638503188), ex.ToString());
		}
		return false;
	}

	/// <summary>
	/// Returns false when Ar_enabled is off, when the setting is missing, or when it equals the off
	/// value. Any other value counts as enabled.
	/// </summary>
	private bool IsDbSettingEnabled(string settingName)
	{
		string connectString = Program.DirectoryProductName + StringTable.bzt(638457612) + sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName);
		if (EllaVanLib.DB_Utils.GetAREnabled(StringTable.bzt(638467965), connectString))
		{
			object registryDBSetting = EllaVanLib.DB_Utils.GetRegistryDBSetting(StringTable.bzt(638467965), connectString, settingName);
			if (registryDBSetting == null)
			{
				return false;
			}
			Trace.TraceInformation(StringTable.bzt(638514891), settingName, registryDBSetting.ToString());
			if (registryDBSetting.ToString() == StringTable.bzt(638452344))
			{
				Trace.TraceInformation(StringTable.bzt(638514859), settingName);
				return false;
			}
			Trace.TraceInformation(StringTable.bzt(638514873), settingName);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Writes the value to the same connection entry that IsDbSettingEnabled reads.
	/// </summary>
	private void SetDbSetting(string settingName, int value)
	{
		string connectString = Program.DirectoryProductName + StringTable.bzt(638457612) + sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName);
		EllaVanLib.DB_Utils.SetRegistryDBSetting(StringTable.bzt(638467965), connectString, settingName, value);
	}

	/// <summary>
	/// The report is sent when the shared-memory or registry trigger matches, and again when
	/// ProcessLicense2 returns true, so one call can send it twice.
	/// </summary>
	public void CheckLicenseAndSharedMemory(string[] args)
	{
		if (LoadTaskInfo(args))
		{
			bool reportRequested = false;
			if (Program.IsFullVersion)
			{
				EllaVanLib.SharedMemory.SharedMemoryClass sharedMemoryClass = new EllaVanLib.SharedMemory.SharedMemoryClass(StringTable.bzt(638514831));
				string sharedValue = (string)sharedMemoryClass.ReadFromSM<string>();
				if (!string.IsNullOrEmpty(sharedValue) && sharedValue == StringTable.bzt(638508912))
				{
					reportRequested = true;
					sharedMemoryClass.RemoveObject();
				}
				if (!reportRequested)
				{
					reportRequested = sessioninterfaces.Shared_Methods.GetProviderRegistryValue(sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spAdcr), StringTable.bzt(638508265), StringTable.bzt(638452344)) == StringTable.bzt(638461191);
				}
			}
			if (reportRequested)
			{
				ReportLicenseStatus();
			}
			if (ADCRLib.RealTime.FileFunctions.ProcessLicense2(taskInfo, bAddToSessionList: false, bIsBackgroundRT: true))
			{
				ReportLicenseStatus();
			}
		}
	}

	/// <summary>
	/// Splits each who-changed key at the first backslash into domain and user, looks up the user's
	/// groups and keeps those matching monitored names case-insensitively. A key without a
	/// backslash makes Substring throw, and the empty catch skips that key.
	/// </summary>
	private void AddUserGroups(EllaVanLib.DataBase.AD.ADChanges changes, ADCRLib.ADChangeBuilder changeBuilder)
	{
		foreach (EllaVanLib.DataBase.AD.ADChangeElem change in changes.changes)
		{
			foreach (string key in change.hWhoChanged.Keys)
			{
				try
				{
					string userName = key.Substring(key.IndexOf('\\') + 1);
					string domainName = key.Substring(0, key.IndexOf('\\'));
					List<string> userGroupMembership = changeSecure.GetUserGroupMembership(domainName, userName);
					List<string> monitoredGroups = new List<string>();
					foreach (string group in userGroupMembership)
					{
						foreach (string memberOfKey in changeBuilder.MemberOftxt.Keys)
						{
							if (string.Compare(memberOfKey, group, ignoreCase: true) == 0)
							{
								monitoredGroups.Add(memberOfKey);
							}
						}
					}
					// The list is stored only when at least one group matched. Each key overwrites
					// the entry left by the previous key for the same change.
					if (monitoredGroups.Count > 0)
					{
						change.htObjProps[StringTable.bzt(638514796)] = monitoredGroups;
					}
				}
				catch
				{
				}
			}
		}
	}

	/// <summary>
	/// Throws for any provider other than AD, GP and ECR. It returns true only for an unexpired
	/// evaluation license whose feature flag is false, or an unexpired enterprise license whose
	/// flag is true; every other combination, including any expired license, returns false.
	/// </summary>
	public static bool IsProviderLicensed(sessioninterfaces.eSessionProvider provider)
	{
		if (provider != sessioninterfaces.eSessionProvider.spAdcr && provider != sessioninterfaces.eSessionProvider.spGpcr && provider != sessioninterfaces.eSessionProvider.spECR)
		{
			throw new System.ArgumentException(string.Format(StringTable.bzt(638514805), provider.ToString()));
		}
		bool result = false;
		sessioninterfaces.License.ADCR_License aDCR_License = new sessioninterfaces.License.ADCR_License(Program.License);
		switch (provider)
		{
		case sessioninterfaces.eSessionProvider.spAdcr:
			result = aDCR_License.IsADCREnabled();
			break;
		case sessioninterfaces.eSessionProvider.spGpcr:
			result = aDCR_License.IsGPCREnabled();
			break;
		case sessioninterfaces.eSessionProvider.spECR:
			result = aDCR_License.IsECREnabled();
			break;
		}
		if (!Program.License.IsLicenseExpired)
		{
			if (Program.License.IsEval() && !result)
			{
				return true;
			}
			if (Program.License.isEnterprise && result)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// For each loaded error, takes the type of a run-wide error with the same message. When
	/// several match, the last one in errors wins.
	/// </summary>
	private void SyncErrorTypes(ref List<sessioninterfaces.ErrorProcessing.EllaVanError> loadedErrors)
	{
		foreach (sessioninterfaces.ErrorProcessing.EllaVanError loadedError in loadedErrors)
		{
			for (int i = 0; i < errors.Count; i++)
			{
				if (errors[i].Message == loadedError.Message)
				{
					loadedError.Type = errors[i].Type;
				}
			}
		}
	}

	/// <summary>
	/// Reads server, database, security mode and credentials from the connection entry and decodes
	/// the stored password. It registers the three product ids with the install scripts path and
	/// lets CheckAndUpgradeDatabase bring the schema to Program.DatabaseVersion. Any failure throws
	/// to the caller.
	/// </summary>
	private void UpgradeDatabase()
	{
		string connectString = Program.DirectoryProductName + StringTable.bzt(638457612) + sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName);
		string sqlServer = EllaVanLib.DB_Utils.GetSQLServer(StringTable.bzt(638467965), connectString);
		string sqlDatabase = EllaVanLib.DB_Utils.GetSQLDatabase(StringTable.bzt(638467965), connectString);
		bool integratedSecurity = EllaVanLib.DB_Utils.GetDBIntegratedSecurity(StringTable.bzt(638467965), connectString);
		string userName = EllaVanLib.DB_Utils.GetDBUserName(StringTable.bzt(638467965), connectString);
		string password = EllaVanLib.DB_Utils.GetDBPassword(StringTable.bzt(638467965), connectString);
		password = EllaVanLib.AD_Utils.DecodeString(password);
		string path = Path.Combine(sessioninterfaces.Shared_Methods.GetProviderIntallPath(sessioninterfaces.eSessionProvider.spAdcr), StringTable.bzt(638514743));
		List<EllaVanLib.Database.ProductDatabaseInfo> products = new List<EllaVanLib.Database.ProductDatabaseInfo>();
		products.Add(new EllaVanLib.Database.ProductDatabaseInfo(Program.DirectoryProductId, Program.DirectoryProductName));
		products.Add(new EllaVanLib.Database.ProductDatabaseInfo(Program.GroupPolicyProductId, Program.GroupPolicyProductName));
		products.Add(new EllaVanLib.Database.ProductDatabaseInfo(Program.MailServerProductId, Program.MailServerProductName));
		EllaVanLib.DatabaseManager.CheckAndUpgradeDatabase(sqlServer, sqlDatabase, integratedSecurity, userName, password, Program.DatabaseVersion, products, path);
	}

	/// <summary>
	/// Opens the task domain first, then resolves the root domain and opens it only when its name
	/// differs. Errors are only traced, so the run continues without those connections.
	/// </summary>
	private void OpenConnections()
	{
		try
		{
			connection.OpenConnection(taskInfo.strDomainName);
			string rootDomainDNameFromProperty = EllaVanLib.ADChangeSecure.GetRootDomainDNameFromProperty(taskInfo.strDomainName);
			string rootDomainName = string.Empty;
			string domainController = string.Empty;
			EllaVanLib.AD_Utils.GetDomainParameters(rootDomainDNameFromProperty, ref rootDomainName, ref domainController);
			if (!rootDomainName.Equals(taskInfo.strDomainName))
			{
				connection.OpenConnection(rootDomainName);
			}
		}
		catch (System.Exception ex)
		{
			Trace.TraceError(string.Format(StringTable.bzt(638514689), ex.Message));
		}
	}

	/// <summary>
	/// Closes every connection held by the singleton. A failure is traced, not thrown.
	/// </summary>
	public void CloseConnections()
	{
		try
		{
			connection.CloseExistingConnections();
		}
		catch (System.Exception ex)
		{
			Trace.TraceError(string.Format(StringTable.bzt(638515144), ex.Message));
		}
	}
}
