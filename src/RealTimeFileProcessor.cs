/*
 * Finds the event files saved between a domain's two latest snapshots and filters them for
 * real-time use. It also keeps one bound LDAP connection per domain and applies parsed change-log
 * records to an existing change list. RealTimeFileProcessor reads the snapshot time window once
 * and passes it to two steps, one for event-log files and one for monitoring-plan files. Each step
 * filters through its own LatestFileFilter into its own list on the TempFile. LdapConnectionPool
 * opens a connection the first time a domain is asked for and keeps it only if binding succeeds.
 * ChangeLogProcessor reads each listed file line by line and updates who-changed and where-changed
 * entries for records inside its time window.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using EllaVanLib;
using ADCRLib;
using ADCRLib.RealTime;
using ADCRLib.EventFileEngine;
using ADCRLib.EventFileEngine.EllaVanFileConverters;
using EllaVanLib.DataBase.AD;
using EllaVanLib.IO;
using System.Diagnostics;
using System.Text;

public static class RealTimeFileProcessor
{
	/// <summary>
	/// Reads names of saved event files and then passes them to methods which check the validity of these files.
	/// </summary>
	/// <param name="task"></param>
	/// <param name="tempFile"></param>
	public static void ProcessRealTimeFiles(CTaskInfo task, TempFile tempFile)
	{
		DateTime previousSnapshotTime = DateTime.MinValue;
		DateTime latestSnapshotTime = DateTime.MinValue;
        // The out arguments are given latest first, then previous, which is the reverse of the
        // order in which the two helpers below take them.
        FileFunctions.GetSnapshotsDateTime(task.strSavePath, task.strDomainName, out latestSnapshotTime, out previousSnapshotTime);

        // The same window is used for both file kinds. Each step writes only to its own field on
        // tempFile: lastSavedAdevtFiles here, lastSavedAALFiles next.
        GetNewEventsFilesNames(task, tempFile, previousSnapshotTime, latestSnapshotTime);
        GetNewMonitoringPlanEventsFilesNames(task, tempFile, previousSnapshotTime, latestSnapshotTime);
    }

    private static void GetNewEventsFilesNames(CTaskInfo task, TempFile tempFile, DateTime previousSnapshotTime, DateTime latestSnapshotTime)
    {
        String[] eventLogNames = FileFunctions.GetEventLogNames(task.strSavePath, task.strDomainName, previousSnapshotTime, latestSnapshotTime);
        // A null or empty name list skips filtering, so tempFile.lastSavedAdevtFiles keeps its
        // previous content.
        if (eventLogNames != null && eventLogNames.Length > 0)
        {
            LatestFileFilter f = new LatestFileFilter();
            // The saved-file list is passed by ref, so the filter can replace the list object as
            // well as change its items.
            f.FilterFilesForRealTime(
                new List<string>(eventLogNames)
                , new AdevtFileConverter()
				, ref tempFile.lastSavedAdevtFiles
				);
        }
    }

    private static void GetNewMonitoringPlanEventsFilesNames(CTaskInfo task, TempFile tempFile, DateTime previousSnapshotTime, DateTime latestSnapshotTime)
    {
        List<String> monitoringPlanNames = ExchangeSnapshotManager.GetFilesInDateRange(task, previousSnapshotTime, latestSnapshotTime, null, false);
        // As above, a null or empty result leaves tempFile.lastSavedAALFiles as it was.
        if (monitoringPlanNames != null && monitoringPlanNames.Count > 0)
        {
            LatestFileFilter f = new LatestFileFilter();
            f.FilterFilesForRealTime(
                monitoringPlanNames
                , new AALFileConverter()
				, ref tempFile.lastSavedAALFiles
				);
        }
    }
}

/// <summary>
/// Stores three on/off switches and three matching day counts for changes, history and monitoring.
/// Every switch starts false and every count starts at -5 until a setter changes it.
/// </summary>
public sealed class ScanOptions
{
    private bool CheckChanges = false;
    private bool CheckHistory = false;
    private bool CheckMonitoring = false;
    private int NumOfDays_Changes = -5;
    private int NumOfDays_History = -5;
    private int NumOfDays_Monitoring = -5;

    public bool GetCheckChanges() { return CheckChanges; }
    public void SetCheckChanges(bool val) { CheckChanges = val; }
    public bool GetCheckHistory() { return CheckHistory; }
    public void SetCheckHistory(bool val) { CheckHistory = val; }
    public bool GetCheckMonitoring() { return CheckMonitoring; }
    public void SetCheckMonitoring(bool val) { CheckMonitoring = val; }
    public int GetNumOfDaysChanges() { return NumOfDays_Changes; }
    public void SetNumOfDaysChanges(int val) { NumOfDays_Changes = val; }
    public int GetNumOfDaysHistory() { return NumOfDays_History; }
    public void SetNumOfDaysHistory(int val) { NumOfDays_History = val; }
    public int GetNumOfDaysMonitoring() { return NumOfDays_Monitoring; }
    public void SetNumOfDaysMonitoring(int val) { NumOfDays_Monitoring = val; }
}

/// <summary>
/// Caches one LDAP connection per domain name string, keyed exactly as callers pass it. The default
/// dictionary comparer is ordinal and case-sensitive, so the same domain in different case gets a
/// second connection.
/// </summary>
internal sealed class LdapConnectionPool: IDisposable
{
    #region Cache of encapsulated LdapConnection's.

    /// <summary>
    /// Wraps one LdapConnection with AutoReconnect turned on, together with a domain controller
    /// name. The name is null until BindConnection or SetDomainController assigns it.
    /// </summary>
    private sealed class PooledConnection: IDisposable
    {
        public PooledConnection(LdapConnection connection)
        {
            m_LdapConnection = connection;
            m_LdapConnection.SessionOptions.AutoReconnect = true;
        }

        public string GetDomainController()
        {
            return m_domainController;
        }

        public void SetDomainController(string domainController)
        {
            m_domainController = domainController;
        }

        public void BindConnection()
        {
            // Bind must succeed before the controller lookup runs. If Bind throws, the stored name
            // stays as it was and the exception reaches CheckCacheForDomain.
            m_LdapConnection.Bind();
            m_domainController = DomainControllerLocator.FindDomainController(m_LdapConnection.SessionOptions.DomainName, false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes a second call return at once. The finalizer path (disposing
        /// false) touches no managed fields.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                m_LdapConnection.Dispose();
                m_domainController = string.Empty;
            }
            disposed = true;
        }

        private bool disposed = false;
        private readonly LdapConnection m_LdapConnection;
        private string m_domainController;
    }

    private bool m_disposed = false;
    private readonly Dictionary<string, PooledConnection> m_cache = new Dictionary<string, PooledConnection>();

    #endregion

    /// <summary>
    /// A first call for a domain opens and binds its connection as a side effect. The result is an
    /// empty string when binding failed, because pooled is then null.
    /// </summary>
    public string GetDomainController(string strDomainNetBIOSName)
    {
        PooledConnection pooled;
        CheckCacheForDomain(strDomainNetBIOSName, out pooled);
        return (null != pooled) ? pooled.GetDomainController() : string.Empty;
    }

    /// <summary>
    /// Only fills the cache. A bind failure is traced and not reported, so callers see no
    /// difference between success and failure.
    /// </summary>
    public void EnsureConnection(string strDomainNetBIOSName)
    {
        PooledConnection pooled;
        CheckCacheForDomain(strDomainNetBIOSName, out pooled);
    }

    /// <summary>
    /// Uses the same cache lookup, then asks the locator again with true instead of the false used
    /// at bind time, and stores the new name. Nothing changes if the domain cannot be bound.
    /// </summary>
    public void RediscoverDomainController(string netBIOSDistinguishedName)
    {
        PooledConnection pooled;
        CheckCacheForDomain(netBIOSDistinguishedName, out pooled);
        if (null != pooled)
            pooled.SetDomainController(DomainControllerLocator.FindDomainController(netBIOSDistinguishedName, true));
    }

    /// <summary>
    /// Only connections that bound successfully are cached; on an LdapException the new connection
    /// is disposed and pooled comes back null.
    /// </summary>
    private void CheckCacheForDomain(string strDomainNetBIOSName, out PooledConnection pooled)
    {
        // A cached entry is returned as it is. Apart from the AutoReconnect set at construction,
        // nothing here checks whether its connection still works.
        bool alreadyInPool = m_cache.TryGetValue(strDomainNetBIOSName, out pooled);
        if (!alreadyInPool)
        {
            //first construct
            pooled = new PooledConnection(new LdapConnection(strDomainNetBIOSName));
            //then add to cache and connect
            try
            {
                pooled.BindConnection();
                // The entry is added only after a successful bind, so a domain that failed is
                // tried again on its next request instead of staying cached. Only LdapException is
                // caught below; other exceptions reach the caller.
                m_cache.Add(strDomainNetBIOSName, pooled);
            }
            catch (LdapException e)
            {
                System.Diagnostics.Trace.TraceInformation(string.Format("Failed to bind to domain due to {0}. "
					+ "Full info for bind error is stored in REG_KEYS.NTDOMAIN in registry. "
					+ "It is achieved by getting encoded dn and using it as a property key.", e.ToString()));
                // Disposing the wrapper also disposes the LdapConnection it holds.
                pooled.Dispose();
                pooled = null;
            }
        }
    }

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (m_disposed)
            return;
        if (disposing)
        {
            // Every cached connection is disposed before the dictionary is cleared. A second
            // Dispose returns early through m_disposed.
            foreach (var pooled in m_cache.Values)
                pooled.Dispose();
            m_cache.Clear();
        }
        m_disposed = true;
    }

    #endregion
}

/// <summary>
/// Applies change-log records to the who-changed and where-changed tables of an ADChanges list.
/// Only records whose time t satisfies m_dtStart &lt;= t &lt; m_dtEnd are used.
/// </summary>
public sealed class ChangeLogProcessor
{
    private DateTime m_dtStart;
    private DateTime m_dtEnd;
    private string m_domainName;
    /// <summary>
    /// Holds the cached result of IsRegistryMatch. An empty value means it has not been read yet,
    /// so a value that stays empty is looked up again on every call.
    /// </summary>
    private string m_registryValue;
    /// <summary>
    /// Optional. When it is null, ProcessFiles shows no progress and never checks for cancel.
    /// </summary>
    private ProgressBarF progress;

    public ChangeLogProcessor(DateTime dtStart, DateTime dtEnd, string domainName)
    {
        m_dtStart = dtStart;
        m_dtEnd = dtEnd;
        m_domainName = domainName;
    }

    public ProgressBarF GetProgressReporter()
    {
        return progress;
    }

    public void SetProgressReporter(ProgressBarF val)
    {
        progress = val;
    }

    public void ProcessFiles(EllaVanLib.DataBase.AD.ADChanges changes, List<string> listFilesPathes)
    {
        int counter = 0;
        int step = 1;
        if (null != progress)
        {
            progress.current = 0;
            progress.min = 0;
            progress.max = listFilesPathes.Count;
            // An empty list still gets max 1, so the range is never zero wide.
            if (progress.max < 1)
                progress.max = 1;
            counter = progress.current;
            // The bar is updated every step files. For example, 250 files give max 250 and step
            // 250 / 100 = 2, so every second file and file 250 are shown. 40 files give step 0,
            // which is raised to 1, so every file is shown.
            step = progress.max / 100;
            if (step < 1)
                step = 1;
        }
        foreach (string fileFullPath in listFilesPathes)
        {
            // Missing files are skipped before counter advances, so counter counts only the files
            // that exist.
            if (!File.Exists(fileFullPath))
                continue;
            if (null != progress)
            {
                // Cancel is checked once per file, before the file is opened. The thrown
                // ApplicationException ends the whole loop.
                CheckForCancel();
                counter++;
                if (0 == counter % step || counter == progress.max)
                    progress.ShowProgress(counter, string.Format(MessageText.GetProgressFormat(), counter.ToString(), progress.max.ToString()));
            }
            CompressedFile cf = new CompressedFile(fileFullPath);
            string temporaryFile = cf.BeginUsing();
            // A null or empty path from BeginUsing skips the file without an error, and StopUsing
            // is then not called.
            if (!string.IsNullOrEmpty(temporaryFile))
            {
                string serverName;
                uint firstRecord;
                DateTime firstTime;
                uint lastRecord;
                DateTime lastTime;
                // Only the server name from the parse is used; it is passed on to ProcessLogEntry.
                AdevtFileManager.ParseEventFileName(fileFullPath, out serverName, out firstRecord, out firstTime, out lastRecord, out lastTime);

                try
                {
                    ProcessLogFile(changes, temporaryFile, serverName);
                }
                finally
                {
                    // StopUsing is paired with BeginUsing in finally, so it runs even when
                    // ProcessLogFile throws.
                    cf.StopUsing();
                }
            }
        }
    }

    /// <summary>
    /// Reads the file as UTF-8 until ReadLine returns null. Every line is parsed, but only records
    /// inside the half-open window reach ProcessLogEntry. For a window from 10:00 to 11:00, a
    /// record at 10:00 is applied and one at 11:00 is not.
    /// </summary>
    public void ProcessLogFile(EllaVanLib.DataBase.AD.ADChanges changes, string strFileFullPath, string serverName)
    {
        // The using declaration disposes the reader when the method exits, including on
        // exceptions. The Close call below runs first on a normal exit.
        using var reader = new PositionableStreamReader(strFileFullPath, System.Text.Encoding.UTF8);
        string strLineBufferCsvLogEventsData = string.Empty;

        while (true)
        {
            strLineBufferCsvLogEventsData = reader.ReadLine();
            if (null == strLineBufferCsvLogEventsData)
            {
                break;
            }
            var lastchangeeventdata = AdChangeRecord.Parse(strLineBufferCsvLogEventsData, m_domainName);

            // After the first line this is a plain string compare, because IsRegistryMatch caches
            // its lookup. When it matches, each raw record line is traced.
            if (IsRegistryMatch())
            {
                try
                {
                    // Any tracing failure is ignored, so it cannot stop the rest of the file from
                    // being processed.
                    Trace.TraceInformation(StringTable.GetString(638468141), lastchangeeventdata.RawText);
                }
                catch
                {
                }
            }

            if (m_dtStart <= lastchangeeventdata.ChangeTime && lastchangeeventdata.ChangeTime < m_dtEnd)
                ProcessLogEntry(changes, lastchangeeventdata, serverName);
        }

        reader.Close();
    }

    /// <summary>
    /// Negative event ids are ignored. For event 10110, every detail of every change element is
    /// checked. A detail matches when its full property name equals a string-table value and the
    /// element's object GUID equals the record's object name, both ignoring case. A record with no
    /// server name matches nothing.
    /// </summary>
    public void ProcessLogEntry(EllaVanLib.DataBase.AD.ADChanges changes, AdChangeRecord lastchangelogrow, string serverName)
    {
        if (lastchangelogrow.EventId < 0) {
            return;
        }

        foreach (ADChangeElem elem in changes.changes)
        {
            foreach (ADChangeDetails detail in elem.arrDetails)
            {
                if (lastchangelogrow.EventId == 10110
                    && string.Compare(detail.strPropName_Full, StringTable.GetString(638468155), true) == 0
                    && string.Compare(elem.strObjectGuid, lastchangelogrow.ObjectName, true) == 0
                    && !string.IsNullOrEmpty(lastchangelogrow.ServerName))
                {
                    ArrayList userKeys = new ArrayList(detail.hWhoChanged.Keys); //We need this since we are deleting entries in the loop
					// The suffix is built from the computer name of the server that wrote the
					// file. The key is built from the record's own domain and server names.
					string indexEntryWhoChanged = string.Format(StringTable.GetString(638468113), CommonSharedFunctions.GetComputerName(serverName));
					string keyWhoChanged = string.Format(StringTable.GetString(638468580), lastchangelogrow.DomainName, lastchangelogrow.ServerName);
                    // Every who-changed key that ends with this server's suffix, in any case, is
                    // removed, so earlier entries from that file's server give way to the new key.
                    foreach (string userKey in userKeys)
                    {
                        if (userKey.EndsWith(indexEntryWhoChanged, StringComparison.OrdinalIgnoreCase))
                            detail.hWhoChanged.Remove(userKey);
                    }
                    // If keyWhoChanged survived the removal above, it keeps its old time and this
                    // record's time is not stored.
                    if (!detail.hWhoChanged.Contains(keyWhoChanged))
                        detail.hWhoChanged.Add(keyWhoChanged, lastchangelogrow.ChangeTime);

                    // The where-changed entry is rebuilt only when it is missing, and then holds
                    // the single server name passed in.
                    if (!detail.hWhereChanged.ContainsKey(keyWhoChanged))
                    {
                        ArrayList userKeysCopy = new ArrayList(detail.hWhereChanged.Keys); //Need this copy because of delete
                        foreach (string userKey in userKeysCopy)
                        {
                            if (userKey.EndsWith(indexEntryWhoChanged, StringComparison.OrdinalIgnoreCase))
                                detail.hWhereChanged.Remove(userKey);
                        }
                        // The list holds the server name passed in from the file name, not the
                        // server name inside the record.
                        List<string> servers = new List<string>(1);
                        servers.Add(serverName);
                        detail.hWhereChanged.Add(keyWhoChanged, servers);
                    }
                }
            }
        }
    }

    private void CheckForCancel()
    {
        if (null != progress && progress.doCancel)
        {
            throw new ApplicationException(StringTable.GetString(638466928));
        }
    }

    /// <summary>
    /// Reads the setting once. It starts from a string-table default and replaces it with the value
    /// under the domain's encoded registry key if one is returned. With no domain name, only the
    /// default is used. A failure is traced as a warning and the default is kept.
    /// </summary>
    public bool IsRegistryMatch()
    {
        if (string.IsNullOrEmpty(m_registryValue))
        {
            try
            {
                m_registryValue = StringTable.GetString(638452344);

                if (!string.IsNullOrEmpty(m_domainName))
                {
                    string encodedmanagedobjectname = ADCRLib.EllaVanRegistry.RegistryMethods.GetEncodedManagedObjectName(m_domainName);
                    string result = ADCRLib.EllaVanRegistry.RegistryMethods.GetRegistryKey(encodedmanagedobjectname, string.Empty, ADCRLib.EllaVanRegistry.RegistryKeys.REPLICATION_LIVE_UPDATES.ToString());

                    if (result != null)
                    {
                        m_registryValue = result;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(StringTable.GetString(638468602), e.ToString());
            }
        }

        // string.Compare with no options is case-sensitive and uses the current culture.
        return string.Compare(m_registryValue, StringTable.GetString(638461191)) == 0;
    }
}
