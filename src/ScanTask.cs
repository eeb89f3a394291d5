/*
 * Runs an Exchange scan over the servers of one domain, writes the results to a dump file and
 * reads the dump's companion error file back as output lines. It also offers static helpers that
 * name, date, find and delete snapshot files in a folder, check a directory connection and add
 * detail to audit events. Run builds a ResultProcessor from the dump path, task info and omit
 * list. RunChecks checks the directory connection, lists the forest's Exchange servers and passes
 * each one through four collectors that write through one FnLog. Run then creates the companion
 * file if needed, removes temp files and reads the companion file. ProcessEvents uses a
 * ResultProcessor with no output path to rewrite each event's originating server and add NT4 and
 * distinguished-name forms of users found in modified properties.
 */
using ADCRLib;
using ADCRLib.Configurations.Exchange;
using ADCRLib.Exchange2010;
using ADCRLib.EllaVanLists;

using EllaVanLib;
using EllaVanLib.NameTranslate;

using sessioninterfaces;
using sessioninterfaces.Common;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;

/// <summary>
/// Holds the state of one scan: its inputs, the output paths and the lines read from the companion
/// error file once Run has finished.
/// </summary>
public sealed class ScanTask
{
    /// <summary>
    /// Passed unchanged to the ResultProcessor; its strDomainName picks the domain that is scanned.
    /// </summary>
    private CTaskInfo taskInfo;

    /// <summary>
    /// Target path of the dump; Run passes it to the ResultProcessor as the FnLog output path.
    /// </summary>
    public string dumpFile;

    /// <summary>
    /// Run appends the processor's output path here and later reads element 0, so the first path
    /// added is the one post-processed.
    /// </summary>
    private List<string> outputFiles = new List<string>();

    /// <summary>
    /// Filled by Run with one entry per line of the companion error file, each with severity 0.
    /// </summary>
    private List<ScanTask.OutputLine> outputLines = new List<ScanTask.OutputLine>();

    /// <summary>
    /// Collector error texts found in this container are kept out of the dump; see IsErrorOmitted.
    /// </summary>
    private OmitContainer omitList = new OmitContainer();

    public ScanTask(CTaskInfo taskInfo, string dumpFile)
    {

        this.outputFiles.Clear();
        this.taskInfo = taskInfo;
        this.dumpFile = dumpFile;
    }

    /// <summary>
    /// Set once during the type's static initialization, so the check runs once per process rather
    /// than once per task.
    /// </summary>
    private static bool powerShell2Installed = EcrPowerShell.PowerShell2IsInstalled();

    /// <summary>
    /// Returns the task's own list, so a caller that changes it also changes what Run reads at
    /// element 0.
    /// </summary>
    public List<string> GetOutputFiles()
    {
        return this.outputFiles;
    }

    public List<ScanTask.OutputLine> GetOutputLines()
    {
        return this.outputLines;
    }

    public OmitContainer GetOmitList()
    {
        return this.omitList;
    }

    /// <summary>
    /// Has an effect only if called before Run, because Run hands this.omitList to the processor
    /// when it builds it.
    /// </summary>
    public void SetOmitList(OmitContainer omit)
    {
        this.omitList = omit;
    }

    /// <summary>
    /// The order matters: the scan writes the dump, DumpErrorProcess makes sure the companion file
    /// exists and removes temp files, and only then is the companion file read into outputLines.
    /// </summary>
    public void Run()
    {
        Trace.TraceInformation(StringTable.Get(638512084));

        try
        {
            String time = StringTable.Get(638512020);
            DateTime t = DateTime.Now;
            Trace.TraceInformation(time + t.ToLongTimeString());

            // The constructor already queries the property mapper, so a failure here reaches the
            // outer catch and is rethrown.
            ScanTask.ResultProcessor processor = new ScanTask.ResultProcessor(this.dumpFile, this.taskInfo, this.omitList);

            // RunChecks catches its own exceptions and writes them to the dump, so Run carries on
            // to post-processing even after a failed scan.
            processor.RunChecks();

            this.outputFiles.Add(processor.OutputPath);

            string time2 = StringTable.Get(638511998);
            t = DateTime.Now;
            Trace.TraceInformation(time2 + t.ToLongTimeString());
            // Creates an empty companion file when none exists, so the File.Exists check below
            // normally succeeds even when the scan logged no errors.
            DumpErrorProcess(GetOutputFiles()[0]);
            try
            {
                Trace.TraceInformation(StringTable.Get(638511942) + GetOutputFiles()[0] + StringTable.Get(638472590));
                if (File.Exists(GetOutputFiles()[0] + StringTable.Get(638472590)))
                {
                    // Reads with the same encoding DumpErrorProcess uses to create the file.
                    using (StreamReader errorReader = new StreamReader(GetOutputFiles()[0] + StringTable.Get(638472590), EcrGlobals.EncodingDumpErrorFile))
                    {
                        String line;
                        while ((line = errorReader.ReadLine()) != null)
                        {
                            line = line.Replace(Environment.NewLine, StringTable.Get(638456865));
                            outputLines.Add(new OutputLine(line, 0));
                            Trace.TraceInformation(StringTable.Get(638511919) + line);
                        }
                        errorReader.Close();
                    }
                }
                else
                {
                    Trace.TraceInformation(StringTable.Get(638511880));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(StringTable.Get(638511890) + ex.Message);
            }
        }
        catch (Exception e)
        {
            Trace.TraceInformation(StringTable.Get(638511348) + e.ToString());

            throw;
        }

        Trace.TraceInformation(StringTable.Get(638511273));
    }

    /// <summary>
    /// Makes sure the companion file (the dump path plus a StringTable suffix) exists, then deletes
    /// files in the dump's folder that have either of two extensions. All failures are swallowed. A
    /// bare file name with no folder gives an empty directory name, DirectoryInfo then throws, and
    /// the whole step ends silently.
    /// </summary>
    private void DumpErrorProcess(string strFileName)
    {
        try
        {
            if (!File.Exists(strFileName + StringTable.Get(638472590)))
            {
                // The writer is closed at once, which leaves an empty file in the dump-error
                // encoding.
                StreamWriter writer = new StreamWriter(strFileName + StringTable.Get(638472590), false, EcrGlobals.EncodingDumpErrorFile);
                writer.Close();
                writer.Dispose();
            }

            string folder = Path.GetDirectoryName(strFileName);
            FileInfo[] files = new DirectoryInfo(folder).GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                // FileInfo.Extension includes the leading dot and the comparison is
                // case-sensitive.
                if (files[i].Extension == StringTable.Get(638500767))
                {
                    DeleteTempFile(files[i]);
                }
                else if (files[i].Extension == StringTable.Get(638498830))
                {
                    DeleteTempFile(files[i]);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A file that cannot be deleted is only traced, so the loop in DumpErrorProcess goes on with
    /// the other files.
    /// </summary>
    private void DeleteTempFile(FileInfo file)
    {
        try
        {
            file.Delete();
        }
        catch (Exception e)
        {
            Trace.TraceInformation(e.ToString());
        }
    }

    /// <summary>
    /// Changes each event in place. The empty output path means no FnLog is opened, and a fresh
    /// empty omit list is used because nothing is filtered here.
    /// </summary>
    public static void ProcessEvents(AALResult result, CTaskInfo taskInfo)
    {
        OmitContainer omit = new OmitContainer();

        ScanTask.ResultProcessor instance = new ScanTask.ResultProcessor(string.Empty, taskInfo, omit);
        foreach (AALResult._Event aalEvent in result.Events)
        {
            // Called with no PowerShell session; the method only reads the processor's mapping
            // dictionaries and the event.
            instance.ProcessModifiedProperties(aalEvent, null);
            instance.SetOriginatingServer(aalEvent);
        }
    }

    /// <summary>
    /// Builds a snapshot file name from year, month, day, hour, minute and second joined by a
    /// StringTable separator, without zero padding (month 3 gives "3", not "03"). A further
    /// separator and the dump extension without its first character follow. FindSnapshotFile
    /// rebuilds paths in this form.
    /// </summary>
    public static string FormatTimestamp(DateTime time)
    {
        string separator = StringTable.Get(638487674);
        string stamp = string.Concat(new object[] { time.Year, separator, time.Month, separator, time.Day, separator, time.Hour, separator, time.Minute, separator, time.Second });
        return stamp + StringTable.Get(638451881) + GetDumpExtension();
    }

    /// <summary>
    /// Drops the first character of the configured dump extension; an empty extension would make
    /// Substring throw.
    /// </summary>
    public static string GetDumpExtension()
    {
        return EcrGlobals.DumpFileExt().Substring(1);
    }

    /// <summary>
    /// Builds a day-only name: year, month and day, then the server name and the snapshot suffix,
    /// each joined by StringTable separators.
    /// </summary>
    public static string BuildDumpFileName(DateTime date, string serverName)
    {
        string separator = StringTable.Get(638487674);
        string day = string.Concat(new object[] { date.Year, separator, date.Month, separator, date.Day });
        return string.Concat(new string[] { day, StringTable.Get(638451881), serverName, StringTable.Get(638451881), GetSnapshotSuffix() });
    }

    public static string GetSnapshotSuffix()
    {
        return StringTable.Get(638487711).Substring(1);
    }

    public static List<DateTime> GetAvailableSnapshots(string folder, string extension, bool newestFirst)
    {
        // Delegates to the shared snapshot helpers; newestFirst sets the sort direction of the
        // returned dates.
        return ADSnaps_Shared_functions.GetAvailableSnapshots(folder, extension, newestFirst);
    }

    public static List<DateTime> GetEcrAvailableSnapshots(string folder)
    {
        return ADSnaps_Shared_functions.ecrGetAvailableSnapshots(folder);
    }

    private static DateTime ParseSnapshotDate(string fileName, string extension)
    {
        return ADSnaps_Shared_functions.ParseDateTime(fileName, extension);
    }

    /// <summary>
    /// Parses a dump file name into a date using the dump extension; callers in this file catch the
    /// exception thrown for names that do not parse.
    /// </summary>
    public static DateTime GetSnapshotDate(string fileName)
    {
        return ParseSnapshotDate(fileName, GetDumpExtension());
    }

    /// <summary>
    /// Finds the newest day among matching file names in one folder by sorting the names as text.
    /// Each name is cut into year, month and day parts, and a one-character month or day gets a
    /// fixed prefix so that it lines up with two-character parts in the sort. Returns
    /// DateTime.MinValue when no file matches or the newest name does not parse.
    /// </summary>
    public static DateTime GetLatestSnapshotDate(string folder)
    {
        string separator = StringTable.Get(638487674);
        string[] files = Directory.GetFiles(folder, StringTable.Get(638511208), SearchOption.TopDirectoryOnly);
        for (int i = 0; i < files.Length; i++)
        {
            string name = Path.GetFileNameWithoutExtension(files[i]);
            // Splits on both '_' and '.', so the time parts and the extension of a name fall
            // beyond the first three parts, which the loop keeps.
            string[] parts = name.Split(new char[] { '_', '.' });
            if (parts.Length >= 3)
            {
                if (parts[1].Length == 1)
                {
                    parts[1] = StringTable.Get(638452344) + parts[1];
                }
                if (parts[2].Length == 1)
                {
                    parts[2] = StringTable.Get(638452344) + parts[2];
                }
            }
            files[i] = string.Concat(new string[] { parts[0], separator, parts[1], separator, parts[2] });
        }

        // Sorting is ordinal text order, which matches date order only because of the padding
        // above.
        Array.Sort<string>(files);

        DateTime result;
        if (files.Length == 0)
        {
            result = DateTime.MinValue;
        }
        else
        {
            string latest = files[files.Length - 1];
            // The rebuilt name is split on '_' alone; if the parts cannot be parsed, the catch
            // below returns MinValue and traces the name.
            string[] parts = latest.Split(new char[] { '_' });
            try
            {
                result = new DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
            }
            catch (Exception)
            {
                result = DateTime.MinValue;
                Trace.TraceInformation(StringTable.Get(638511230) + latest);
            }
        }
        return result;
    }

    /// <summary>
    /// Despite the name, this returns the newest snapshot dated strictly before the snapshot at
    /// path, or an empty string if there is none.
    /// </summary>
    public static string GetLatestSnapshotFile(string path)
    {
        return FindSnapshotFile(path, StringTable.Get(638480848) + GetDumpExtension());
    }

    /// <summary>
    /// Returns the newest file date in path's folder that is earlier than path's own date, as a
    /// path rebuilt with FormatTimestamp. Example: files dated d1 &lt; d2 &lt; d4 with path at d3
    /// give d2; path at d1 gives an empty string. Path's own file is left out case-insensitively,
    /// and names that do not parse are skipped.
    /// </summary>
    public static string FindSnapshotFile(string path, string pattern)
    {
        string fileName = Path.GetFileName(path);
        string folder = Path.GetDirectoryName(path);
        // When path's own file name does not parse as a snapshot date (an error file's name),
        // there is no date to compare with, so no file is found.
        DateTime current;
        try
        {
            current = GetSnapshotDate(fileName);
        }
        catch (Exception)
        {
            return string.Empty;
        }
        List<DateTime> dates = new List<DateTime>();
        string[] files = Directory.GetFiles(folder, pattern, SearchOption.TopDirectoryOnly);
        foreach (string file in files)
        {
            try
            {
                string name = Path.GetFileName(file);
                // Leaving out the file itself keeps its own date from counting as the previous
                // one.
                if (string.Compare(fileName, name, true) != 0)
                {
                    dates.Add(GetSnapshotDate(name));
                }
            }
            catch (Exception)
            {
            }
        }

        if (dates.Count == 0)
        {
            return string.Empty;
        }

        // After sorting, the loop stops at the first date not before current, so previous ends up
        // as the largest earlier date.
        dates.Sort();
        // MinValue means "none found" and leads to the empty result at the end.
        DateTime previous = DateTime.MinValue;
        foreach (DateTime date in dates)
        {
            if (date >= current)
            {
                break;
            }
            previous = date;
        }

        if (previous != DateTime.MinValue)
        {
            // The returned path is rebuilt, not taken from the directory listing, so it names a
            // real file only if that file follows the FormatTimestamp form.
            return Path.Combine(folder, FormatTimestamp(previous));
        }
        return string.Empty;
    }

    /// <summary>
    /// Deletes dump-related files in path's folder whose names date from before now minus days,
    /// together with their companion error files. The current snapshot, the one before it and their
    /// companion files are kept. A second pass removes other matching files whose name prefix
    /// parses to a date before the limit. Every failure is swallowed.
    /// </summary>
    public static void CleanOldSnapshots(string path, int days)
    {
        string latestFile = GetLatestSnapshotFile(path);
        string latestName = latestFile.Length == 0 ? string.Empty : Path.GetFileName(latestFile);
        // Finds the previous companion error file by treating the companion name as the reference
        // and searching with a pattern that carries the suffix.
        string latestErrorFile = FindSnapshotFile(path + StringTable.Get(638472590), StringTable.Get(638480848) + GetDumpExtension() + StringTable.Get(638472590));
        // The rebuilt path carries no suffix, so the suffix is appended here to compare with real
        // file names.
        string latestErrorName = latestErrorFile.Length == 0 ? string.Empty : Path.GetFileName(latestErrorFile + StringTable.Get(638472590));
        string folder = Path.GetDirectoryName(path);
        string currentName = Path.GetFileName(path);
        string currentErrorName = currentName + StringTable.Get(638472590);
        string[] files = Directory.GetFiles(folder, StringTable.Get(638457604), SearchOption.TopDirectoryOnly);
        // The limit is in UTC, as are the times that the file names carry; days = 0 makes
        // everything older than now eligible.
        DateTime limit = DateTime.Now.ToUniversalTime().AddDays((double)(-days));

        foreach (string file in files)
        {
            string name = Path.GetFileName(file);
            // Four kinds of names count as dump-related: the dump extension, the dump extension
            // plus the companion suffix, and the two temp extensions that DumpErrorProcess also
            // removes.
            bool isDump = Path.GetExtension(name) == EcrGlobals.DumpFileExt()
                || name.EndsWith(EcrGlobals.DumpFileExt() + StringTable.Get(638472590))
                || Path.GetExtension(name) == StringTable.Get(638500767)
                || Path.GetExtension(name) == StringTable.Get(638498830);
            if (isDump)
            {
                // Names are compared exactly, so a kept file whose name differs in case from the
                // computed one can still be deleted if it is old enough.
                bool keep = name == latestName || name == currentName || name == latestErrorName || name == currentErrorName;
                // GetSnapshotDate throws for a matching name that does not parse; that file is
                // skipped and the cleanup goes on with the others.
                try
                {
                    if (!keep && GetSnapshotDate(name) < limit)
                    {
                        DeleteFileSafely(file);
                        // Removes the companion error file next to each deleted dump; if it does
                        // not exist, that is not an error.
                        DeleteFileSafely(file + StringTable.Get(638472590));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Second pass with a different StringTable pattern; these files are dated from their own
        // name prefix, not by GetSnapshotDate.
        files = Directory.GetFiles(folder, StringTable.Get(638511199), SearchOption.TopDirectoryOnly);
        foreach (string file in files)
        {
            try
            {
                string name = file.Substring(file.LastIndexOf('\\') + 1);
                // Keeps the name up to and including its first dot and parses that with no
                // extension; a name without a dot becomes an empty string and is skipped when
                // parsing throws.
                name = name.Substring(0, name.IndexOf('.') + 1);
                DateTime date = AD_Utils.ParseDateTime(name, string.Empty);
                if (date < limit)
                {
                    File.Delete(file);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Ignores every failure, so callers cannot tell whether the file is gone.
    /// </summary>
    public static void DeleteFileSafely(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Deletes the folder and everything under it; failures are ignored.
    /// </summary>
    public static void DeleteDirectorySafely(string path)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Binds to the domain's directory object and throws a wrapped exception, whose message starts
    /// with the connection-failed text, if the object cannot be reached. The path is a StringTable
    /// prefix, the domain, a StringTable separator and a value read from the domain's RootDSE.
    /// </summary>
    public static void VerifyDirectoryConnection(string domain)
    {
        string path = StringTable.Get(638457214) + domain + StringTable.Get(638511149);
        string namingContext = ADChangeSecure.GetRootDSEPropertyStringValue(domain, StringTable.Get(638511111));
        path += namingContext;
        using DirectoryEntry entry = new DirectoryEntry(path);
        Trace.TraceInformation(StringTable.Get(638511584) + path);
        try
        {
            // Reading NativeGuid forces the bind; a null result throws here and is then wrapped by
            // the general catch below.
            if (entry.NativeGuid == null)
            {
                throw new Exception(StringTable.Get(638511562));
            }
        }
        catch (DirectoryServicesCOMException e)
        {
            string prefix = MessageText.ConnectionFailed() + StringTable.Get(638456865);
            Trace.TraceInformation(string.Concat(new string[] { prefix, StringTable.Get(638511529), path, Environment.NewLine, e.ToString() }));
            // The code maps this one COM error code to the NoSuchObject message; all other
            // directory errors keep their own message.
            if (e.ErrorCode == -2147016656)
            {
                throw new Exception(prefix + MessageText.NoSuchObject(), e);
            }
            throw new Exception(prefix + e.Message, e);
        }
        catch (Exception e)
        {
            string prefix = MessageText.ConnectionFailed() + StringTable.Get(638456865);
            Trace.TraceInformation(string.Concat(new string[] { prefix, StringTable.Get(638511547), path, Environment.NewLine, e.ToString() }));
            throw new Exception(prefix + e.Message, e);
        }
    }

    /// <summary>
    /// Does the per-domain work: runs the Exchange collectors into a dump file, and adds server and
    /// user details to audit events using the cmdlet and parameter maps loaded at construction.
    /// </summary>
    internal sealed class ResultProcessor
    {
        private AALToADPropertiesProcessor objADPropProcessor;
        /// <summary>
        /// Keys are cmdlet name and parameter name joined by a StringTable separator, in lower
        /// case; only properties with a key here are processed.
        /// </summary>
        private Dictionary<String, int> dictPropNameForATTR;
        /// <summary>
        /// Same keys as the map above; the value is the attribute format that decides whether DN
        /// resolution applies.
        /// </summary>
        private Dictionary<String, String> dictContainADPropForAAL;
        private CTaskInfo ti;

        /// <summary>
        /// Target file of the FnLog in RunChecks; empty when the processor is used only for events.
        /// </summary>
        internal String OutputPath = string.Empty;
        internal String domainName = string.Empty;
        internal OmitContainer omitList = new OmitContainer();

        internal ResultProcessor(string outputPath, CTaskInfo ti, OmitContainer omitList)
        {
            this.domainName = ti.strDomainName;
            this.OutputPath = outputPath;
            this.omitList = omitList;
            this.ti = ti;

            // Both maps are loaded here, so every processor, including the one ProcessEvents
            // builds, queries the mapper once.
            this.objADPropProcessor = new AALToADPropertiesProcessor(this.domainName);
            this.dictPropNameForATTR = this.objADPropProcessor.GetListOfAALPropsFromADAndAALMapper();
            this.dictContainADPropForAAL = this.objADPropProcessor.GetListOfAALPropsPrefixesFromADAndAALMapper();
        }

        /// <summary>
        /// Escapes the text before the lookup, so entries in the omit list must be stored in
        /// escaped form to match.
        /// </summary>
        private bool IsErrorOmitted(string errorText)
        {
            errorText = AD_Utils.EscapeString(errorText);
            return this.omitList.IsOmit(errorText);

        }

        /// <summary>
        /// Opens one log for the whole run and scans every filtered Exchange server into it, then
        /// saves. Any exception is written to the log with a timestamp and message and not
        /// rethrown. The finally block closes the log on every path.
        /// </summary>
        internal void RunChecks()
        {
            FnLog logger = new FnLog(this.OutputPath);

            try
            {
                ScanTask.VerifyDirectoryConnection(this.domainName);

                // The server list comes through a filter built with the domain name, so only the
                // servers it lets through are scanned.
                List<ServerCatalog> servers = Singleton<ExchangeConfiguration2>.Instance.GetForestExchangeServers(this.domainName, new ADCRLib.Configurations.Exchange.ExchangeFilters.Exchange2003FilterWithOmitList(this.domainName));

                string productCode = Shared_Methods.GetProviderProductCode(eSessionProvider.Exchange2010);

                string trackTokenLogon = Shared_Methods.GetProviderRegistryValue(productCode, StringTable.Get(638512998), StringTable.Get(638452344));
                // A registry value that is not a number makes ToInt32 throw, which ends the run
                // through the catch below before any server is scanned.
                bool track = System.Convert.ToInt32(trackTokenLogon) == 1;

                // An exception from one server stops the loop, so the remaining servers are not
                // scanned and Save is skipped.
                foreach (ServerCatalog aServer in servers)
                {
                    this.ScanServer(aServer, logger);
                }
                logger.Save();
            }
            catch (Exception e)
            {
                try
                {
                    string errLogName = string.Empty;

                    string strErr = System.DateTime.Now.ToString() + StringTable.Get(638457965) + errLogName + StringTable.Get(638457965) + e.Message;
                    // The logger was opened before the try, so its writer is available for
                    // recording the failure; a failure while writing is swallowed.
                    logger.Writer.WriteLine(strErr);

                    Trace.TraceInformation(strErr + e.StackTrace);
                }

                catch (Exception)
                {
                }
            }
            finally
            {
                logger.Close();
                logger = null;

                System.GC.Collect();
            }
        }

        /// <summary>
        /// Runs the server, directory access, mailbox and public folder collectors in that order on
        /// one connection. Each collector's records go to the log, followed by its error text
        /// unless the omit list holds it. A CollectionException while connecting is logged and the
        /// server is skipped without throwing. Any other exception releases the connection and is
        /// rethrown.
        /// </summary>
        private void ScanServer(ServerCatalog server, FnLog logger)
        {
            Trace.TraceInformation(StringTable.Get(638512972));
            ExchangeScanner scanner = null;
            try
            {
                try
                {
                    scanner = new ExchangeScanner(server.Name);
                }
                catch (CollectionException e)
                {
                    // No connection exists yet, so there is nothing to release before returning.
                    scanner = null;
                    this.LogServerError(logger, server.Name, string.Empty, e.Message);
                    return;
                }

                Trace.TraceInformation(StringTable.Get(638512978) + DateTime.Now.ToLongTimeString());
                ExchangeScanner.ServerCollector serverCollector = new ExchangeScanner.ServerCollector(scanner);
                List<ExchangeScanner.ServerCollector.ServerRecord> serverRecords = serverCollector.CollectServers();
                logger.WriteServers(serverRecords);
                if (serverCollector.hasError && !this.IsErrorOmitted(serverCollector.errorLog))
                {
                    logger.Writer.WriteLine(serverCollector.errorLog);
                }
                Trace.TraceInformation(StringTable.Get(638512904) + DateTime.Now.ToLongTimeString());

                Trace.TraceInformation(StringTable.Get(638512916) + DateTime.Now.ToLongTimeString());
                ExchangeScanner.DsAccessCollector dsAccessCollector = new ExchangeScanner.DsAccessCollector(scanner);
                List<ExchangeScanner.DsAccessCollector.DsAccessRecord> dsAccessRecords = dsAccessCollector.CollectDirectoryAccess();
                logger.WriteDsAccess(dsAccessRecords);
                if (dsAccessCollector.hasError && !this.IsErrorOmitted(dsAccessCollector.errorLog))
                {
                    logger.Writer.WriteLine(dsAccessCollector.errorLog);
                }
                Trace.TraceInformation(StringTable.Get(638512904) + DateTime.Now.ToLongTimeString());

                Trace.TraceInformation(StringTable.Get(638512374) + DateTime.Now.ToLongTimeString());
                ExchangeScanner.MailboxCollector mailboxCollector = new ExchangeScanner.MailboxCollector(scanner);
                List<ExchangeScanner.MailboxCollector.MailboxRecord> mailboxRecords = mailboxCollector.CollectMailboxes();
                logger.WriteMailboxes(mailboxRecords);
                if (mailboxCollector.hasError && !this.IsErrorOmitted(mailboxCollector.errorLog))
                {
                    logger.Writer.WriteLine(mailboxCollector.errorLog);
                }
                Trace.TraceInformation(StringTable.Get(638512904) + DateTime.Now.ToLongTimeString());

                Trace.TraceInformation(StringTable.Get(638512341) + DateTime.Now.ToLongTimeString());
                ExchangeScanner.PublicFolderCollector publicFolderCollector = new ExchangeScanner.PublicFolderCollector(scanner);
                List<ExchangeScanner.PublicFolderCollector.PublicFolderRecord> publicFolderRecords = publicFolderCollector.CollectPublicFolders();
                logger.WritePublicFolders(publicFolderRecords);
                if (publicFolderCollector.hasError && !this.IsErrorOmitted(publicFolderCollector.errorLog))
                {
                    logger.Writer.WriteLine(publicFolderCollector.errorLog);
                }
                Trace.TraceInformation(StringTable.Get(638512904) + DateTime.Now.ToLongTimeString());

                // Releases on success; the catch below releases on failure, so each path releases
                // once.
                scanner.ReleaseConnection();
            }
            catch (Exception)
            {
                Trace.TraceWarning(StringTable.Get(638512305));
                // The scanner is null only when its constructor failed with something other than
                // CollectionException.
                if (scanner != null)
                {
                    scanner.ReleaseConnection();
                }
                throw;
            }
            Trace.TraceInformation(StringTable.Get(638512234));
        }

        /// <summary>
        /// Writes one line: timestamp, server name, detail and message, joined by StringTable
        /// separators, and traces the same line.
        /// </summary>
        private void LogServerError(FnLog logger, string serverName, string detail, string message)
        {
            string line = string.Concat(new string[] { DateTime.Now.ToString(), StringTable.Get(638512214), serverName, StringTable.Get(638455407), detail, StringTable.Get(638457965), message });
            logger.Writer.WriteLine(line);
            Trace.TraceInformation(StringTable.Get(638512167) + line);
        }

        /// <summary>
        /// Replaces the event's originating server with the Exchange server's FQDN, or with the
        /// cleaned NetBIOS name if no server matches.
        /// </summary>
        public void SetOriginatingServer(AALResult._Event aalEvent)
        {
            aalEvent.OriginatingServer = GetFQDNByNetBiosName(aalEvent);
        }

        private string GetFQDNByNetBiosName(AALResult._Event aalEvent)
        {
            ServerCatalog server = null;
            ServerMatcher matcher = new ServerMatcher();
            matcher.ServerNetBiosName = GetNetBiosNameFromAALDump(aalEvent.OriginatingServer);
            // Find returns null when no server's NetBIOS name matches, case-insensitively; that
            // case is traced and handled below.
            server = Singleton<ExchangeConfiguration2>.Instance.GetForestExchangeServers(this.ti.strDomainName).Find(matcher.MatchesNetBiosName);

            if (server == null)
            {
                string err = StringTable.Get(638512406);
                Trace.TraceError(err, matcher.ServerNetBiosName);
            }

            return server == null ? matcher.ServerNetBiosName : server.ServerFQDN;
        }

        /// <summary>
        /// Cuts the text at the first '(' and returns it lower-cased and trimmed; "ABC (x)" becomes
        /// "abc". A null input throws.
        /// </summary>
        private static String GetNetBiosNameFromAALDump(string aalDump)
        {
            int idxBracket = aalDump.IndexOf('(');
            if (idxBracket > -1)
            {
                aalDump = aalDump.Substring(0, idxBracket);
            }

            return aalDump.ToLower().Trim();
        }

        /// <summary>
        /// For each modified property that the map knows and whose old and new values differ after
        /// trimming, resolves the users named in both values. One cmdlet and parameter pair gets
        /// NT4 names; properties whose attribute format contains a StringTable marker get
        /// distinguished names. The results are stored on the event without duplicates.
        /// </summary>
        public void ProcessModifiedProperties(AALResult._Event dumpData, EcrPowerShell ecrPs)
        {
            var modifiedParameters = dumpData.ModifiedProperties.Properties;
            foreach (AALResult._Event._ModifiedProperties._Property property in modifiedParameters)
            {
                string parameterName = property.Name;
                bool exist = this.dictPropNameForATTR.ContainsKey(dumpData.Cmdlet.ToLower() + StringTable.Get(638451881) + parameterName.ToLower());

                if (!exist)
                {
                    continue;
                }

                // Values equal after trimming, such as "a" and " a", count as unchanged and are
                // skipped.
                if ((property.NewValue.Length == 0 && property.OldValue.Length == 0) || property.NewValue.Trim() == property.OldValue.Trim())
                {
                    continue;
                }

                // Could be multiple user or Distribution list parameter
                if (dumpData.Cmdlet.ToLower().Contains(StringTable.Get(638511787)) && parameterName.ToLower() == StringTable.Get(638480766))
                {
                    string userArrayOld = property.OldValue;
                    string[] aUsersOld = UserAliasResolver.SplitAddresses(userArrayOld);
                    foreach (string user in aUsersOld)
                    {
                        this.ProcessUserNT4Format(dumpData, user);
                    }

                    string userArray = property.NewValue;
                    string[] aUsers = UserAliasResolver.SplitAddresses(userArray);
                    foreach (string user in aUsers)
                    {
                        this.ProcessUserNT4Format(dumpData, user);
                    }
                }

                // Indexes the second map directly, so any key present in the first map must also
                // be present here or KeyNotFoundException is thrown.
                string attributeFormat = this.dictContainADPropForAAL[(dumpData.Cmdlet + StringTable.Get(638451881) + parameterName).ToLower()].ToLower();
                // Could be multiple user or Distribution list parameter
                if (attributeFormat.Contains(StringTable.Get(638494731).ToLower()))
                {
                    string userArrayOld = property.OldValue;

                    string[] usersOld = UserAliasResolver.SplitAddresses(userArrayOld);

                    foreach (string user in usersOld)
                    {
                        this.ProcessUserDNFormat(dumpData, user);
                    }

                    string userArray = property.NewValue;
                    string[] users = UserAliasResolver.SplitAddresses(userArray);

                    foreach (string user in users)
                    {
                        this.ProcessUserDNFormat(dumpData, user);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the NT4 form of one canonical name to the event's NT4 user list. Names not in
        /// canonical form, names that do not convert and names that convert to an empty string are
        /// dropped. The list is created only when the first user is added.
        /// </summary>
        private void ProcessUserNT4Format(AALResult._Event dumpData, String userArrayString)
        {
            AALResult._Event._UserFormat userFormat;

            if (!AALResult._Event.CheckCanonicalFormat(userArrayString))
            {
                return;
            }

            userFormat = new AALResult._Event._UserFormat();

            // Save the specified name
            userFormat.Name = userArrayString.ToLower();


            // Save some domain name of the Forest for initialization
            int indexOfSlash = userArrayString.IndexOf('/');
            if (indexOfSlash == -1)
            {
                indexOfSlash = userArrayString.Length;
            }

            // The converter is bound to the text before the first '/'; "a.b/Users/x" gives "a.b",
            // and a name with no slash uses the whole string.
            String notEscapedDomainName = userArrayString.Substring(0, indexOfSlash);
            DsConvertNames convertor = new DsConvertNames(notEscapedDomainName);


            // Save the actual NT4 name of the user
            try
            {
                userFormat.Value = convertor.ConvertCanonicalToNT4Name(userArrayString);

                if (userFormat.Value.Length == 0)
                {
                    string err = StringTable.Get(638511754);
                    Trace.TraceError(err, userArrayString);
                }
            }
            catch (Exception e)
            {
                userFormat.Value = string.Empty;

                string err = StringTable.Get(638511733);
                Trace.TraceError(err, userArrayString, e.ToString());
            }


            if (userFormat.Value.Length > 0)
            {
                // Duplicates match on both name and converted value, case-insensitively; see
                // CheckUserWasAlreadyInTheDump.
                bool alreadyExist = false;

                if (dumpData.UserNT4 != null)
                {
                    alreadyExist = this.CheckUserWasAlreadyInTheDump(userFormat, dumpData.UserNT4.Users);
                }

                if (!alreadyExist)
                {
                    if (dumpData.UserNT4 == null)
                    {
                        dumpData.UserNT4 = new AALResult._Event._UserNT4();
                    }

                    dumpData.UserNT4.Users.Add(userFormat);
                }
            }
        }

        /// <summary>
        /// Same steps as ProcessUserNT4Format, but the canonical name is converted to a
        /// distinguished name and stored in the event's UserDN list.
        /// </summary>
        private void ProcessUserDNFormat(AALResult._Event dumpData, String userArrayString)
        {
            AALResult._Event._UserFormat userFormat;

            if (!AALResult._Event.CheckCanonicalFormat(userArrayString))
            {
                return;
            }

            userFormat = new AALResult._Event._UserFormat();

            // Save the specified name
            userFormat.Name = userArrayString.ToLower();


            // Save some domain name of the Forest for initialization
            int indexOfSlash = userArrayString.IndexOf('/');
            if (indexOfSlash == -1)
            {
                indexOfSlash = userArrayString.Length;
            }

            String notEscapedDomainName = userArrayString.Substring(0, indexOfSlash);
            DsConvertNames convertor = new DsConvertNames(notEscapedDomainName);


            // Save the distinguished name of the user
            try
            {
                userFormat.Value = convertor.ConvertCanonicalToDistinguished(userArrayString);

                if (userFormat.Value.Length == 0)
                {
                    string err = StringTable.Get(638511676);
                    Trace.TraceError(err, userArrayString);
                }
            }
            catch (Exception e)
            {
                userFormat.Value = string.Empty;

                string err = StringTable.Get(638512110);
                Trace.TraceError(err, userArrayString, e.ToString());
            }

            if (userFormat.Value.Length > 0)
            {
                bool alreadyExist = false;

                if (dumpData.UserDN != null)
                {
                    alreadyExist = this.CheckUserWasAlreadyInTheDump(userFormat, dumpData.UserDN.Users);
                }

                if (!alreadyExist)
                {
                    if (dumpData.UserDN == null)
                    {
                        dumpData.UserDN = new AALResult._Event._UserDN();
                    }

                    dumpData.UserDN.Users.Add(userFormat);
                }
            }
        }

        /// <summary>
        /// Linear search that returns true if any stored entry equals the new one in both name and
        /// value, ignoring case; an empty list gives false.
        /// </summary>
        private bool CheckUserWasAlreadyInTheDump(AALResult._Event._UserFormat userFormat,
                                                  List<AALResult._Event._UserFormat> oldUsers)
        {
            bool wasAlreadyInTheDump = false;
            foreach (AALResult._Event._UserFormat oldUserFormat in oldUsers)
            {
                if (userFormat.Name.ToLower() == oldUserFormat.Name.ToLower() &&
                    userFormat.Value.ToLower() == oldUserFormat.Value.ToLower())
                {
                    wasAlreadyInTheDump = true;
                    break;
                }
            }

            return wasAlreadyInTheDump;
        }

        /// <summary>
        /// Holds the NetBIOS name so that its method can be passed to List.Find as a predicate.
        /// </summary>
        internal sealed class ServerMatcher
        {
            public string ServerNetBiosName;

            public bool MatchesNetBiosName(ServerCatalog server)
            {
                return string.Compare(server.NetBiosName, this.ServerNetBiosName, true) == 0;
            }
        }
    }

    /// <summary>
    /// One line read from the companion error file; Run creates every entry with severity 0.
    /// </summary>
    public sealed class OutputLine
    {
        public string Text;
        public int Severity;

        public OutputLine(String text, int severity)
        {
            this.Text = text;
            this.Severity = severity;
        }
    }
}
