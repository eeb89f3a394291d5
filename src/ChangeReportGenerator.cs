/*
 * Builds the directory (AD), Group Policy and Exchange change reports for one domain, either by
 * comparing two saved snapshots or from change lists that were already collected. BuildReport,
 * CompareFromFiles and CompareAdChanges all lead into BuildReportCore. BuildReportCore gathers and
 * filters the changes, loads per-domain mapping and omit tables into instance fields, and then
 * writes each report's header, license text, status line and change tables through
 * AppendChangesTable and BuildGpSection. The AD text is returned, the GP text comes back through a
 * ref parameter, and the Exchange text is left in the public exchangeReport field. The helper
 * methods read fields that a BuildReportCore run fills, so that run has to come first.
 * Cancellation travels as an ApplicationException that carries cancelMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;
using ADCRLib;
using ADCRLib.Configurations.Exchange;
using ADCRLib.Configurations.Exchange.ExchangeFilters;
using ADCRLib.EventFileEngine;
using ADCRLib.Exchange2010;
using static ADCRLib.Exchange2010.AALResult;
using ADCRLib.Exchange2010.CmdletProcessors;
using ADCRLib.Exchange2010.CmdletProcessors.ProcessorFactories;
using ADCRLib.Filter;
using ADCRLib.LDAPOperations;
using ADCRLib.EllaVanLists;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.GP;
using sessioninterfaces;
using sessioninterfaces.Common;

/// <summary>
/// An instance keeps state between calls. aalEvents, exchangeServers, oldADsnap, newADsnap, the
/// value mappers and the hashtables are set during one BuildReportCore run and are read by later
/// helper calls or later runs. This class never clears the hashtables itself before they are loaded
/// again.
/// </summary>
internal sealed class ChangeReportGenerator
{
    /// <summary>
    /// Shared by every instance and created on first use in MarkOmittedDetails, so its omit list is
    /// read once per process, not once per report.
    /// </summary>
    private static OmitContainer omitContainer;

    /// <summary>
    /// When set, BuildReportCore and the table writers report progress through it, and
    /// ThrowIfCancelled checks its doCancel flag. When it is null, no progress is shown and cancel
    /// requests are never turned into an exception.
    /// </summary>
    public ProgressBarF ProgressBar;
    /// <summary>
    /// CurrentStep and StepCount only change the progress title. When StepCount is above 1, the
    /// title gets a step suffix formatted from both numbers, for example step 2 of 3.
    /// </summary>
    public int CurrentStep;
    public int StepCount;

    /// <summary>
    /// Cached text filled by GetUpdateInfo. GetLicenseErrorHtml and GetLicenseWarningHtml append it
    /// only when it is non-empty, so they add nothing until GetUpdateInfo has run once in the
    /// process.
    /// </summary>
    private static string licenseupdateinformation;

    private bool canceled = false;
    /// <summary>
    /// ThrowIfCancelled throws an ApplicationException with exactly this text. BuildReportCore's
    /// catch compares the message with it to tell a user cancellation, which is logged and gives an
    /// empty result, from any other ApplicationException, which is rethrown.
    /// </summary>
    public string cancelMessage = StringTable.bzt(638466928);
    /// <summary>
    /// Holds the succeeded events fetched during the last snapshot comparison on this instance.
    /// CompareAdChanges hands it to AdChangeEventReporter, so on a fresh instance that reporter
    /// gets an empty list.
    /// </summary>
    private List<_Event> aalEvents = new List<_Event>();
    /// <summary>
    /// Set from the registry at the start of each AppendChangesTable call. AppendChangeRow reads it
    /// to decide whether Exchange parameter details get a prefix before their property name.
    /// </summary>
    private bool showParameterPrefix = false;
    /// <summary>
    /// Path of the Exchange data file. If it is still empty when a license warning is persisted,
    /// BuildReportCore derives it from dataFilePath. Later it decides whether Exchange data counts
    /// as present.
    /// </summary>
    public string exchangeReportPath = string.Empty;

    /// <summary>
    /// Exchange servers of the forest, replaced on each run that has Exchange collection enabled.
    /// GetExchangeOrganization matches change paths against each server's organization to choose
    /// the value and name maps.
    /// </summary>
    public List<ServerCatalog> exchangeServers = new List<ServerCatalog>();

    /// <summary>
    /// Rebuilt in every BuildReportCore run. It is the only way the Exchange report text reaches
    /// the caller, since BuildReportCore returns the AD text and hands the GP text back by ref.
    /// </summary>
    public StringBuilder exchangeReport = new StringBuilder();

    /// <summary>
    /// Per-domain tables loaded from configuration files in BuildReportCore. The propsmap tables
    /// map property and type keys to display names. The propnames tables map property keys to the
    /// value kinds TranslateValues understands. The omits tables list object types, objects,
    /// properties and who-changed accounts to skip.
    /// </summary>
    private Hashtable propsmap_AD = new Hashtable();
    private Hashtable propsmap_ECR = new Hashtable();
    private Hashtable propnames_AD = new Hashtable();
    private Hashtable propnames_ECR = new Hashtable();
    private Hashtable omits_objtype_AD = new Hashtable();
    private Hashtable omits_obj_AD = new Hashtable();
    private Hashtable omits_ts_AD = new Hashtable();
    private Hashtable omits_who_GP = new Hashtable();
    private Hashtable omits_alltime_AD = new Hashtable();

    /// <summary>
    /// Created in BuildReportCore from per-domain files. MapExchangeChanges and AppendChangesTable
    /// use them without a null check, so both need a prior BuildReportCore run that reached the
    /// table-loading step.
    /// </summary>
    private ValueMapper valueMapperAD = null;
    private ValueMapper valueMapperECR = null;

    /// <summary>
    /// Real snapshot paths of the current comparison. BuildReportCore overwrites them only when the
    /// argument is not the change-list placeholder, so a change-list run keeps the paths of an
    /// earlier run. GetWhenChangedText parses them to show a time range.
    /// </summary>
    private string oldADsnap = string.Empty;
    private string newADsnap = string.Empty;

    /// <summary>
    /// Count of enabled accounts. It is first taken from the snapshot comparison and pushed to
    /// license enforcement, then replaced by the license helper's own count before the license
    /// warnings are generated.
    /// </summary>
    private int enabledaccounts = 0;

    /// <summary>
    /// Error text gathered by the Group Policy builder in CompareGroupPolicy. When non-empty, it
    /// appears as a formatted warning near the top of the GP report.
    /// </summary>
    private string gpErrorString = string.Empty;

    private ADChangeSecure changeSecure = new ADChangeSecure();

    /// <summary>
    /// Replaces a fixed token inside the hidden-value texts. This happens for full versions when
    /// the who, when or where column, or a GP cell, is not enabled for the report.
    /// </summary>
    private string restrictedValueText = StringTable.bzt(638513045);

    /// <summary>
    /// Cache flag for UseAlternativeSummary. The registry is read once per instance, and
    /// alternativeSummary is reused for every later table.
    /// </summary>
    private bool summaryModeLoaded = false;
    private bool alternativeSummary = false;

    public ChangeReportGenerator()
    {

    }

    /// <summary>
    /// Returns the local host name and its domain, both lowercased and joined by a separator
    /// string. A registry setting controls this and defaults to true when absent; when it is false,
    /// a fixed table string is returned instead. The domain comes from the computer's directory
    /// domain. If that lookup throws, the IP configuration's domain name is used. If that is empty
    /// too, the user's logon domain is used, and only this last fallback is logged.
    /// </summary>
    internal static string ResolveHostAndDomain()
    {
        bool isFQDN = true;

        // A null result leaves isFQDN at its default of true, so the full host-and-domain form is
        // produced unless the setting exists and converts to false.
        Object oUseFQDN = DB_Utils.GetRegistryDBSetting(string.Empty, StringTable.bzt(638482308), StringTable.bzt(638514284));

        if (oUseFQDN != null)
        {
            isFQDN = Convert.ToBoolean(oUseFQDN);
        }

        if (!isFQDN)
            return StringTable.bzt(638456865);


        string domainName = string.Empty;
        string rootDomainName = string.Empty;

        try
        {
            // AD_Utils fills both ref strings, but only domainName is used afterwards. Any
            // exception from the domain lookup or from AD_Utils leads to the fallbacks below.
            AD_Utils.GetDomainParameters(Domain.GetComputerDomain().ToString(), ref domainName, ref rootDomainName);
        }
        catch (Exception e)
        {
            domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

            if (string.IsNullOrEmpty(domainName))
            {
                domainName = Environment.UserDomainName;
                Trace.TraceInformation(StringTable.bzt(638514252) + e.Message);
            }
        }

        return IPGlobalProperties.GetIPGlobalProperties().HostName.ToLower() + StringTable.bzt(638451881) + domainName.ToLower();
    }

    /// <summary>
    /// The flag is read by ThrowIfCancelled together with the progress bar's own doCancel flag.
    /// Setting it has no effect while ProgressBar is null, because ThrowIfCancelled then checks
    /// nothing.
    /// </summary>
    public bool IsCancelled()
    {
        return canceled;
    }

    public void SetCancelled(bool val)
    {
        canceled = val;
    }

    /// <summary>
    /// Returns the lines of a per-domain configuration file, dropping any line whose first
    /// character, after Trim, equals a marker string. Empty lines are not tested by the nested if,
    /// so they are kept in the result. When the file does not exist, the result is an empty list,
    /// never null.
    /// </summary>
    public List<string> ReadConfigLines()
    {
        List<string> lIgnOmits = new List<string>();

        string[] BuiltInOmits = { };
        if (File.Exists(ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638514178), Program.CurrentTaskInfo.strDomainName)))
        {
            BuiltInOmits = File.ReadAllLines(ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638514178), Program.CurrentTaskInfo.strDomainName));

            foreach (string s in BuiltInOmits)
            {
                if (!string.IsNullOrEmpty(s))
                    if (s[0].ToString().Trim() == StringTable.bzt(638471089))
                        continue;

                lIgnOmits.Add(s);
            }
        }

        return lIgnOmits;
    }

    /// <summary>
    /// Narrows change lists to a date window from SnapshotReportForm, but only the list of the
    /// provider that form currently selects; the other two are left as they are. A change stays
    /// when its who-changed table contains both marker keys, or when its time lies inside the
    /// window. All others are removed. Each list is walked from the end, so removing an entry does
    /// not shift entries that are still to be visited.
    /// </summary>
    internal void ApplySessionFilters(ADChanges changes, GPChanges colGpoChanges, ADChanges exchangeChanges)
    {
        if (SnapshotReportForm.currentProvider == eSessionProvider.spAdcr)
        {
            for (int i = changes.changes.Count - 1; i > -1; i--)
            {
                ADChangeElem chgel = (ADChangeElem)changes.changes[i];

                if (chgel.hWhoChanged.Contains(StringTable.bzt(638514667)) && chgel.hWhoChanged.Contains(StringTable.bzt(638482110)))
                    continue;
                else
                {
                    // Both bounds are inclusive and compare full date-time values, so a change
                    // exactly at overrideToDate stays and one a second later is removed.
                    if ((chgel.when <= SnapshotReportForm.overrideToDate && chgel.when >= SnapshotReportForm.overrideFromDate))
                        continue;
                    else
                        changes.changes.Remove(chgel);
                }
            }
        }

        if (SnapshotReportForm.currentProvider == eSessionProvider.spGpcr)
        {
            for (int i = colGpoChanges.changes.Count - 1; i > -1; i--)
            {
                GPChangeElem chgel = colGpoChanges.changes[i];

                if (chgel.hWhoChanged.Contains(StringTable.bzt(638514667)) && chgel.hWhoChanged.Contains(StringTable.bzt(638482110)))
                    continue;
                else
                    if ((chgel.WhenChanged <= SnapshotReportForm.overrideToDate && chgel.WhenChanged >= SnapshotReportForm.overrideFromDate))
                        continue;
                    else
                        colGpoChanges.changes.Remove(chgel);
            }
        }


        if (SnapshotReportForm.currentProvider == eSessionProvider.spECR)
        {
            for (int i = exchangeChanges.changes.Count - 1; i > -1; i--)
            {
                ADChangeElem chgel = (ADChangeElem)exchangeChanges.changes[i];

                if (chgel.hWhoChanged.Contains(StringTable.bzt(638514667)) && chgel.hWhoChanged.Contains(StringTable.bzt(638482110)))
                    continue;
                else
                {
                    if ((chgel.when <= SnapshotReportForm.overrideToDate && chgel.when >= SnapshotReportForm.overrideFromDate))
                        continue;
                    else
                        exchangeChanges.changes.Remove(chgel);
                }
            }
        }
    }

    /// <summary>
    /// Drops Group Policy changes made only by ignored accounts. A change goes when it has at least
    /// one who-changed entry and every entry matches some wildcard among the keys of ignoredUsers;
    /// with three accounts of which two match, it stays. Removal happens in a second pass, so the
    /// collection is not changed while the foreach walks it. Each removed change decrements the
    /// counter for its change type, so the summary totals match the remaining list.
    /// </summary>
    public void RemoveIgnoredGpChanges(GPChanges gpChanges, Hashtable ignoredUsers)
    {
        List<GPChangeElem> toRemove = new List<GPChangeElem>();

        foreach (GPChangeElem change in gpChanges.changes)
        {
            int whoCount = change.hWhoChanged.Count;
            int ignoredCount = 0;

            foreach (DictionaryEntry who in change.hWhoChanged)
            {
                foreach (DictionaryEntry ignored in ignoredUsers)
                {
                    if (AD_Utils.IsInWildcards(who.Key.ToString(), ignored.Key.ToString()))
                    {
                        ignoredCount++;
                        // One matching pattern is enough for an account. The break keeps it from
                        // being counted twice when several patterns match, which would push
                        // ignoredCount past whoCount.
                        break;
                    }
                }
            }

            // A change with no who-changed entries has whoCount 0. Without the whoCount != 0 test,
            // 0 == 0 would mark it for removal.
            if (!toRemove.Contains(change) && ignoredCount == whoCount && whoCount != 0)
                toRemove.Add(change);
        }

        foreach (GPChangeElem change in toRemove)
        {
            gpChanges.changes.Remove(change);

            if (change.ctChangeType == ChangeType.Modified)
                gpChanges.modified--;
            else if (change.ctChangeType == ChangeType.Added)
                gpChanges.added--;
            else if (change.ctChangeType == ChangeType.Deleted)
                gpChanges.removed--;
        }
    }

    /// <summary>
    /// Runs the Group Policy comparison for the two AD snapshots when no GP error was passed in and
    /// GPO support is enabled. Each AD snapshot is mapped to its GP snapshot folder, and the method
    /// returns true only when both folders exist. In that case gpChanges is replaced by a new
    /// GPChanges, which the builder fills only when GP collection is on for the task or a manual GP
    /// report was chosen. A false result leaves gpChanges as the caller passed it.
    /// </summary>
    private bool CompareGroupPolicy(string gpErrorText, string oldSnapshot, string newSnapshot, ref GPChanges gpChanges, bool isManual)
    {
        if (string.IsNullOrEmpty(gpErrorText) && GPSnapshot.EnableGPO())
        {
            string oldGpSnapshot = GPSnapshot.GetGPSnapshotFromADSnapshot(oldSnapshot);
            string newGpSnapshot = GPSnapshot.GetGPSnapshotFromADSnapshot(newSnapshot);
            bool oldExists = Directory.Exists(oldGpSnapshot);
            bool newExists = Directory.Exists(newGpSnapshot);

            if (oldExists && newExists)
            {
                GPChangeBuilder gpBuilder = new GPChangeBuilder(Program.CurrentTaskInfo);
                if (ProgressBar != null)
                    gpBuilder.pbar = ProgressBar;

                gpChanges = new GPChanges();
                if (Program.CurrentTaskInfo.bCollectGP || (isManual && SnapshotReportForm.selectedReportType == SnapshotReportForm.ReportType.GroupPolicy))
                {
                    gpChanges = gpBuilder.Compare(oldGpSnapshot, newGpSnapshot);
                }

                // Checked right after the comparison, which can be long, so a cancel request ends
                // the run before the error text and progress are updated.
                ThrowIfCancelled();
                gpErrorString = gpBuilder.UpdateErrorString();

                // Marks the GP phase as complete. BuildReportCore later resets current to 0 when
                // it finds the bar at max before sharing out the rest of the range.
                if (ProgressBar != null)
                    ProgressBar.current = ProgressBar.max;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Entry point for reports built from saved change files instead of two snapshots. Given files
    /// are merged into one ADChanges and duplicate changes are filtered out. With a null or empty
    /// array, changes stays null and CompareAdChanges receives null, which leads to the
    /// no-previous-snapshot text.
    /// </summary>
    public string CompareFromFiles(string dataFilePath, string errorText, ref string outputPath, string domainName, bool isManual, string extraInfo, string[] changeFiles)
    {
        ADChanges changes = null;

        if (changeFiles != null && changeFiles.Length > 0)
        {
            Trace.TraceInformation(StringTable.bzt(638514680), string.Join(StringTable.bzt(638458072), changeFiles));
            changes = ChangesMerger.GetADChangesFromFiles(changeFiles);
            ADChangeCompare comparer = new ADChangeCompare();
            comparer.FilterDuplicateChanges(changes);
        }

        return CompareAdChanges(dataFilePath, errorText, ref outputPath, domainName, isManual, extraInfo, changes);
    }

    /// <summary>
    /// Builds a report from an existing change list. When changes is non-null, a fixed placeholder
    /// is passed to BuildReportCore as both snapshot names. That makes BuildReportCore take its
    /// change-list path with fromChanges true and leaves oldADsnap and newADsnap unchanged. When
    /// changes is null the names stay empty, so BuildReportCore skips gathering entirely. GP and
    /// Exchange sets start as null and are produced inside BuildReportCore.
    /// </summary>
    public string CompareAdChanges(string dataFilePath, string errorText, ref string outputPath, string domainName, bool isManual, string extraInfo, ADChanges changes)
    {
        string gpReport = string.Empty;
        GPChanges gpChanges = null;
        ADChanges exchangeChanges = null;
        string snapshotPlaceholder = string.Empty;

        if (changes != null)
        {
            snapshotPlaceholder = StringTable.bzt(638514601);

            // With ECR enabled, the change list first goes through AdChangeEventReporter together
            // with aalEvents, the events kept from the last snapshot comparison on this instance.
            if (Program.IsEcrEnabled)
            {
                Trace.TraceInformation(StringTable.bzt(638514613) + aalEvents.Count);
                AdChangeEventReporter eventReporter = new AdChangeEventReporter(changes, aalEvents, domainName, null);
                eventReporter.ProcessChanges();
            }
        }

        // Runs before BuildReportCore loads this run's AD omit tables. On a new instance, the stub
        // therefore receives the empty tables created by the field initialisers.
        RemoveEcrFromAd(changes, domainName, false);

        return BuildReportCore(snapshotPlaceholder, snapshotPlaceholder, dataFilePath, errorText, string.Empty, ref outputPath, domainName, ref changes, ref gpChanges, ref exchangeChanges, ref gpReport, isManual, extraInfo, true);
    }

    private void AddGroupMembership(ADChanges changes, ADChangeBuilder builder)
    {
        foreach (ADChangeElem change in changes.changes)
        {
            foreach (string who in change.hWhoChanged.Keys)
            {
                try
                {
                    // For a name without a backslash, IndexOf returns -1. userName then becomes
                    // the whole string, and the next line throws because Substring gets a length
                    // of -1; the empty catch absorbs it.
                    string userName = who.Substring(who.IndexOf('\\') + 1);
                    string userDomain = who.Substring(0, who.IndexOf('\\'));

                    List<string> groups = changeSecure.GetUserGroupMembership(userDomain, userName);
                    List<string> monitoredGroups = new List<string>();

                    foreach (string group in groups)
                    {
                        foreach (string memberOf in builder.MemberOftxt.Keys)
                        {
                            if (string.Compare(memberOf, group, true) == 0)
                                monitoredGroups.Add(memberOf);
                        }
                    }

                    if (monitoredGroups.Count > 0)
                        change.htObjProps[StringTable.bzt(638514796)] = monitoredGroups;
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Public entry for comparing two snapshot files. It is BuildReportCore with fromChanges false,
    /// so the AD comparison, GP comparison, event import and Exchange processing all run.
    /// </summary>
    public string BuildReport(string oldSnapshot, string newSnapshot, string dataFilePath, string errorText, string gpErrorText, ref string outputPath, string domainName,
        ref ADChanges adChanges, ref GPChanges gpChanges, ref ADChanges exchangeChanges, ref string gpReport, bool isManual, string extraInfo)
    {
        return BuildReportCore(oldSnapshot, newSnapshot, dataFilePath, errorText, gpErrorText, ref outputPath, domainName, ref adChanges, ref gpChanges, ref exchangeChanges, ref gpReport, isManual, extraInfo, false);
    }

    /// <summary>
    /// Produces the three reports in one pass. With no errorText and a non-empty oldSnapshot, it
    /// gathers changes, either by comparing snapshots and importing events or by preparing the
    /// given change list. It then loads the per-domain tables, processes Exchange changes and sorts
    /// everything. Afterwards each report gets a header, license text and then error text,
    /// first-snapshot text or the change tables, followed by a footer. A cancellation gives an
    /// empty string.
    /// </summary>
    private string BuildReportCore(string oldSnapshot, string newSnapshot, string dataFilePath, string errorText, string gpErrorText, ref string outputPath, string domainName,
        ref ADChanges adChanges, ref GPChanges gpChanges, ref ADChanges exchangeChanges, ref string gpReport, bool isManual, string extraInfo, bool fromChanges)
    {
        try
        {
            // When dialogs are suppressed, a fresh progress bar replaces any existing one. It
            // exports its state to shared memory under the provider's variable, so in this mode a
            // caller's ProgressBar is discarded.
            if (SnapshotReportForm.suppressDialogs)
            {
                ProgressBarF.ExportToSharedMemory_Progress = true;
                ProgressBar = new ProgressBarF();
                ProgressBar.pbar_Export_Data_Variable_Name = Shared_Methods.GetProviderVariable(eSessionProvider.spAdcr);
            }

            string gpDataPath = string.Empty;

            Trace.TraceInformation(StringTable.bzt(638514586));
            Trace.TraceInformation(StringTable.bzt(638514547) + oldSnapshot);
            Trace.TraceInformation(StringTable.bzt(638514524) + newSnapshot);

            // The placeholder test ignores case. For a placeholder, the fields keep the paths of
            // the previous run, which the change-list path and GetWhenChangedText rely on.
            if (string.Compare(oldSnapshot, StringTable.bzt(638514601), true) != 0)
                oldADsnap = oldSnapshot;

            if (string.Compare(newSnapshot, StringTable.bzt(638514601), true) != 0)
                newADsnap = newSnapshot;

            string domainNameLower = domainName.ToLower();

            // Summary placement comes from two registry flags: at the end by default, at the start
            // only when enabled. Both can be on at once, and then the summary appears twice in
            // each report.
            bool summaryAtEnd = true;
            object oSummaryAtEnd = DB_Utils.GetRegistryDBSetting(string.Empty, StringTable.bzt(638482308), StringTable.bzt(638514477));
            if (oSummaryAtEnd != null)
                summaryAtEnd = Convert.ToBoolean(oSummaryAtEnd);

            bool summaryAtStart = false;
            object oSummaryAtStart = DB_Utils.GetRegistryDBSetting(string.Empty, StringTable.bzt(638482308), StringTable.bzt(638514487));
            if (oSummaryAtStart != null)
                summaryAtStart = Convert.ToBoolean(oSummaryAtStart);

            // gpDataPath is set only when GPO support is on and GP collection is enabled for the
            // task. Otherwise it stays empty, so every later File.Exists check on it is skipped
            // and hasGpData stays false.
            if (GPSnapshot.EnableGPO())
                gpDataPath = GPSnapshot.GetGPSnapshotFromADSnapshot(dataFilePath);

            if (!Program.CurrentTaskInfo.bCollectGP)
                gpDataPath = string.Empty;

            if (ProgressBar != null)
            {
                string stepText = string.Empty;
                // Adds a step suffix only for multi-step runs, so a single run shows the plain
                // title. An empty title is first replaced by a default text.
                if (StepCount > 1)
                    stepText = StringTable.bzt(638456865) + string.Format(MessageText.bkn(), CurrentStep.ToString(), StepCount.ToString());

                if (string.IsNullOrEmpty(ProgressBar.title))
                    ProgressBar.title = MessageText.bkp();

                ProgressBar.ShowTitle(ProgressBar.title + stepText);
                ProgressBar.ShowProgress(0, string.Empty);
            }

            // These start as null and are filled only while gathering. The rendering code below
            // treats a null list as having no changes, and lastChangeTimes stays null on the
            // change-list path.
            Hashtable lastChangeTimes = null;
            outputPath = string.Empty;
            bool gpCompared = false;
            ArrayList adChangeList = null;
            ArrayList exchangeChangeList = null;
            List<_Event> events = null;
            EventQueryProvider eventProvider = new EventQueryProvider(Program.CurrentTaskInfo);

            // Any error text skips all change gathering. The report then carries only headers,
            // license text and the error message.
            if (string.IsNullOrEmpty(errorText))
            {
                ADChangeBuilder builder = new ADChangeBuilder(Program.CurrentTaskInfo);

                // A null or empty oldSnapshot means there is no earlier snapshot. The gathering
                // block is skipped, and the first-snapshot text is written further down.
                if (oldSnapshot != null && oldSnapshot.Length != 0)
                {
                    if (ProgressBar != null)
                        builder.pbar = ProgressBar;

                    if (!fromChanges)
                    {
                        builder.PropertiesFilter = new DatabaseModifiedPropertiesFilter();
                        // The filter is attached to the builder before Compare2 so it applies to
                        // this comparison. CompareExchangeSnapshots later sets a different filter
                        // on the same builder instance.
                        adChanges = builder.Compare2(oldSnapshot, newSnapshot);
                        ThrowIfCancelled();
                        enabledaccounts = builder.Enabled_Accounts_Count;

                        // The license count is pushed only when the comparison counted at least
                        // one enabled account. A failure there is logged and does not stop the
                        // report.
                        if (enabledaccounts > 0)
                        {
                            try
                            {
                                LicEnforcementHelper.UpdateActualItemsCount(Program.bus, Shared_Methods.ConvertNormalToEncodedManObjName(domainName), builder.Enabled_Accounts_Count);
                            }
                            catch (Exception e)
                            {
                                Trace.TraceInformation(StringTable.bzt(638514457), e.ToString());
                            }
                        }
                    }

                    if (!fromChanges)
                    {
                        try
                        {
                            // A GP comparison failure is turned into gpErrorText. That later
                            // suppresses the GP section and prints the message in the GP report.
                            gpCompared = CompareGroupPolicy(gpErrorText, oldSnapshot, newSnapshot, ref gpChanges, isManual);
                        }
                        catch (Exception e)
                        {
                            gpErrorText = e.Message;
                        }

                        AdevtFileManager eventFileManager = new AdevtFileManager();
                        List<string> eventLogs = eventFileManager.GetEventLogNames(oldSnapshot, newSnapshot);
                        ChangeImporter importer = new ChangeImporter();
                        ThrowIfCancelled();

                        if (ProgressBar != null)
                            importer.Progress = ProgressBar;

                        // Dates are parsed from the snapshot file names and swapped if they are
                        // reversed. fromDate <= toDate therefore holds for the import and the
                        // event queries, even when the newer snapshot was passed first.
                        DateTime fromDate = ADSnapshot.ParseFileName(Path.GetFileName(oldSnapshot));
                        DateTime toDate = ADSnapshot.ParseFileName(Path.GetFileName(newSnapshot));

                        if (fromDate > toDate)
                        {
                            DateTime swap = fromDate;
                            fromDate = toDate;
                            toDate = swap;
                        }

                        SupportChangesManager.SaveChanges<ADChanges>(domainName, adChanges, SupportBreakpoints.AfterCompare);
                        // The importer processes the AD and GP changes against the event logs
                        // found between the two snapshots, limited to fromDate through toDate,
                        // with allowNewElements set beforehand. Applay_bDeleted then runs over the
                        // AD set, and the event files are deleted afterwards.
                        importer.allowNewElements = true;
                        importer.ProcessChanges(adChanges, gpChanges, eventLogs, domainName, fromDate, toDate);
                        ADChangeBuilder.Applay_bDeleted(adChanges);
                        eventFileManager.DeleteRootDomainFiles();

                        // Succeeded events for the window are kept in aalEvents for later
                        // CompareAdChanges calls. Only events passing the domain filter are
                        // written into adChanges; the full list is filtered again by server in the
                        // Exchange step.
                        events = eventProvider.GetSucceededEvents(fromDate, toDate, null);
                        aalEvents = events;
                        List<_Event> domainEvents = TaskFilter.FilterEvents(events, new DomainEventFilter(Program.CurrentTaskInfo.strDomainName));
                        ExchangeChangesWriter.WriteEvents(adChanges, domainEvents, Program.CurrentTaskInfo, true);
                        ExchangeAccountRemover.RemoveExchange2010ComputerAccountsADCR(adChanges, domainName);

                        try
                        {
                            // A fresh ADChangeBuilder supplies the MemberOftxt table. A failure is
                            // logged with its stack trace, and the report continues without group
                            // data.
                            AddGroupMembership(adChanges, new ADChangeBuilder(Program.CurrentTaskInfo));
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError(StringTable.bzt(638513871), e.Message, e.StackTrace);
                        }

                        ThrowIfCancelled();
                        // Passed later to FillEventLogWasClearedByUserFields together with the
                        // data file path.
                        lastChangeTimes = importer.lastChangeTimes;
                    }
                    else
                    {
                        // Change-list path: the given changes are prepared against the remembered
                        // snapshot paths. The ECR entries are then removed again using the omit
                        // tables as they stand, since this run has not loaded them yet.
                        ChangeMergeHelper mergeHelper = new ChangeMergeHelper();
                        mergeHelper.PrepareChanges(adChanges, Program.CurrentTaskInfo, oldADsnap, newADsnap);
                        RemoveEcrFromAd(adChanges, domainName, false);
                    }

                    // Loads the per-domain files into the instance tables. This happens after the
                    // comparison but before every step that reads them: RemoveIgnoredGpChanges,
                    // RemoveFailedAdChangeItems, MapExchangeChanges, RemoveOmittedDetails and
                    // AppendChangesTable.
                    string filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638513796), domainName);
                    ADChangeBuilder.PropnamesToHash(filePath, propsmap_AD, propnames_AD);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638513769), domainName);
                    ADChangeBuilder.PropnamesToHash(filePath, propsmap_ECR, propnames_ECR);
                    Trace.TraceInformation(StringTable.bzt(638513742) + filePath);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638513707), domainName);
                    ADChangeBuilder.OmitElementsToHash(filePath, omits_objtype_AD);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638513678), domainName);
                    ADChangeBuilder.OmitElementsToHash(filePath, omits_obj_AD);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638513682), domainName);
                    ADChangeBuilder.OmitElementsToHash(filePath, omits_ts_AD);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638514167), domainName);
                    ADChangeBuilder.OmitElementsToHash(filePath, omits_alltime_AD);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638514139), domainName);
                    valueMapperAD = new ValueMapper(filePath);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638514111), domainName);
                    valueMapperECR = new ValueMapper(filePath);
                    filePath = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638514051), domainName);
                    ADChangeBuilder.OmitElementsToHash(filePath, omits_who_GP);

                    // gpChanges can still be null here, for example on the change-list path or
                    // when CompareGroupPolicy did not find both folders.
                    if (gpChanges != null)
                        RemoveIgnoredGpChanges(gpChanges, omits_who_GP);

                    // The Exchange state is reset for this run. exchangeChanges is non-null from
                    // here on, which the Exchange processing below relies on.
                    exchangeServers.Clear();
                    exchangeChanges = new ADChanges();

                    if (Program.CurrentTaskInfo.bCollectExchange)
                    {
                        try
                        {
                            // A failed server lookup is logged and treated as no servers. A manual
                            // Exchange report can still go ahead through the condition below.
                            exchangeServers = Singleton<ExchangeConfiguration2>.Instance.GetForestExchangeServers(domainName, new Exchange2003Filter());
                        }
                        catch (Exception e)
                        {
                            Trace.TraceWarning(StringTable.bzt(638514022), e.ToString());
                            exchangeServers = new List<ServerCatalog>();
                        }

                        // The Exchange comparison runs when servers were found or the user
                        // explicitly chose an Exchange report. CompareExchangeSnapshots tags every
                        // result, and the two omit passes rely on that tag. The first drops added
                        // or deleted entries of one object type; the second drops server entries
                        // whose path names a server other than domainName.
                        if (exchangeServers.Count > 0 || (isManual && SnapshotReportForm.selectedReportType == SnapshotReportForm.ReportType.Exchange))
                        {
                            exchangeChanges = CompareExchangeSnapshots(oldSnapshot, newSnapshot, builder);
                            OmitRemovedServerChanges(exchangeChanges);
                            exchangeChanges = OmitRemovedServer(exchangeChanges, domainName);
                        }
                    }
                    else
                        exchangeChanges = new ADChanges();

                    // Half of the remaining range is given to this step. With max 100 and current
                    // 40, progressStep is 30. A bar already at max is reset to 0 first, so for max
                    // 100 the step becomes 50. It never goes below 1.
                    int progressStep = 1;
                    if (ProgressBar != null)
                    {
                        if (ProgressBar.current >= ProgressBar.max)
                            ProgressBar.current = 0;

                        progressStep = (ProgressBar.max - ProgressBar.current) / 2;
                        if (progressStep < 1)
                            progressStep = 1;

                        Trace.TraceInformation(string.Concat(StringTable.bzt(638513965), ProgressBar.max, StringTable.bzt(638513982), ProgressBar.current, StringTable.bzt(638513930), progressStep));
                        ProgressBar.ShowProgress(ProgressBar.current, MessageText.bkf());
                    }

                    // Exchange processing runs only on the comparison path. With change lists,
                    // exchangeChangeList stays null and the Exchange report shows its no-changes
                    // text.
                    if (!fromChanges)
                    {
                        if (ProgressBar != null)
                            builder.pbar = ProgressBar;

                        SupportChangesManager.SaveChanges<ADChanges>(domainName, adChanges, SupportBreakpoints.BeforeProcessPropNames);
                        // AD property names are processed first, then the Exchange changes. The AD
                        // changes are then copied into the Exchange set, so those copies already
                        // carry processed names and no deleted details.
                        builder.ProcessPropNames(adChanges);
                        SupportChangesManager.SaveChanges<ADChanges>(domainName, adChanges, SupportBreakpoints.AfterProcessPropNames);
                        builder.ProcessPropNames(exchangeChanges);
                        CopyChanges(adChanges, exchangeChanges);

                        // exchangeChangeList refers to the same list object as
                        // exchangeChanges.changes. Removals made by the filters below change
                        // exchangeChanges too, and the AddRange of cmdlet changes extends this
                        // same list.
                        exchangeChangeList = exchangeChanges.changes;
                        Trace.TraceInformation(StringTable.bzt(638513942) + exchangeChangeList.Count.ToString());
                        exchangeChangeList = RemoveFailedAdChangeItems(exchangeChangeList, exchangeChanges, domainName);
                        ApplyEcrAdvancedFilters(exchangeChanges, adChanges);
                        RemoveUnmonitoredDetails(exchangeChangeList);
                        ProcessChangesMethods.UpdateADChangesWhoFromDetails(exchangeChanges);

                        ExchangeCmdletProcessorFactory processorFactory = new ExchangeCmdletProcessorFactory();
                        ICmdletProcessor processor = processorFactory.GetCmdletProcessor(domainName);
                        // events is non-null here because it was assigned under the same
                        // !fromChanges condition above. The log line records the filtered count
                        // next to the total.
                        List<_Event> serverEvents = TaskFilter.FilterEvents(events, new ServerFilter(Program.CurrentTaskInfo.strDomainName));
                        Trace.TraceInformation(StringTable.bzt(638513350), serverEvents.Count, events.Count);
                        exchangeChanges.changes.AddRange(processor.ToADChanges(serverEvents).changes);
                        ExchangeAccountRemover.RemoveExchange2010ComputerAccountsECR(exchangeChanges, domainName);
                        // Runs after the cmdlet changes were appended, so the omit rules also
                        // reach those entries. The list is changed in place and the return value
                        // is not needed.
                        RemoveOmittedDetails(exchangeChangeList);

                        try
                        {
                            // Audit logs are processed only when there are Exchange changes and
                            // the auditing folder exists. Any failure is logged, and the report
                            // goes on without audit data.
                            if (exchangeChanges.changes != null && exchangeChanges.changes.Count > 0)
                            {
                                string auditingPath = CommonSharedFunctions.GetExchangeAuditingPath(Program.CurrentTaskInfo.strSavePath, Program.CurrentTaskInfo.strDomainName);
                                if (Directory.Exists(auditingPath))
                                {
                                    AdevtFileManager auditFileManager = new AdevtFileManager();
                                    List<string> auditLogs = auditFileManager.GetEventLogNames(oldSnapshot, newSnapshot, auditingPath);
                                    if (auditLogs != null && auditLogs.Count > 0)
                                    {
                                        DateTime auditFrom = ADSnapshot.ParseFileName(Path.GetFileName(oldSnapshot));
                                        DateTime auditTo = ADSnapshot.ParseFileName(Path.GetFileName(newSnapshot));
                                        ChangeLogProcessor logProcessor = new ChangeLogProcessor(auditFrom, auditTo, domainName);
                                        logProcessor.ProcessFiles(exchangeChanges, auditLogs);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError(StringTable.bzt(638513292), e.ToString());
                        }

                        // Sorting comes last, after cmdlet and audit processing may have added or
                        // changed entries.
                        exchangeChangeList.Sort(new ECRChangeCompare());
                    }

                    if (adChanges != null)
                    {
                        // adChangeList is the separate list returned by CloneElements and is the
                        // one rendered in the AD table. adChanges keeps its own list, and both are
                        // sorted with the same comparer.
                        ProcessChangesMethods.UpdateADChangesWhoFromDetails(adChanges);
                        adChangeList = adChanges.CloneElements();
                        ADChangeCompare comparer = new ADChangeCompare();
                        adChanges.changes.Sort(comparer);
                        adChangeList.Sort(comparer);
                    }

                    if (ProgressBar != null)
                    {
                        ThrowIfCancelled();
                        ProgressBar.ShowProgress(ProgressBar.current + progressStep);
                    }
                }
            }

            // Session date filtering applies only in dialog-less mode, and only when at least one
            // override date differs from DateTime.MinValue.
            if (SnapshotReportForm.suppressDialogs && (SnapshotReportForm.overrideFromDate != DateTime.MinValue || SnapshotReportForm.overrideToDate != DateTime.MinValue))
            {
                ApplySessionFilters(adChanges, gpChanges, exchangeChanges);
            }

            // Initial capacity assumes about 500 characters per change plus one extra: 9 changes
            // give 5000. The GP builder reuses the AD count for its estimate.
            StringBuilder adReport = new StringBuilder(500 * (adChangeList == null ? 1 : adChangeList.Count + 1));
            adReport.Append(MessageText.bku());
            exchangeReport = new StringBuilder(500 * (exchangeChangeList == null ? 1 : exchangeChangeList.Count + 1));
            StringBuilder gpReportBuilder = new StringBuilder(500 * (adChangeList == null ? 1 : adChangeList.Count + 1));
            exchangeReport.Append(MessageText.bku());
            gpReportBuilder.Append(MessageText.bku());

            // Each report starts with the same header, then the license error text for its product
            // code, then an optional license warning.
            adReport.Append(GetLicenseErrorHtml(Program.License, StringTable.bzt(638484220)));
            gpReportBuilder.Append(GetLicenseErrorHtml(Program.License, StringTable.bzt(638513245)));
            exchangeReport.Append(GetLicenseErrorHtml(Program.License, StringTable.bzt(638513232)));

            string adLicenseWarning = string.Empty;
            string gpLicenseWarning = string.Empty;
            string exchangeLicenseWarning = string.Empty;

            // The count for the warnings is reloaded from license enforcement. If that fails, the
            // value from the comparison, or 0, is kept.
            try
            {
                enabledaccounts = LicEnforcementHelper.GetActualItemsForDomainsOrOus(Program.bus);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(StringTable.bzt(638513194), e);
            }

            UserFriendlyLicense ufLicense = new UserFriendlyLicense();
            adLicenseWarning = ufLicense.LicenseWarningHTML(Program.License, UserFriendlyLicense.TypeOfCountedItems.EnabledAccounts, enabledaccounts, StringTable.bzt(638484220));
            gpLicenseWarning = ufLicense.LicenseWarningHTML(Program.License, UserFriendlyLicense.TypeOfCountedItems.EnabledAccounts, enabledaccounts, StringTable.bzt(638513245));
            exchangeLicenseWarning = ufLicense.LicenseWarningHTML(Program.License, UserFriendlyLicense.TypeOfCountedItems.EnabledAccounts, enabledaccounts, StringTable.bzt(638513232));

            if (!string.IsNullOrEmpty(adLicenseWarning))
                adReport.Append(adLicenseWarning + StringTable.bzt(638503201));

            if (!string.IsNullOrEmpty(gpLicenseWarning))
                gpReportBuilder.Append(gpLicenseWarning + StringTable.bzt(638503201));

            if (!string.IsNullOrEmpty(exchangeLicenseWarning))
                exchangeReport.Append(exchangeLicenseWarning + StringTable.bzt(638503201));

            // gpErrorString comes from the GP builder and is separate from gpErrorText, which
            // holds an error passed in or caught during the GP comparison. Only gpErrorString
            // produces this warning block.
            if (!string.IsNullOrEmpty(gpErrorString))
            {
                string gpWarning = FormatWarningHtml(string.Format(MessageText.bfk(), StringTable.bzt(638513172), gpErrorString) + StringTable.bzt(638513633) + MessageText.bli());
                gpReportBuilder.Append(gpWarning + StringTable.bzt(638473104));
            }

            adReport.Append(StringTable.bzt(638475222));
            gpReportBuilder.Append(StringTable.bzt(638475222));
            exchangeReport.Append(StringTable.bzt(638475222));

            // When terminal services are not available, the same notice is added to all three
            // reports.
            if (!ADSnapshot.IsTerminalServicesAvailable())
            {
                adReport.Append(MessageText.bjs());
                gpReportBuilder.Append(MessageText.bjs());
                exchangeReport.Append(MessageText.bjs());
            }

            FileInfo dataFile = null;
            bool hasData = false;

            // hasData is true only for an existing, non-empty data file, and its path is then
            // returned through outputPath. If the file disappears between File.Exists and
            // FileInfo.Length, the handler creates an empty file at that path and logs a warning,
            // leaving hasData false.
            try
            {
                if (dataFilePath.Length > 0 && File.Exists(dataFilePath))
                    dataFile = new FileInfo(dataFilePath);

                if (dataFile != null && dataFile.Length > 0)
                {
                    hasData = true;
                    outputPath = dataFilePath;
                    ADSnapshot.FillEventLogWasClearedByUserFields(outputPath, lastChangeTimes);
                }
            }
            catch (FileNotFoundException)
            {
                using (File.Create(dataFilePath))
                {
                }
                Trace.TraceWarning(string.Format(StringTable.bzt(638513653), dataFilePath));
            }

            try
            {
                // License warnings are persisted only when the AD warning is non-empty. Each
                // target file gets its text once: it is created when missing and appended to only
                // when it does not already contain the warning, so repeated runs add no copies.
                // The GP and Exchange files follow the same rule with their own warnings. Any I/O
                // failure is logged, and the report continues.
                if (!string.IsNullOrEmpty(adLicenseWarning))
                {
                    if (string.IsNullOrEmpty(dataFilePath))
                    {
                        // Without a data file path, one is derived from the new snapshot name plus
                        // a suffix. The new value applies to dataFilePath for the rest of the
                        // method.
                        dataFilePath = newSnapshot + StringTable.bzt(638472590);
                    }

                    string licensePath = dataFilePath.Replace(StringTable.bzt(638513572), StringTable.bzt(638513593));
                    if (File.Exists(licensePath))
                    {
                        string content = File.ReadAllText(licensePath);
                        if (!content.Contains(adLicenseWarning))
                            File.AppendAllText(licensePath, adLicenseWarning);
                    }
                    else
                        File.WriteAllText(licensePath, adLicenseWarning);

                    if (GPSnapshot.EnableGPO())
                    {
                        // On the change-list path newSnapshot is the placeholder, so the
                        // remembered newADsnap is used to find the GP folder.
                        string gpLicensePath = GPSnapshot.GetGPSnapshotFromADSnapshot(newSnapshot != StringTable.bzt(638514601) ? newSnapshot : newADsnap) + StringTable.bzt(638513544);
                        if (File.Exists(gpLicensePath))
                        {
                            string content = File.ReadAllText(gpLicensePath);
                            if (!content.Contains(gpLicenseWarning))
                                File.AppendAllText(gpLicensePath, gpLicenseWarning);
                        }
                        else
                            File.WriteAllText(gpLicensePath, gpLicenseWarning);
                    }

                    if (Program.CurrentTaskInfo.bCollectExchange || (isManual && SnapshotReportForm.selectedReportType == SnapshotReportForm.ReportType.Exchange))
                    {
                        if (string.IsNullOrEmpty(exchangeReportPath))
                        {
                            // Derived by substring replacement in dataFilePath only while still
                            // empty, then kept in the field for later runs on this instance.
                            exchangeReportPath = dataFilePath.Replace(StringTable.bzt(638513556), StringTable.bzt(638513515));
                        }

                        string exchangeLicensePath = exchangeReportPath.Replace(StringTable.bzt(638513572), StringTable.bzt(638513593));
                        if (File.Exists(exchangeLicensePath))
                        {
                            string content = File.ReadAllText(exchangeLicensePath);
                            if (!content.Contains(exchangeLicenseWarning))
                                File.AppendAllText(exchangeLicensePath, exchangeLicenseWarning);
                        }
                        else
                            File.WriteAllText(exchangeLicensePath, exchangeLicenseWarning);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(StringTable.bzt(638513530), e.ToString());
            }

            bool hasExchangeData = false;
            // Exchange data counts as present only for a file longer than 2 bytes, so a file of
            // two bytes or fewer is treated as empty.
            if (exchangeReportPath.Length > 0 && File.Exists(exchangeReportPath))
            {
                if (new FileInfo(exchangeReportPath).Length > 2)
                {
                    hasExchangeData = true;
                }
            }

            // TrimMessage throws ArgumentNullException on null, so both error strings must be
            // non-null here; CompareAdChanges passes string.Empty for the GP error. Line breaks
            // are removed and trailing dots trimmed before the messages are formatted into the
            // reports.
            errorText = TrimMessage(errorText);
            gpErrorText = TrimMessage(gpErrorText);

            // The GP error is written first. The three branches below then decide the body: an
            // error for all reports, no old snapshot, or the full change tables.
            if (!string.IsNullOrEmpty(gpErrorText))
            {
                gpReportBuilder.Append(string.Format(MessageText.bih(), domainNameLower, gpErrorText));
            }

            if (!string.IsNullOrEmpty(errorText))
            {
                adReport.Append(string.Format(MessageText.bih(), domainNameLower, errorText));
                gpReportBuilder.Append(string.Format(MessageText.bih(), domainNameLower, errorText));
                exchangeReport.Append(string.Format(MessageText.bih(), domainNameLower, errorText));

                if (!string.IsNullOrEmpty(extraInfo))
                {
                    adReport.Append(extraInfo + StringTable.bzt(638503201));
                    gpReportBuilder.Append(extraInfo + StringTable.bzt(638503201));
                    exchangeReport.Append(extraInfo + StringTable.bzt(638503201));
                }
            }
            else if (oldSnapshot == null || oldSnapshot.Length == 0)
            {
                // First-snapshot case. The AD text depends on saved data, and the Exchange text
                // also accepts its own data file. The GP text additionally depends on GPMC being
                // installed, on the run not being manual and on the absence of a GP error.
                if (hasData)
                    adReport.Append(string.Format(MessageText.biv() + StringTable.bzt(638503201), domainNameLower));
                else
                    adReport.Append(string.Format(MessageText.bil() + StringTable.bzt(638456865), domainNameLower));

                adReport.Append(MessageText.bii());

                if (hasExchangeData || hasData)
                    exchangeReport.Append(string.Format(MessageText.biv() + StringTable.bzt(638503201), domainNameLower));
                else
                    exchangeReport.Append(string.Format(MessageText.bil() + StringTable.bzt(638456865), domainNameLower));

                exchangeReport.Append(MessageText.bij());

                if (TraceHelper.TraceLevel == TraceLevel.Verbose)
                    Trace.TraceInformation(StringTable.bzt(638513489));

                if (!GPSnapshot.IsGPMCInstalled())
                {
                    if (string.IsNullOrEmpty(gpErrorText))
                    {
                        gpReportBuilder.Append(MessageText.bjn() + StringTable.bzt(638473104));
                    }
                }
                else
                {
                    bool hasGpData = false;
                    FileInfo gpDataFile = null;

                    if (gpDataPath.Length > 0 && File.Exists(gpDataPath))
                        gpDataFile = new FileInfo(gpDataPath);

                    if (gpDataFile != null && gpDataFile.Length > 0)
                    {
                        hasGpData = true;
                    }

                    if (hasData)
                    {
                        if (!isManual)
                        {
                            gpReportBuilder.Append(string.Format(MessageText.biv() + StringTable.bzt(638473104), domainNameLower));
                        }

                        if (string.IsNullOrEmpty(gpErrorText))
                        {
                            gpReportBuilder.Append(StringTable.bzt(638473104));
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(gpErrorText))
                        {
                            if (!isManual)
                            {
                                if (hasGpData)
                                    gpReportBuilder.Append(string.Format(MessageText.biv() + StringTable.bzt(638503201), domainNameLower));
                                else
                                    gpReportBuilder.Append(string.Format(MessageText.bil() + StringTable.bzt(638456865), domainNameLower));
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(gpErrorText))
                    {
                        if (!isManual)
                        {
                            gpReportBuilder.Append(MessageText.bik());
                        }
                    }
                }
            }
            else
            {
                // The omit list handled by MarkOmittedDetails is applied to the AD list only here,
                // just before rendering. If that fails, the list stays as it was.
                ApplyOmitList(ref adChangeList);

                bool noAdChanges = adChangeList == null || adChangeList.Count == 0;
                bool noExchangeChanges = exchangeChangeList == null || exchangeChangeList.Count == 0;

                // With saved data, the heading reports changes only when the product part is
                // enabled and the filtered list is not empty; otherwise the no-changes variant is
                // used. Without saved data a different heading is written, and for GP only when a
                // comparison actually took place.
                if (hasData)
                {
                    if (Program.IsAdcrEnabled && !noAdChanges)
                        adReport.Append(string.Format(MessageText.biw() + StringTable.bzt(638503201), domainNameLower));
                    else
                        adReport.Append(string.Format(MessageText.biu() + StringTable.bzt(638503201), domainNameLower));

                    if (Program.IsEcrEnabled && !noExchangeChanges)
                        exchangeReport.Append(string.Format(MessageText.biw() + StringTable.bzt(638503201), domainNameLower));
                    else
                        exchangeReport.Append(string.Format(MessageText.biu() + StringTable.bzt(638503201), domainNameLower));

                    gpReportBuilder.Append(string.Format(MessageText.biu() + StringTable.bzt(638473104), domainNameLower));

                    if (string.IsNullOrEmpty(gpErrorText))
                    {
                        gpReportBuilder.Append(StringTable.bzt(638473104));
                    }
                }
                else
                {
                    adReport.Append(string.Format(MessageText.bir() + StringTable.bzt(638456865), domainNameLower));

                    if (hasExchangeData)
                    {
                        if (Program.IsEcrEnabled && !noExchangeChanges)
                            exchangeReport.Append(string.Format(MessageText.biw() + StringTable.bzt(638503201), domainNameLower));
                        else
                            exchangeReport.Append(string.Format(MessageText.biu() + StringTable.bzt(638503201), domainNameLower));
                    }
                    else
                        exchangeReport.Append(string.Format(MessageText.bir() + StringTable.bzt(638456865), domainNameLower));

                    if (string.IsNullOrEmpty(gpErrorText))
                    {
                        if (gpCompared)
                        {
                            gpReportBuilder.Append(string.Format(MessageText.bir() + StringTable.bzt(638456865), domainNameLower));
                        }
                    }
                }

                // AppendChangesTable writes the table and returns the summary. It writes the
                // summary itself only when summaryAtStart is set; the placement at the end is
                // handled here.
                string adSummary = string.Empty;
                if (!noAdChanges)
                {
                    adSummary = AppendChangesTable(StringTable.bzt(638484220), adChangeList, adChanges, adSummary, adReport, Program.IsAdcrEnabled, summaryAtEnd, summaryAtStart);
                }
                else
                {
                    adReport.Append(MessageText.bin());
                }

                if (summaryAtEnd && !string.IsNullOrEmpty(adSummary))
                {
                    adReport.Append(StringTable.bzt(638473104));
                    adReport.Append(adSummary);
                }

                string exchangeSummary = string.Empty;
                if (!noExchangeChanges)
                {
                    Trace.TraceInformation(StringTable.bzt(638513409), exchangeChangeList.Count, exchangeChanges.changes.Count);
                    exchangeSummary = AppendChangesTable(StringTable.bzt(638513232), exchangeChangeList, exchangeChanges, exchangeSummary, exchangeReport, Program.IsEcrEnabled, summaryAtEnd, summaryAtStart);
                }
                else
                {
                    exchangeReport.Append(MessageText.bio());
                }

                if (summaryAtEnd && !string.IsNullOrEmpty(exchangeSummary))
                {
                    exchangeReport.Append(StringTable.bzt(638473104));
                    exchangeReport.Append(StringTable.bzt(638516937) + exchangeSummary + StringTable.bzt(638516951));
                }

                // Cmdlet events are fetched for the whole range of the two snapshot files. These
                // exist only on the snapshot path, and the events are added to the Exchange report
                // only when the registry flag read by IsAalReportEnabled is set.
                if (File.Exists(oldSnapshot) && File.Exists(newSnapshot))
                {
                    DateTime fromDate = ADSnapshot.ParseFileName(Path.GetFileName(oldSnapshot));
                    DateTime toDate = ADSnapshot.ParseFileName(Path.GetFileName(newSnapshot));
                    events = eventProvider.GetAllEvents(fromDate, toDate);

                    if (IsAalReportEnabled())
                    {
                        Trace.TraceInformation(StringTable.bzt(638516920));
                        AppendCmdletEvents(events, exchangeReport);
                    }
                }

                // The GP section is built only on the snapshot path and without a GP error. With
                // GPO support disabled, gpSection and gpSummary stay empty, so nothing is
                // appended.
                if (string.IsNullOrEmpty(gpErrorText) && !fromChanges)
                {
                    string gpSummary = string.Empty;
                    string gpSection = string.Empty;

                    if (GPSnapshot.EnableGPO())
                    {
                        string oldGpSnapshot = GPSnapshot.GetGPSnapshotFromADSnapshot(oldSnapshot);
                        string newGpSnapshot = GPSnapshot.GetGPSnapshotFromADSnapshot(newSnapshot);
                        gpSection = BuildGpSection(StringTable.bzt(638516870), oldGpSnapshot, newGpSnapshot, gpDataPath, gpChanges, ref gpSummary, hasData, summaryAtStart, domainNameLower);
                    }

                    gpReportBuilder.Append(gpSection);

                    if (summaryAtEnd && !string.IsNullOrEmpty(gpSummary))
                    {
                        gpReportBuilder.Append(StringTable.bzt(638473104) + gpSummary);
                    }
                }
            }

            // Scheduled, non-manual reports end with a footer. Unless the registry setting turns
            // it off, the footer also shows the host and domain from ResolveHostAndDomain, which
            // is called once per report.
            if (!isManual)
            {
                adReport.Append(StringTable.bzt(638473104));
                exchangeReport.Append(StringTable.bzt(638473104));
                gpReportBuilder.Append(StringTable.bzt(638473104));
                adReport.Append(StringTable.bzt(638516848));
                exchangeReport.Append(StringTable.bzt(638516848));
                gpReportBuilder.Append(StringTable.bzt(638516848));

                bool showComputerName = true;
                object oShowComputerName = DB_Utils.GetRegistryDBSetting(string.Empty, StringTable.bzt(638482308), StringTable.bzt(638516828));
                if (oShowComputerName != null)
                {
                    showComputerName = Convert.ToBoolean(oShowComputerName);
                }

                if (showComputerName)
                {
                    adReport.Append(string.Format(MessageText.bia(), ResolveHostAndDomain()));
                    exchangeReport.Append(string.Format(MessageText.bhz(), ResolveHostAndDomain()));
                    gpReportBuilder.Append(string.Format(MessageText.big(), ResolveHostAndDomain()));
                }

                adReport.Append(MessageText.bkt());
            }

            gpReportBuilder.Append(MessageText.bkt());
            exchangeReport.Append(MessageText.bkt());
            gpReport = gpReportBuilder.ToString();
            return adReport.ToString();
        }
        catch (ApplicationException e)
        {
            // Only ApplicationException is caught here; other exceptions pass through to the
            // caller unchanged.
            if (e.Message == cancelMessage)
                Trace.TraceInformation(StringTable.bzt(638516779) + e.Message);
            else
            {
                Trace.TraceError(StringTable.bzt(638516784) + e.Message + StringTable.bzt(638516742) + e.StackTrace);
                throw;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Reads a value from the spAdcr provider's registry area and compares it exactly with a fixed
    /// string. Any other value means disabled.
    /// </summary>
    private static bool IsAalReportEnabled()
    {
        string productCode = Shared_Methods.GetProviderProductCode(eSessionProvider.spAdcr);
        string value = Shared_Methods.GetProviderRegistryValue(productCode, StringTable.bzt(638516920), StringTable.bzt(638452344));
        return value == StringTable.bzt(638461191);
    }

    /// <summary>
    /// Same lookup as IsAalReportEnabled with a different value name. AppendChangesTable calls it
    /// once per table.
    /// </summary>
    private static bool IsParameterPrefixEnabled()
    {
        string productCode = Shared_Methods.GetProviderProductCode(eSessionProvider.spAdcr);
        string value = Shared_Methods.GetProviderRegistryValue(productCode, StringTable.bzt(638516755), StringTable.bzt(638452344));
        return value == StringTable.bzt(638461191);
    }

    /// <summary>
    /// Among the tagged Exchange-snapshot entries of the Exchange server type, keeps only those
    /// that belong to domainName. The server name is the part of a property value after its first
    /// separator. An entry is removed when that part differs from domainName by exact,
    /// case-sensitive comparison. Entries without the property, or whose separator is missing or at
    /// position 0, are kept. Walking backward keeps RemoveAt from skipping entries.
    /// </summary>
    private ADChanges OmitRemovedServer(ADChanges chgs, string domainName)
    {
        for (int i = chgs.changes.Count - 1; i >= 0; i--)
        {
            ADChangeElem ch = (ADChangeElem)chgs.changes[i];

            if ((ch.objectstring == StringTable.bzt(638517232)) && (ch.strObjectType == ExchangeTargetType.Exchange_Server.ToString()))
            {
                if (ch.htRWObjProps.ContainsKey(StringTable.bzt(638499986)))
                {
                    string path = ((ADProp)ch.htRWObjProps[StringTable.bzt(638499986)]).m_value;
                    int serverNamePos = path.IndexOf(StringTable.bzt(638451881));
                    if (serverNamePos > 0)
                    {
                        string server = path.Substring(serverNamePos + 1);
                        if (server != domainName)
                            chgs.changes.RemoveAt(i);
                    }
                }
            }
        }

        return chgs;
    }

    /// <summary>
    /// Removes added and deleted entries of one fixed object type among the changes tagged by
    /// CompareExchangeSnapshots. Modified entries of that type stay in the list.
    /// </summary>
    private void OmitRemovedServerChanges(ADChanges chgs)
    {
        for (int i = chgs.changes.Count - 1; i >= 0; i--)
        {
            ADChangeElem ch = (ADChangeElem)chgs.changes[i];

            if ((ch.objectstring == StringTable.bzt(638517232)) && (ch.strObjectType == StringTable.bzt(638517187)))
                if (ch.ctChangeType == ChangeType.Added || ch.ctChangeType == ChangeType.Deleted)
                    chgs.changes.RemoveAt(i);
        }
    }

    /// <summary>
    /// Wraps the list in a new ADChanges so MarkOmittedDetails can work on it, then takes that
    /// set's list back. The ref parameter is reassigned only after success, so after an exception
    /// the caller keeps its original list and the failure is only logged.
    /// </summary>
    private void ApplyOmitList(ref ArrayList changeList)
    {
        try
        {
            ADChanges changes = new ADChanges();
            changes.changes.AddRange(changeList);
            MarkOmittedDetails(changes);
            changeList = changes.changes;
        }
        catch (Exception e)
        {
            Trace.TraceWarning(StringTable.bzt(638517162), e.ToString());
        }
    }

    /// <summary>
    /// Flags details listed in the omit file by setting bDeleted. It checks both the full and the
    /// short property name, each prefixed with the object type and a separator. Flagged details
    /// stay in their lists; AppendChangeRow skips them later. Applay_bDeleted and Refresh then run
    /// on the whole set. A null set or list is ignored, but the omit container is still loaded.
    /// </summary>
    private void MarkOmittedDetails(ADChanges changes)
    {
        if (omitContainer == null)
            omitContainer = new OmitContainer(new TxtFileReader(StringTable.bzt(638517123)), false);

        if (changes != null && changes.changes != null)
        {
            foreach (ADChangeElem change in changes.changes)
            {
                foreach (ADChangeDetails detail in change.arrDetails)
                {
                    if (omitContainer.IsOmit(change.strObjectType + StringTable.bzt(638451881) + detail.strPropName_Full) ||
                        omitContainer.IsOmit(change.strObjectType + StringTable.bzt(638451881) + detail.strPropName))
                    {
                        detail.bDeleted = true;
                    }
                }
            }

            ADChangeBuilder.Applay_bDeleted(changes);
            changes.Refresh();
        }
    }

    /// <summary>
    /// Returns the hidden-value text when the column is not enabled, with a separate text for the
    /// Exchange report type. When enabled, it formats the who-changed and where tables. If that
    /// gives nothing, a fixed unknown text is used, with its own variant for tagged
    /// Exchange-snapshot changes in the Exchange report. The suffix needs markIncomplete, a
    /// Modified change and a false result from eaAssert_GEN_OnlyMailBoxPermissionChanges.
    /// </summary>
    private string GetWhoChangedText(string reportType, bool isEnabled, ADChangeElem change, bool markIncomplete)
    {
        string whoChanged = MessageText.bet();
        if (reportType == StringTable.bzt(638513232))
            whoChanged = MessageText.beu();

        if (isEnabled)
        {
            whoChanged = ADChanges.GetWhoChangedString(change.hWhoChanged, change.hWhereChanged, false, true);
            if (whoChanged == null || whoChanged.Length == 0)
            {
                string suffix = string.Empty;
                if (markIncomplete)
                {
                    if (change.ctChangeType == ChangeType.Modified && !eaAssert_GEN_OnlyMailBoxPermissionChanges(change))
                    {
                        suffix = StringTable.bzt(638517088);
                    }
                }

                if (reportType == StringTable.bzt(638513232) && change.objectstring == StringTable.bzt(638517232))
                    whoChanged = StringTable.bzt(638517008) + suffix;
                else
                    whoChanged = StringTable.bzt(638482110) + suffix;
            }
        }

        return whoChanged;
    }

    /// <summary>
    /// DateTime.MinValue marks an unknown time. In the Exchange report, tagged Exchange-snapshot
    /// changes with an unknown time show the range between the two snapshot file names instead, in
    /// a fixed format joined by a separator. This reads oldADsnap and newADsnap, so BuildReportCore
    /// must have set them.
    /// </summary>
    private string GetWhenChangedText(string reportType, bool isEnabled, ADChangeElem change)
    {
        string whenChanged = MessageText.bet();
        if (reportType == StringTable.bzt(638513232))
            whenChanged = MessageText.beu();

        if (isEnabled)
        {
            if (change.when == DateTime.MinValue)
                whenChanged = StringTable.bzt(638516470);
            else
                whenChanged = change.when.ToLocalTime().ToString();

            if (reportType == StringTable.bzt(638513232) && whenChanged == StringTable.bzt(638516470) && change.objectstring == StringTable.bzt(638517232))
            {
                DateTime fromDate = ADSnapshot.ParseFileName(Path.GetFileName(oldADsnap));
                DateTime toDate = ADSnapshot.ParseFileName(Path.GetFileName(newADsnap));
                whenChanged = fromDate.ToLocalTime().ToString(StringTable.bzt(638516420)) + StringTable.bzt(638472874) + toDate.ToLocalTime().ToString(StringTable.bzt(638516420));
            }
        }

        return whenChanged;
    }

    /// <summary>
    /// A change gets the unknown text when its time is MinValue, even if its where table has
    /// entries, and also when that table is empty.
    /// </summary>
    private string GetWhereText(string reportType, bool isEnabled, DateTime when, Hashtable whereChanged)
    {
        string where = MessageText.bet();
        if (reportType == StringTable.bzt(638513232))
            where = MessageText.beu();

        if (isEnabled)
        {
            if (when == DateTime.MinValue || whereChanged.Count == 0)
                where = StringTable.bzt(638516470);
            else
                where = CommonMethods.GetWhere(whereChanged);
        }

        return where;
    }

    private string GetWhereText(string reportType, bool isEnabled, ADChangeElem change)
    {
        return GetWhereText(reportType, isEnabled, change.when, change.hWhereChanged);
    }

    /// <summary>
    /// Builds a stub from the current object-type and object omit tables and lets it remove ECR
    /// entries from the AD set. The result depends on whatever those two tables hold at the moment
    /// of the call.
    /// </summary>
    public void RemoveEcrFromAd(ADChanges changes, string domainName, bool forceRemove)
    {
        ReportCreatorStub stub = new ReportCreatorStub(omits_objtype_AD, omits_obj_AD);
        stub.RemoveECRFromAD(changes, domainName, forceRemove);
    }

    /// <summary>
    /// Uses the current task's domain name, or an empty string when no task is set. It builds its
    /// stub from the same two omit tables as RemoveEcrFromAd and passes the AD set alongside the
    /// Exchange set.
    /// </summary>
    private void ApplyEcrAdvancedFilters(ADChanges exchangeChanges, ADChanges adChanges)
    {
        string domainName = string.Empty;
        if (Program.CurrentTaskInfo != null)
            domainName = Program.CurrentTaskInfo.strDomainName;

        ReportCreatorStub stub = new ReportCreatorStub(omits_objtype_AD, omits_obj_AD);
        stub.EcrAdvancedFilters(exchangeChanges, adChanges, domainName, false);
    }

    /// <summary>
    /// Filters the Exchange list in place, walking backward. A change is dropped when it is
    /// unmonitored, or when its type, or its path for non-AAL changes, appears in the omit tables.
    /// Details are removed when their full name has one of two prefixes plus a given suffix, or
    /// when OmitProperty says so. The survivors are mapped to display form. A failure is logged,
    /// and the list is returned as far as it was processed.
    /// </summary>
    private ArrayList RemoveFailedAdChangeItems(ArrayList changeList, ADChanges exchangeChanges, string domainName)
    {
        try
        {
            Hashtable monitoredTypes = ADObject.LoadProperties(StringTable.bzt(638516399), Program.CurrentTaskInfo.strDomainName);
            int count = changeList.Count;

            for (int i = count - 1; i >= 0; i--)
            {
                ADChangeElem change = (ADChangeElem)changeList[i];

                bool isMonitored = false;
                foreach (DictionaryEntry entry in monitoredTypes)
                {
                    if (AD_Utils.IsInWildcards(change.strObjectType, entry.Key.ToString()))
                    {
                        isMonitored = true;
                        break;
                    }
                }

                string path = change.strObjectPath.ToLower();
                // An unmonitored change survives when any one of the path markers, the
                // objectstring marker or the AAL flag applies. All five conditions must hold for
                // the change to be removed.
                if (!isMonitored && path.IndexOf(StringTable.bzt(638516410)) == -1 && path.IndexOf(StringTable.bzt(638516330)) == -1 &&
                    path.IndexOf(StringTable.bzt(638516290)) == -1 &&
                    (change.objectstring == null || change.objectstring.ToLower().IndexOf(StringTable.bzt(638516283)) == -1) &&
                    !change.bIsExchangeAAL)
                {
                    changeList.RemoveAt(i);
                    continue;
                }

                if (ADChangeBuilder.OmitElement(change.strObjectType, omits_objtype_AD) ||
                    (ADChangeBuilder.OmitElement(change.strObjectPath, omits_obj_AD) && !change.bIsExchangeAAL))
                {
                    changeList.RemoveAt(i);
                    continue;
                }

                if (change.arrDetails != null)
                {
                    bool removedDetails = false;

                    for (int j = change.arrDetails.Count - 1; j >= 0; j--)
                    {
                        ADChangeDetails detail = (ADChangeDetails)change.arrDetails[j];

                        if (((detail.strPropName_Full.StartsWith(StringTable.bzt(638516234)) || detail.strPropName_Full.StartsWith(StringTable.bzt(638516255))) && detail.strPropName_Full.EndsWith(StringTable.bzt(638516240))) ||
                           ADObject.OmitProperty(change.strObjectType, detail.strPropName_Full, omits_alltime_AD, omits_ts_AD))
                        {
                            change.arrDetails.RemoveAt(j);
                            removedDetails = true;
                        }
                    }

                    // Only Modified changes are dropped when every detail was filtered out. Added
                    // and deleted entries stay with no details left, and a change that had no
                    // details to begin with is kept because removedDetails stays false.
                    if (removedDetails && change.arrDetails.Count == 0 && change.ctChangeType == ChangeType.Modified)
                    {
                        changeList.RemoveAt(i);
                    }
                }
            }

            // Mapping runs only on the surviving entries. The added, removed and modified counters
            // of exchangeChanges are then set to zero before Applay_bDeleted runs over the set.
            MapExchangeChanges(changeList);
            exchangeChanges.added = 0;
            exchangeChanges.removed = 0;
            exchangeChanges.modified = 0;
            ADChangeBuilder.Applay_bDeleted(exchangeChanges);
        }
        catch (Exception exc)
        {
            Trace.TraceWarning(StringTable.bzt(638516713) + Environment.NewLine + exc.ToString());
        }

        return changeList;
    }

    /// <summary>
    /// Converts raw Exchange entries to display form, skipping AAL changes. The path loses
    /// everything up to and including the first occurrence of a prefix, with a fallback text when
    /// nothing remains. GetExchangeOrganization decides which of the two map sets apply. For
    /// values, names and types the ECR set is tried first. The AD set is used only when the ECR
    /// step changed nothing or, for names, returned null or the key itself.
    /// </summary>
    private void MapExchangeChanges(ArrayList changeList)
    {
        for (int i = 0; i < changeList.Count; i++)
        {
            ADChangeElem change = (ADChangeElem)changeList[i];

            if (change.bIsExchangeAAL)
                continue;

            string prefix = StringTable.bzt(638516682);
            int prefixPos = change.strObjectPath.IndexOf(prefix);
            if (prefixPos > -1)
            {
                change.strObjectPath = change.strObjectPath.Remove(0, prefixPos + prefix.Length);
                if (change.strObjectPath.Length == 0)
                    change.strObjectPath = StringTable.bzt(638516666);
            }

            string objectType = change.strObjectType;
            if (objectType == null || objectType.Length == 0)
                objectType = StringTable.bzt(638516470);

            string organization = GetExchangeOrganization(change);
            bool useAdMap = organization.IndexOf(StringTable.bzt(638516636)) > -1;
            bool useEcrMap = organization.IndexOf(StringTable.bzt(638516631)) > -1;
            string mappedName = null;

            if (change.arrDetails != null)
            {
                foreach (ADChangeDetails detail in change.arrDetails)
                {
                    if (detail.bDeleted)
                        continue;

                    mappedName = null;
                    string propKey = objectType + StringTable.bzt(638451881) + detail.strPropName_Full;
                    string newVal = detail.strNewVal;
                    string oldVal = detail.strOldVal;

                    if (useEcrMap)
                    {
                        detail.strNewVal = valueMapperECR.Map(propKey, detail.strNewVal);
                        detail.strOldVal = valueMapperECR.Map(propKey, detail.strOldVal);
                    }

                    // newVal and oldVal still hold the values from before the ECR map, so this
                    // test detects that the ECR map changed nothing. If the ECR map turns an old
                    // value of 1 into text, the AD map is skipped; if both values come back as
                    // they went in, the AD map gets its turn.
                    if (useAdMap && newVal == detail.strNewVal && oldVal == detail.strOldVal)
                    {
                        detail.strNewVal = valueMapperAD.Map(propKey, detail.strNewVal);
                        detail.strOldVal = valueMapperAD.Map(propKey, detail.strOldVal);
                    }

                    // The values are captured again so the same changed-or-not test applies to the
                    // TranslateValues step.
                    newVal = detail.strNewVal;
                    oldVal = detail.strOldVal;

                    if (useEcrMap)
                        TranslateValues(propKey, propnames_ECR, ref detail.strNewVal, ref detail.strOldVal);

                    if (useAdMap && newVal == detail.strNewVal && oldVal == detail.strOldVal)
                        TranslateValues(propKey, propnames_AD, ref detail.strNewVal, ref detail.strOldVal);

                    if (useEcrMap)
                        mappedName = ADChangeBuilder.MapPropertyName(propKey, propsmap_ECR);

                    if (useAdMap && (mappedName == null || mappedName == propKey))
                        mappedName = ADChangeBuilder.MapPropertyName(propKey, propsmap_AD);

                    if (mappedName != null)
                        detail.strPropName = mappedName;
                }
            }

            mappedName = null;
            if (useEcrMap)
                mappedName = ADChangeBuilder.MapPropertyName(objectType, propsmap_ECR);

            if (useAdMap && (mappedName == null || mappedName == objectType))
                mappedName = ADChangeBuilder.MapPropertyName(objectType, propsmap_AD);

            // When a display name is found, the raw type is kept, lowercased, in
            // strObjectTypeInSchema before strObjectType is replaced. AppendChangesTable fills
            // that field only for entries that were not mapped here.
            if (mappedName != null)
            {
                change.strObjectTypeInSchema = change.strObjectType.ToLower();
                change.strObjectType = mappedName;
            }
        }
    }

    /// <summary>
    /// For each change that has a detail with one of two fixed names, keeps only the details that
    /// have one of three fixed names, match a listed property for the object type, or are AAL
    /// details whose name after removing a given substring and lowercasing is not one fixed value.
    /// Changes without those trigger details are untouched. If the listed table is empty, the inner
    /// foreach never runs, so every other detail is removed, AAL ones included.
    /// </summary>
    private void RemoveUnmonitoredDetails(ArrayList changeList)
    {
        Trace.TraceInformation(StringTable.bzt(638516586));
        Hashtable listedProperties = ADObject.LoadProperties(StringTable.bzt(638516399), Program.CurrentTaskInfo.strDomainName);
        int count = changeList.Count;

        for (int i = count - 1; i >= 0; i--)
        {
            ADChangeElem change = (ADChangeElem)changeList[i];

            foreach (ADChangeDetails detail in change.arrDetails)
            {
                string propName = detail.strPropName_Full;
                if (propName == StringTable.bzt(638516593) || propName == StringTable.bzt(638516574))
                {
                    for (int j = change.arrDetails.Count - 1; j >= 0; j--)
                    {
                        ADChangeDetails other = (ADChangeDetails)change.arrDetails[j];

                        if (other.strPropName_Full == StringTable.bzt(638516523) || other.strPropName_Full == StringTable.bzt(638516593) || other.strPropName_Full == StringTable.bzt(638516574))
                            continue;

                        bool isListed = false;
                        foreach (DictionaryEntry entry in listedProperties)
                        {
                            if (AD_Utils.IsInWildcards(change.strObjectType + StringTable.bzt(638451881) + other.strPropName_Full, entry.Key.ToString()) ||
                                (other.bIsExchangeAAL && other.strPropName.Replace(StringTable.bzt(638456865), string.Empty).ToLower() != StringTable.bzt(638516528)))
                            {
                                isListed = true;
                                break;
                            }
                        }

                        if (!isListed)
                        {
                            change.arrDetails.RemoveAt(j);
                        }
                    }

                    // Leaves the outer foreach right after the inner loop may have removed
                    // details, so the enumerator over arrDetails is never advanced after the list
                    // changed, which would throw.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same property omit rule as RemoveFailedAdChangeItems but with the short property
    /// name. A Modified change left without details is dropped. The list is changed in place, and
    /// the returned reference is that same list.
    /// </summary>
    private ArrayList RemoveOmittedDetails(ArrayList changeList)
    {
        try
        {
            int count = changeList.Count;

            for (int i = count - 1; i >= 0; i--)
            {
                ADChangeElem change = (ADChangeElem)changeList[i];
                bool removedDetails = false;
                int detailCount = change.arrDetails.Count;

                for (int j = detailCount - 1; j >= 0; j--)
                {
                    ADChangeDetails detail = (ADChangeDetails)change.arrDetails[j];
                    if (ADObject.OmitProperty(change.strObjectType, detail.strPropName, omits_alltime_AD, omits_ts_AD))
                    {
                        change.arrDetails.RemoveAt(j);
                        removedDetails = true;
                    }
                }

                if (removedDetails && change.arrDetails.Count == 0 && change.ctChangeType == ChangeType.Modified)
                {
                    changeList.RemoveAt(i);
                }
            }
        }
        catch (Exception e)
        {
            Trace.TraceWarning(StringTable.bzt(638516509) + Environment.NewLine + e.ToString());
        }

        return changeList;
    }

    /// <summary>
    /// Returns a marker string for MapExchangeChanges. For each known server whose lowercased
    /// organization appears in the lowercased path next to a separator on either side, the version
    /// decides: one exact value flags unknown, a given prefix flags legacy. The flags add up over
    /// all servers, and both markers are appended when both are set. With neither flag, path
    /// markers or the object type choose one of three markers. On an exception, the partial value
    /// is logged and returned.
    /// </summary>
    private string GetExchangeOrganization(ADChangeElem chgElem)
    {
        string organization = string.Empty;
        bool isUnknownVersion = false;
        bool isLegacyVersion = false;
        string supposedVersion = string.Empty;
        string trimmedOrganization = string.Empty;

        try
        {
            for (int i = 0; i < exchangeServers.Count; i++)
            {
                trimmedOrganization = exchangeServers[i].Organization.ToLower();
                if ((chgElem.strObjectPath.ToLower().IndexOf(trimmedOrganization + StringTable.bzt(638457612)) > -1) || chgElem.strObjectPath.ToLower().IndexOf(StringTable.bzt(638457612) + trimmedOrganization) > -1)
                {
                    supposedVersion = exchangeServers[i].Version;

                    if (supposedVersion == StringTable.bzt(638515963))
                        isUnknownVersion = true;
                    else
                        if (supposedVersion.StartsWith(StringTable.bzt(638452409)))
                            isLegacyVersion = true;
                }
            }

            if (isLegacyVersion)
                organization += StringTable.bzt(638515917);

            if (isUnknownVersion)
                organization += StringTable.bzt(638515905);

            if (!isUnknownVersion && !isLegacyVersion)
            {
                string path = chgElem.strObjectPath;
                if (path.IndexOf(StringTable.bzt(638515925)) > -1 || (path.IndexOf(StringTable.bzt(638515854)) > -1 && path.IndexOf(StringTable.bzt(638515814)) > -1))
                    organization = StringTable.bzt(638515917);
                else
                    if (chgElem.strObjectType == StringTable.bzt(638515804))
                        organization = StringTable.bzt(638515905);
                    else
                        organization = StringTable.bzt(638515724);
            }
        }
        catch (Exception e)
        {
            Trace.TraceWarning(string.Format(StringTable.bzt(638515741), chgElem.strObjectPath, trimmedOrganization, supposedVersion) + Environment.NewLine +
                string.Format(StringTable.bzt(638516140), isUnknownVersion.ToString(), isLegacyVersion.ToString(), organization) + Environment.NewLine +
                e.ToString());
        }

        return organization;
    }

    /// <summary>
    /// Looks up a value kind for the property key; without an entry nothing changes. For the two
    /// kinds it knows, both values are split on semicolons and rebuilt. One kind resolves each SID
    /// to a name through ResolveSids; the other rewrites each distinguished name through
    /// FormatDistinguishedNames. Other kinds leave the values as they are.
    /// </summary>
    private void TranslateValues(string propKey, Hashtable propNames, ref string newValue, ref string oldValue)
    {
        string valueType = ADChangeBuilder.MapPropertyName(propKey, propNames);

        if (valueType != null)
        {
            valueType = valueType.ToLower();
            Trace.TraceInformation(StringTable.bzt(638516102) + valueType);

            if (valueType == StringTable.bzt(638516112))
            {
                Trace.TraceInformation(StringTable.bzt(638516074) + newValue);
                string[] newParts = newValue.Split(';');
                newValue = ResolveSids(newParts);
                string[] oldParts = oldValue.Split(';');
                oldValue = ResolveSids(oldParts);
            }
            else if (valueType == StringTable.bzt(638516093))
            {
                string[] newParts = newValue.Split(';');
                newValue = FormatDistinguishedNames(newParts);
                string[] oldParts = oldValue.Split(';');
                oldValue = FormatDistinguishedNames(oldParts);
            }
        }
    }

    /// <summary>
    /// Formats every non-empty entry and appends a separator after each one. When the joined string
    /// is longer than one character, its last two characters are removed. Empty entries, such as
    /// the one left by a trailing semicolon, are dropped.
    /// </summary>
    private string FormatDistinguishedNames(string[] values)
    {
        string result = string.Empty;

        for (int i = 0; i < values.Length; i++)
        {
            if (!string.IsNullOrEmpty(values[i]))
                result = result + FormatDistinguishedName(values[i]) + StringTable.bzt(638496301);
        }

        if (result.Length > 1)
            result = result.Remove(result.Length - 2);

        return result;
    }

    /// <summary>
    /// For a value containing both of two marker substrings, splits on commas and rebuilds the
    /// parts in reverse order. Each part keeps only the text after its first '=', a separator is
    /// appended after each part, and the last character is then removed. CN=a,OU=b,DC=c thus yields
    /// c, b and a in that order. Any other value, or one that makes the code throw, comes back
    /// unchanged.
    /// </summary>
    private string FormatDistinguishedName(string value)
    {
        string result = string.Empty;

        try
        {
            if (!string.IsNullOrEmpty(value) && value.IndexOf(StringTable.bzt(638460886)) > -1 && value.IndexOf(StringTable.bzt(638451927)) > -1)
            {
                string[] parts = value.Split(',');

                for (int i = parts.Length - 1; i >= 0; i--)
                {
                    string part = parts[i];
                    int pos = part.IndexOf('=');
                    // The Length > 1 test keeps a one-character part, such as a lone '=', as it is
                    // instead of cutting it to an empty string.
                    if (pos > -1 && part.Length > 1)
                        part = part.Substring(pos + 1);

                    result = result + part + StringTable.bzt(638457612);
                }

                if (result.Length > 1)
                    result = result.Remove(result.Length - 1);
            }
            else
                result = value;
        }
        catch (Exception e)
        {
            result = value;
            Trace.TraceWarning(StringTable.bzt(638516081) + value + Environment.NewLine + e.ToString());
        }

        return result;
    }

    /// <summary>
    /// Splits each entry at its first comma. The part before the comma is looked up as a SID, and
    /// the rest, comma included, is appended unchanged, so sid,x becomes name,x. If the lookup
    /// throws, the raw SID is kept, or the entry is dropped when the SID is empty. Results are
    /// joined and trimmed like FormatDistinguishedNames, and the running result is logged after
    /// every entry.
    /// </summary>
    private string ResolveSids(string[] values)
    {
        string result = string.Empty;
        string sid = string.Empty;
        string rest = string.Empty;

        for (int i = 0; i < values.Length; i++)
        {
            try
            {
                int pos = values[i].IndexOf(',');
                if (pos > -1)
                {
                    sid = values[i].Substring(0, pos);
                    rest = values[i].Substring(pos);
                }
                else
                {
                    sid = values[i];
                    rest = string.Empty;
                }

                result = result + Program.ChangeSecureHelper.GetNameBySID(sid, Program.CurrentTaskInfo.strDomainName) + rest + StringTable.bzt(638496301);
            }
            catch (Exception e)
            {
                Trace.TraceError(StringTable.bzt(638516007) + sid);
                Trace.TraceError(StringTable.bzt(638516026) + e.ToString());

                if (sid.Length > 0)
                    result = result + sid + StringTable.bzt(638496301);
            }

            Trace.TraceInformation(StringTable.bzt(638515996) + result);
        }

        if (result.Length > 1)
            result = result.Remove(result.Length - 2);

        return result;
    }

    /// <summary>
    /// Null or empty input becomes an empty string. The five replacements run in sequence, each on
    /// the previous result, so reordering them can change how text produced by one replacement is
    /// treated by a later one.
    /// </summary>
    private string EscapeHtml(string text)
    {
        string result = text;

        if (string.IsNullOrEmpty(text))
            return string.Empty;

        result = result.Replace(StringTable.bzt(638515991), StringTable.bzt(638515439));
        result = result.Replace(StringTable.bzt(638467592), StringTable.bzt(638515427));
        result = result.Replace(StringTable.bzt(638515440), StringTable.bzt(638515400));
        result = result.Replace(StringTable.bzt(638515395), StringTable.bzt(638515419));
        result = result.Replace(StringTable.bzt(638515374), StringTable.bzt(638475039));
        return result;
    }

    /// <summary>
    /// Writes a table of cmdlet events, numbering rows from 0 for the alternating class. An empty
    /// list writes nothing at all, not even the opening markup.
    /// </summary>
    private static void AppendCmdletEvents(List<_Event> events, StringBuilder report)
    {
        if (events.Count != 0)
        {
            report.Append(StringTable.bzt(638473104));
            report.Append(StringTable.bzt(638515367));
            report.Append(StringTable.bzt(638515327));

            long row = 0;
            foreach (_Event cmdletEvent in events)
            {
                AppendCmdletEvent(cmdletEvent, row, report);
                row++;
            }

            report.Append(StringTable.bzt(638515521));
        }
    }

    /// <summary>
    /// Writes one event row: the server in upper case, then the cmdlet, parameters, run date,
    /// caller, modified object, changed properties and error. Each text from the event is passed
    /// through SecurityElement.Escape. Row parity picks the class, so rows 0, 2 and 4 share one
    /// class. Properties whose old and new values are both empty, or equal after trimming, are
    /// skipped. Empty parameter or property lists show a fixed placeholder.
    /// </summary>
    private static void AppendCmdletEvent(_Event cmdletEvent, long row, StringBuilder report)
    {
        string rowClass = row % 2 == 0 ? StringTable.bzt(638515498) : StringTable.bzt(638515536);
        report.Append(StringTable.bzt(638515516) + rowClass + StringTable.bzt(638515465));

        string server = cmdletEvent.OriginatingServer;
        report.Append(SecurityElement.Escape(server.ToUpper()));

        string caller = SecurityElement.Escape(cmdletEvent.Caller);
        // Convert.ToDateTime produces the value and its default ToString is used, with no
        // ToLocalTime call, unlike the change tables.
        string runDate = Convert.ToDateTime(cmdletEvent.RunDateUTC).ToString();
        string cmdlet = SecurityElement.Escape(cmdletEvent.Cmdlet);
        string objectModified = cmdletEvent.ObjectModified_orig;

        if (objectModified.Length == 0)
            objectModified = StringTable.bzt(638467672);
        else
            objectModified = SecurityElement.Escape(objectModified);

        if (cmdletEvent.ObjectModified_orig != cmdletEvent.ObjectModified)
            objectModified = objectModified + StringTable.bzt(638515477) + SecurityElement.Escape(cmdletEvent.ObjectModified) + StringTable.bzt(638459136);

        string error = SecurityElement.Escape(cmdletEvent.Error);

        string parameters = string.Empty;
        foreach (_Event._CmdletParameters._Parameter parameter in cmdletEvent.CmdletParameters.Parameters)
        {
            parameters = parameters + StringTable.bzt(638510844) + SecurityElement.Escape(parameter.Name) + StringTable.bzt(638510838) + SecurityElement.Escape(parameter.Value) + StringTable.bzt(638473104);
        }

        if (parameters.Length == 0)
            parameters = StringTable.bzt(638474694);

        string properties = string.Empty;
        foreach (_Event._ModifiedProperties._Property property in cmdletEvent.ModifiedProperties.Properties)
        {
            if ((property.NewValue.Length == 0 && property.OldValue.Length == 0) || property.NewValue.Trim() == property.OldValue.Trim())
                continue;

            properties = properties + StringTable.bzt(638510844) + SecurityElement.Escape(property.Name) + StringTable.bzt(638510838);

            if (property.OldValue.Length > 0)
                properties = properties + StringTable.bzt(638510795) + SecurityElement.Escape(property.OldValue) + StringTable.bzt(638473104);

            if (property.NewValue.Length > 0)
                properties = properties + StringTable.bzt(638510805) + SecurityElement.Escape(property.NewValue) + StringTable.bzt(638473104);
        }

        if (properties.Length == 0)
            properties = StringTable.bzt(638474694);

        string cellOpen = StringTable.bzt(638510759) + rowClass + StringTable.bzt(638515465);
        report.Append(string.Concat(new string[] {
            cellOpen, cmdlet,
            cellOpen, parameters,
            cellOpen, runDate,
            cellOpen, caller,
            cellOpen, objectModified,
            cellOpen, properties,
            cellOpen, error,
            StringTable.bzt(638510733) }));
        report.Append(StringTable.bzt(638510721));
    }

    /// <summary>
    /// Renders one change table for the AD or Exchange report, chosen by comparing reportType with
    /// the Exchange code. After Refresh, both the render list and changes.changes are sorted with
    /// the matching comparer. Before the rows it writes the info block, the summary built from the
    /// changes counters, the legend and, for Exchange, the AD value mapper's notes. The built
    /// summary is returned so the caller can place it at the end.
    /// </summary>
    private string AppendChangesTable(string reportType, ArrayList changeList, ADChanges changes, string summary, StringBuilder report, bool isEnabled, bool summaryAtEnd, bool summaryAtStart)
    {
        changes.Refresh();
        ADChangeCompare adComparer = new ADChangeCompare();
        ECRChangeCompare ecrComparer = new ECRChangeCompare();

        if (reportType == StringTable.bzt(638513232))
            changeList.Sort(ecrComparer);
        else if (changeList != null)
            changeList.Sort(adComparer);

        if (reportType == StringTable.bzt(638513232))
            changes.changes.Sort(ecrComparer);
        else if (changes.changes != null)
            changes.changes.Sort(adComparer);

        string hiddenText = MessageText.bet();
        if (reportType == StringTable.bzt(638513232))
            hiddenText = MessageText.beu();

        string taskPath = Path.Combine(Program.DirectoryProductName, Shared_Methods.ConvertNormalToEncodedManObjName(Program.CurrentTaskInfo.strDomainName));

        if (reportType == StringTable.bzt(638513232))
            report.Append(DB_Utils.GetReportsInfo2(Program.IsFullVersion, taskPath, hiddenText, Program.MailServerProductName, Program.CurrentTaskInfo.strDomainName));
        else
            report.Append(DB_Utils.GetReportsInfo2(Program.IsFullVersion, taskPath, hiddenText, Program.DirectoryProductName, Program.CurrentTaskInfo.strDomainName));

        if (reportType == StringTable.bzt(638513232))
        {
            summary = UseAlternativeSummary()
                ? BuildAlternativeSummaryTable(StringTable.bzt(638510742), StringTable.bzt(638510668), (int)changes.added, (int)changes.modified, (int)changes.removed)
                : BuildSummaryTable(StringTable.bzt(638510742), StringTable.bzt(638510668), (int)changes.added, (int)changes.modified, (int)changes.removed);
        }
        else
        {
            summary = UseAlternativeSummary()
                ? BuildAlternativeSummaryTable(StringTable.bzt(638510674), StringTable.bzt(638510651), (int)changes.added, (int)changes.modified, (int)changes.removed)
                : BuildSummaryTable(StringTable.bzt(638510674), StringTable.bzt(638510651), (int)changes.added, (int)changes.modified, (int)changes.removed);
        }

        if (summaryAtStart)
        {
            report.Append(summary);
            report.Append(StringTable.bzt(638473104));
        }

        if (reportType == StringTable.bzt(638513232))
            report.Append(MessageText.bid());
        else
            report.Append(MessageText.bic());

        if (reportType == StringTable.bzt(638513232))
        {
            if (valueMapperAD.Notes != null && valueMapperAD.Notes.Count > 0)
            {
                report.Append(StringTable.bzt(638473104));
                for (int i = 0; i < valueMapperAD.Notes.Count; i++)
                    report.Append(valueMapperAD.Notes[i]);
                report.Append(StringTable.bzt(638473104));
            }
        }

        report.Append(StringTable.bzt(638510596));

        long row = 0;
        int progress = 0;
        int progressStep = 1;

        // The bar is re-ranged to the number of rows. With 250 changes, max is 250 and
        // progressStep is 2, so the bar updates on every second row and on the row where progress
        // equals max. With fewer than 200 rows, it updates on every row. An empty list still gets
        // a max of 1.
        if (ProgressBar != null)
        {
            ProgressBar.min = 0;
            ProgressBar.max = changeList.Count;
            if (ProgressBar.max < 1)
                ProgressBar.max = 1;

            progress = ProgressBar.current;
            progressStep = ProgressBar.max / 100;
            if (progressStep < 1)
                progressStep = 1;
        }

        showParameterPrefix = IsParameterPrefixEnabled();

        foreach (ADChangeElem change in changeList)
        {
            // Changes that did not go through type mapping get their schema type filled in from
            // the visible type.
            if (string.IsNullOrEmpty(change.strObjectTypeInSchema))
                change.strObjectTypeInSchema = change.strObjectType;

            ThrowIfCancelled();

            if (ProgressBar != null)
            {
                progress++;
                // Uses the non-short-circuit | operator. Both sides are plain comparisons, so the
                // result equals that of ||.
                if (progress % progressStep == 0 | progress == ProgressBar.max)
                    ProgressBar.ShowProgress(progress, string.Format(MessageText.bkm(), ProgressBar.current.ToString()));
            }

            AppendChangeRow(reportType, isEnabled, change, row, report, hiddenText);
            row++;
        }

        report.Append(StringTable.bzt(638515521));
        return summary;
    }

    /// <summary>
    /// Writes one table row: a change-type cell, then type, when, who, where and path cells, then a
    /// details cell. Tagged Exchange-snapshot changes in the Exchange report show a fixed where
    /// text. In full versions with the columns disabled, a token in the hidden texts is swapped for
    /// restrictedValueText. Details are sorted, and deleted ones are skipped. Null values are
    /// replaced by empty strings in the detail itself before unescaping and markup escaping.
    /// </summary>
    private void AppendChangeRow(string reportType, bool isEnabled, ADChangeElem change, long row, StringBuilder report, string hiddenText)
    {
        string rowClass = row % 2 == 0 ? StringTable.bzt(638515498) : StringTable.bzt(638515536);
        report.Append(StringTable.bzt(638515516) + rowClass + StringTable.bzt(638515465));

        // Change types other than Added, Deleted and Modified write nothing into the first cell.
        switch (change.ctChangeType)
        {
            case ChangeType.Added:
                report.Append(StringTable.bzt(638510904));
                break;
            case ChangeType.Deleted:
                report.Append(StringTable.bzt(638510869));
                break;
            case ChangeType.Modified:
                report.Append(StringTable.bzt(638510322));
                break;
        }

        string whoChanged = GetWhoChangedText(reportType, isEnabled, change, true);
        string whenChanged = GetWhenChangedText(reportType, isEnabled, change);
        string whereChanged = StringTable.bzt(638516470);

        if (reportType == StringTable.bzt(638513232) && change.objectstring == StringTable.bzt(638517232))
            whereChanged = StringTable.bzt(638510244);
        else
            whereChanged = GetWhereText(reportType, isEnabled, change);

        if (Program.IsFullVersion)
        {
            if (!isEnabled)
            {
                whoChanged = whoChanged.Replace(StringTable.bzt(638510257), restrictedValueText);
                whenChanged = whenChanged.Replace(StringTable.bzt(638510257), restrictedValueText);
                whereChanged = whereChanged.Replace(StringTable.bzt(638510257), restrictedValueText);
            }
        }

        string objectType = EscapeHtml(change.strObjectType);
        if (objectType == null || objectType.Length == 0)
            objectType = StringTable.bzt(638516470);

        // The path is escaped here, and AD_Utils.UnescapeString is applied to the escaped result
        // when the cell is written.
        string objectPath = change.strObjectPath;
        objectPath = EscapeHtml(objectPath);
        if (objectPath == null || objectPath.Length == 0)
            objectPath = StringTable.bzt(638516470);

        string cellOpen = StringTable.bzt(638510759) + rowClass + StringTable.bzt(638515465);
        report.Append(string.Concat(new string[] {
            cellOpen, objectType,
            cellOpen, whenChanged,
            cellOpen, whoChanged,
            cellOpen, whereChanged,
            cellOpen, AD_Utils.UnescapeString(objectPath),
            cellOpen }));

        if (change.arrDetails.Count > 0)
        {
            change.arrDetails.Sort(new ECRDetailCompare());

            foreach (ADChangeDetails detail in change.arrDetails)
            {
                detail.RepairWhoHastables();

                if (detail.bDeleted)
                {
                    Trace.TraceInformation(StringTable.bzt(638510231));
                    continue;
                }

                string propName = detail.strPropName;

                if (detail.strOldVal == null)
                    detail.strOldVal = string.Empty;
                string oldValue = AD_Utils.UnescapeString(detail.strOldVal);

                if (detail.strNewVal == null)
                    detail.strNewVal = string.Empty;
                string newValue = AD_Utils.UnescapeString(detail.strNewVal);

                propName = EscapeHtml(propName);
                oldValue = EscapeHtml(oldValue);
                newValue = EscapeHtml(newValue);

                if (detail.bIsExchangeParameterAAL && showParameterPrefix)
                    propName = StringTable.bzt(638510179) + propName;

                // Multi-valued details: with the column enabled, both values are wrapped in a
                // marker on each side. When it is disabled, memberOf values are replaced by the
                // hidden text. The layout follows the raw value lengths: both sides, only old,
                // only new, or the unknown text when neither exists and bValuesUnknown is set.
                // Otherwise nothing is written for the detail.
                if (detail.bMulti)
                {
                    if (isEnabled)
                    {
                        oldValue = StringTable.bzt(638467592) + oldValue + StringTable.bzt(638467592);
                        newValue = StringTable.bzt(638467592) + newValue + StringTable.bzt(638467592);
                    }
                    else if (detail.strPropName_Full == LDAPNames.LDAPName[UserLDAPNames.memberOf])
                    {
                        oldValue = hiddenText;
                        newValue = hiddenText;
                    }

                    if (detail.strOldVal.Length > 0 && detail.strNewVal.Length > 0)
                        report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510157) + newValue + StringTable.bzt(638510169) + oldValue + StringTable.bzt(638473104));
                    else if (detail.strOldVal.Length > 0)
                        report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510123) + oldValue + StringTable.bzt(638473104));
                    else if (detail.strNewVal.Length > 0)
                        report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510157) + newValue + StringTable.bzt(638473104));
                    else if (detail.bValuesUnknown)
                        report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510129));
                }
                else if (detail.bNovalue)
                {
                    report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510571));
                }
                else if (detail.bShowOnlyPropName)
                {
                    report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510542));
                }
                else if (detail.bValuesUnknown)
                {
                    report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510129));
                }
                else if ((detail.bOldEmpty && (detail.strOldVal == StringTable.bzt(638467672) || string.IsNullOrEmpty(detail.strOldVal))) || string.IsNullOrEmpty(detail.strOldVal))
                {
                    // This branch is reached when the old value is empty, or when bOldEmpty is set
                    // and the old value equals a fixed placeholder. AAL parameter details use
                    // their own layout; all others use a formatted message that shows only the new
                    // value.
                    if (!detail.bIsExchangeParameterAAL)
                        report.Append(string.Format(MessageText.biq(), propName, newValue) + StringTable.bzt(638473104));
                    else
                        report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510557) + newValue + StringTable.bzt(638510501));
                }
                else
                {
                    // Every remaining detail shows both its old and its new value.
                    report.Append(StringTable.bzt(638510844) + propName + StringTable.bzt(638510521) + oldValue + StringTable.bzt(638510467) + newValue + StringTable.bzt(638510501));
                }
            }
        }
        else
        {
            report.Append(StringTable.bzt(638474694));
        }

        report.Append(StringTable.bzt(638510480));
    }

    /// <summary>
    /// For each AD change, appends the object returned by its Clone to the target after removing
    /// the details flagged bDeleted from that object's detail list. Details are walked backward so
    /// RemoveAt does not skip entries.
    /// </summary>
    private static void CopyChanges(ADChanges source, ADChanges target)
    {
        for (int i = 0; i < source.changes.Count; i++)
        {
            ADChangeElem change = (ADChangeElem)((ADChangeElem)source.changes[i]).Clone();

            for (int j = change.arrDetails.Count - 1; j >= 0; j--)
            {
                ADChangeDetails detail = (ADChangeDetails)change.arrDetails[j];
                if (detail.bDeleted)
                    change.arrDetails.RemoveAt(j);
            }

            target.changes.Add(change);
        }
    }

    /// <summary>
    /// Derives each snapshot's Exchange dump path by replacing everything from the last dot with
    /// the dump extension, but only when the path contains a separator string; s.x becomes s
    /// followed by that extension. If the derivation throws, the path is kept as given. Missing
    /// dumps become empty paths, and the comparison with ExchangeServersFilter runs only when both
    /// dumps exist; otherwise the result is an empty set. Every resulting change gets the
    /// objectstring tag that later filters and text helpers test.
    /// </summary>
    private static ADChanges CompareExchangeSnapshots(string oldSnapshot, string newSnapshot, ADChangeBuilder builder)
    {
        Trace.TraceInformation(StringTable.bzt(638510401) + oldSnapshot);
        Trace.TraceInformation(StringTable.bzt(638510373) + newSnapshot);

        string oldDump = string.Empty;
        string newDump = string.Empty;

        try
        {
            if (oldSnapshot.IndexOf(StringTable.bzt(638451881)) == -1)
                oldDump = oldSnapshot;
            else
                oldDump = oldSnapshot.Substring(0, oldSnapshot.LastIndexOf('.')) + EcrGlobals.DumpFileExt();
        }
        catch
        {
            oldDump = oldSnapshot;
        }

        try
        {
            if (newSnapshot.IndexOf(StringTable.bzt(638451881)) == -1)
                newDump = newSnapshot;
            else
                newDump = newSnapshot.Substring(0, newSnapshot.LastIndexOf('.')) + EcrGlobals.DumpFileExt();
        }
        catch
        {
            newDump = newSnapshot;
        }

        if (!File.Exists(oldDump))
            oldDump = string.Empty;

        if (!File.Exists(newDump))
            newDump = string.Empty;

        Trace.TraceInformation(StringTable.bzt(638510345) + oldDump);
        Trace.TraceInformation(StringTable.bzt(638509800) + newDump);

        ADChanges exchangeChanges = null;

        if (!string.IsNullOrEmpty(oldDump) && !string.IsNullOrEmpty(newDump) && File.Exists(oldDump) && File.Exists(newDump))
        {
            builder.PropertiesFilter = new ExchangeServersFilter();
            exchangeChanges = builder.Compare(oldDump, newDump);
        }
        else
            exchangeChanges = new ADChanges();

        for (int i = 0; i < exchangeChanges.changes.Count; i++)
        {
            ADChangeElem change = (ADChangeElem)exchangeChanges.changes[i];
            change.objectstring = StringTable.bzt(638517232);
        }

        return exchangeChanges;
    }

    /// <summary>
    /// Throws only when a progress bar exists and either this instance or the bar was asked to
    /// cancel. Without a bar, a cancel request is never acted on here.
    /// </summary>
    private void ThrowIfCancelled()
    {
        if (ProgressBar != null)
        {
            if (IsCancelled() || ProgressBar.doCancel)
            {
                Trace.TraceInformation(StringTable.bzt(638509775));
                throw new ApplicationException(cancelMessage);
            }
        }
    }

    /// <summary>
    /// Renders the Group Policy part. It returns early with a notice when GPMC is missing, with
    /// first-snapshot or missing-folder texts when a GP snapshot folder is absent, and with a
    /// no-changes text when gpChanges is empty. gpChanges is used without a null check once both
    /// folders exist. Otherwise it writes info, summary and legend, then one row per GPO with
    /// nested tables of containers and details. When Program.buf is false, hidden texts replace the
    /// when, who and where cells and the detail tables.
    /// </summary>
    public string BuildGpSection(string reportType, string oldGpSnapshot, string newGpSnapshot, string gpDataPath, GPChanges gpChanges, ref string summary, bool hasData, bool summaryAtStart, string domainName)
    {
        if (TraceHelper.TraceLevel == TraceLevel.Verbose)
            Trace.TraceInformation(StringTable.bzt(638509728));

        if (!GPSnapshot.IsGPMCInstalled())
            return MessageText.bjn() + StringTable.bzt(638473104);

        StringBuilder report = new StringBuilder();
        bool oldExists = Directory.Exists(oldGpSnapshot);
        bool newExists = Directory.Exists(newGpSnapshot);
        string domainNameLower = domainName.ToLower();

        if (!(oldExists && newExists))
        {
            if (!oldExists)
            {
                report.Append(string.Format(MessageText.bil() + StringTable.bzt(638456865), domainNameLower));
                report.Append(MessageText.bik());
            }

            if (!newExists)
                report.Append(string.Format(MessageText.bif(), newGpSnapshot) + StringTable.bzt(638473104));

            return report.ToString();
        }

        FileInfo gpDataFile = null;
        if (gpDataPath.Length > 0 && File.Exists(gpDataPath))
            gpDataFile = new FileInfo(gpDataPath);

        if (gpDataFile != null && gpDataFile.Length > 0)
        {
            // For a non-empty GP data file, the heading is added unless Program.buf is set and AD
            // data also exists.
            if (!Program.buf || !hasData)
                report.Append(string.Format(MessageText.biu() + StringTable.bzt(638503201), domainNameLower));
        }

        if (gpChanges.changes.Count == 0)
        {
            report.Append(MessageText.bip() + StringTable.bzt(638473104));
            return report.ToString();
        }

        string hiddenText = MessageText.bet();
        if (reportType == StringTable.bzt(638516870))
            hiddenText = MessageText.bev();

        string taskPath = Path.Combine(Program.DirectoryProductName, Shared_Methods.ConvertNormalToEncodedManObjName(Program.CurrentTaskInfo.strDomainName));

        if (reportType == StringTable.bzt(638516870))
            report.Append(DB_Utils.GetReportsInfo2(Program.IsFullVersion, taskPath, hiddenText, Program.GroupPolicyProductName, Program.CurrentTaskInfo.strDomainName));
        else
            report.Append(DB_Utils.GetReportsInfo2(Program.IsFullVersion, taskPath, hiddenText, Program.DirectoryProductName, Program.CurrentTaskInfo.strDomainName));

        summary = UseAlternativeSummary()
            ? BuildAlternativeSummaryTable(StringTable.bzt(638509723), StringTable.bzt(638509693), (int)gpChanges.added, (int)gpChanges.modified, (int)gpChanges.removed)
            : BuildSummaryTable(StringTable.bzt(638509723), StringTable.bzt(638509693), (int)gpChanges.added, (int)gpChanges.modified, (int)gpChanges.removed);

        if (summaryAtStart)
        {
            report.Append(summary);
            report.Append(StringTable.bzt(638473104));
        }

        report.Append(MessageText.bie());
        report.Append(StringTable.bzt(638509646));

        // Three separate counters give alternating classes at each nesting level. detailRow also
        // advances for GPO and container header rows, so the stripes in nested tables continue
        // across changes instead of restarting.
        long changeRow = 0;
        long containerRow = 0;
        long detailRow = 0;

        foreach (GPChangeElem change in gpChanges.changes)
        {
            string rowClass = changeRow % 2 == 0 ? StringTable.bzt(638515498) : StringTable.bzt(638515536);
            report.Append(StringTable.bzt(638515516) + rowClass + StringTable.bzt(638515465));

            switch (change.ctChangeType)
            {
                case ChangeType.Added:
                    report.Append(StringTable.bzt(638510904));
                    break;
                case ChangeType.Modified:
                    report.Append(StringTable.bzt(638510322));
                    break;
                case ChangeType.Deleted:
                    report.Append(StringTable.bzt(638510869));
                    break;
            }

            report.Append(StringTable.bzt(638510733));
            report.Append(StringTable.bzt(638509965) + rowClass + StringTable.bzt(638515465));

            if (Program.buf)
                report.Append(change.WhenChanged == DateTime.MinValue ? StringTable.bzt(638516470) : change.WhenChanged.ToLocalTime().ToString());
            else if (Program.IsFullVersion)
                report.Append(MessageText.bev().Replace(StringTable.bzt(638510257), restrictedValueText));
            else
                report.Append(MessageText.bev());

            report.Append(StringTable.bzt(638510733));
            report.Append(StringTable.bzt(638509965) + rowClass + StringTable.bzt(638515465));

            if (Program.buf)
                report.Append(string.IsNullOrEmpty(change.GetWhoChangedString()) ? StringTable.bzt(638482110) : change.GetWhoChangedString());
            else if (Program.IsFullVersion)
                report.Append(MessageText.bev().Replace(StringTable.bzt(638510257), restrictedValueText));
            else
                report.Append(MessageText.bev());

            report.Append(StringTable.bzt(638510733));
            report.Append(StringTable.bzt(638509965) + rowClass + StringTable.bzt(638515465));

            if (Program.buf)
                report.Append(string.IsNullOrEmpty(change.GetWhere()) ? StringTable.bzt(638516470) : change.GetWhere());
            else if (Program.IsFullVersion)
                report.Append(MessageText.bev().Replace(StringTable.bzt(638510257), restrictedValueText));
            else
                report.Append(MessageText.bev());

            report.Append(StringTable.bzt(638510733));
            report.Append(StringTable.bzt(638509965) + rowClass + StringTable.bzt(638515465));

            if (change.arrGPChangeContainer.Count == 0)
            {
                report.Append(StringTable.bzt(638510844) + change.strGPODisplayName + StringTable.bzt(638509982));
            }
            else
            {
                report.Append(StringTable.bzt(638509969));
                report.Append(StringTable.bzt(638509905) + rowClass + StringTable.bzt(638509872) + change.strGPODisplayName + StringTable.bzt(638509855));
                containerRow++;
                detailRow++;

                foreach (GPChangeContainer container in change.arrGPChangeContainer)
                {
                    string containerClass = containerRow % 2 == 0 ? StringTable.bzt(638515498) : StringTable.bzt(638515536);
                    report.Append(StringTable.bzt(638509284));
                    report.Append(StringTable.bzt(638509965) + containerClass + StringTable.bzt(638515465));

                    switch (container.ctChangeType)
                    {
                        case ChangeType.Added:
                            report.Append(StringTable.bzt(638510904));
                            break;
                        case ChangeType.Modified:
                            report.Append(StringTable.bzt(638510322));
                            break;
                        case ChangeType.Deleted:
                            report.Append(StringTable.bzt(638510869));
                            break;
                    }

                    report.Append(StringTable.bzt(638510733));
                    report.Append(StringTable.bzt(638509965) + containerClass + StringTable.bzt(638515465));

                    if (container.arrGPChangeDetails.Count == 0)
                    {
                        report.Append(StringTable.bzt(638510844) + container.Path + StringTable.bzt(638509982));
                    }
                    else
                    {
                        report.Append(StringTable.bzt(638509969));
                        string detailClass = detailRow % 2 == 0 ? StringTable.bzt(638515498) : StringTable.bzt(638515536);
                        // The else branch guarantees at least one detail, so index 0 exists. The
                        // header spans the first detail's value count plus two columns: three
                        // values give a span of five.
                        report.Append(string.Concat(StringTable.bzt(638509311), container.arrGPChangeDetails[0].Value.Count + 2, StringTable.bzt(638509254), detailClass, StringTable.bzt(638509872), container.Path, StringTable.bzt(638509855)));
                        detailRow++;

                        if (!Program.buf)
                        {
                            detailClass = detailRow % 2 == 0 ? StringTable.bzt(638515498) : StringTable.bzt(638515536);

                            if (Program.IsFullVersion)
                                report.Append(string.Concat(StringTable.bzt(638509311), container.arrGPChangeDetails[0].Value.Count + 2, StringTable.bzt(638509254), detailClass, StringTable.bzt(638509268), MessageText.bev().Replace(StringTable.bzt(638510257), StringTable.bzt(638509213)), StringTable.bzt(638509156)));
                            else
                                report.Append(string.Concat(StringTable.bzt(638509311), container.arrGPChangeDetails[0].Value.Count + 2, StringTable.bzt(638509254), detailClass, StringTable.bzt(638509268), MessageText.bev(), StringTable.bzt(638509156)));

                            detailRow++;
                        }
                        else
                        {
                            if (container.Headers.Count > 0)
                            {
                                string headerClass = StringTable.bzt(638509173);
                                report.Append(StringTable.bzt(638509284));
                                report.Append(StringTable.bzt(638509965) + headerClass + StringTable.bzt(638509134));

                                foreach (string header in container.Headers)
                                {
                                    report.Append(StringTable.bzt(638509965) + headerClass + StringTable.bzt(638509872));
                                    report.Append(header);
                                    report.Append(StringTable.bzt(638509089));
                                }

                                report.Append(StringTable.bzt(638509105));
                            }

                            foreach (GPChangeDetails detail in container.arrGPChangeDetails)
                            {
                                detailClass = detailRow % 2 == 0 ? StringTable.bzt(638515498) : StringTable.bzt(638515536);
                                report.Append(StringTable.bzt(638509284));
                                report.Append(StringTable.bzt(638509965) + detailClass + StringTable.bzt(638515465));

                                switch (detail.ctChangeType)
                                {
                                    case ChangeType.Added:
                                        report.Append(StringTable.bzt(638510904));
                                        break;
                                    case ChangeType.Modified:
                                        report.Append(StringTable.bzt(638510322));
                                        break;
                                    case ChangeType.Deleted:
                                        report.Append(StringTable.bzt(638510869));
                                        break;
                                }

                                report.Append(StringTable.bzt(638510733));
                                report.Append(StringTable.bzt(638509965) + detailClass + StringTable.bzt(638515465));
                                report.Append(detail.strName);
                                report.Append(StringTable.bzt(638510733));

                                List<string> changedValues = new List<string>();

                                // For modified details, old and new values are split on commas and
                                // trimmed, and ListDiff of the two lists gives the parts to
                                // highlight. Highlighted parts are wrapped in the same markup as
                                // names, and an empty highlighted part shows its own fixed text.
                                if (detail.ctChangeType == ChangeType.Modified)
                                {
                                    List<string> oldValues = new List<string>();
                                    List<string> newValues = new List<string>();

                                    for (int i = 0; i < detail.OldValue.Count; i++)
                                        oldValues.AddRange(detail.OldValue[i].Split(','));

                                    for (int i = 0; i < detail.Value.Count; i++)
                                        newValues.AddRange(detail.Value[i].Split(','));

                                    oldValues = TrimAll(oldValues);
                                    newValues = TrimAll(newValues);
                                    changedValues = Shared_Methods.ListDiff<string>(oldValues, newValues);
                                }

                                // Writes one row per new-value index. For modified details, the
                                // old value at the same index is shown when there is one. The
                                // new-value line appears only when there is no old value at that
                                // index or the two differ after trimming and ignoring case; old
                                // a,b and new A,B at index 0 give no new line.
                                for (int i = 0; i < detail.Value.Count; i++)
                                {
                                    report.Append(StringTable.bzt(638509965) + detailClass + StringTable.bzt(638515465));
                                    report.Append(StringTable.bzt(638509061));

                                    if (detail.ctChangeType == ChangeType.Modified)
                                    {
                                        if (detail.OldValue.Count > i)
                                        {
                                            string[] oldParts = TrimAll(detail.OldValue[i].Split(','));
                                            if (oldParts.Length > 0)
                                            {
                                                report.Append(StringTable.bzt(638509965) + detailClass + StringTable.bzt(638515465));

                                                foreach (string part in oldParts)
                                                {
                                                    if (changedValues.Contains(part))
                                                        report.Append(string.IsNullOrEmpty(part) ? StringTable.bzt(638509079) : StringTable.bzt(638510844) + part.Trim() + StringTable.bzt(638509982));
                                                    else
                                                        report.Append(string.IsNullOrEmpty(part) ? StringTable.bzt(638467672) : part.Trim());

                                                    report.Append(StringTable.bzt(638473104));
                                                }

                                                report.Append(StringTable.bzt(638510733));
                                            }
                                        }

                                        // Inside this loop i is below detail.Value.Count, so this
                                        // test always holds here.
                                        if (detail.Value.Count > 0)
                                        {
                                            string[] newParts = TrimAll(detail.Value[i].Split(','));
                                            if (newParts.Length > 0)
                                            {
                                                if (detail.OldValue.Count <= i || string.Compare(detail.OldValue[i].Trim(), detail.Value[i].Trim(), true) != 0)
                                                {
                                                    report.Append(StringTable.bzt(638509538) + detailClass + StringTable.bzt(638509514));
                                                    report.Append(StringTable.bzt(638509521));
                                                    report.Append(StringTable.bzt(638510733));
                                                    report.Append(StringTable.bzt(638509965) + detailClass + StringTable.bzt(638515465));

                                                    foreach (string part in newParts)
                                                    {
                                                        if (changedValues.Contains(part))
                                                            report.Append(string.IsNullOrEmpty(part) ? StringTable.bzt(638509079) : StringTable.bzt(638510844) + part.Trim() + StringTable.bzt(638509982));
                                                        else
                                                            report.Append(string.IsNullOrEmpty(part) ? StringTable.bzt(638467672) : part.Trim());

                                                        report.Append(StringTable.bzt(638473104));
                                                    }

                                                    report.Append(StringTable.bzt(638510733));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        report.Append(StringTable.bzt(638509965) + detailClass + StringTable.bzt(638515465));
                                        // Non-modified details show the raw value, with null
                                        // written as an empty string.
                                        report.Append(string.IsNullOrEmpty(detail.Value[i]) ? string.Empty : detail.Value[i]);
                                        report.Append(StringTable.bzt(638510733));
                                    }

                                    report.Append(StringTable.bzt(638509450));
                                    report.Append(StringTable.bzt(638510733));
                                }

                                report.Append(StringTable.bzt(638509105));
                                detailRow++;
                            }
                        }

                        report.Append(StringTable.bzt(638515521));
                    }

                    report.Append(StringTable.bzt(638509156));
                    containerRow++;
                }

                report.Append(StringTable.bzt(638515521));
            }

            report.Append(StringTable.bzt(638509156));
            changeRow++;
        }

        report.Append(StringTable.bzt(638515521));
        return report.ToString();
    }

    private bool eaAssert_GEN_OnlyMailBoxPermissionChanges(ADChangeElem adChangeElem)
    {
        return true;
    }

    /// <summary>
    /// Combines the license error text for the product code with the cached update info. Each is
    /// followed by a separator and is added only when non-empty; with neither, the result is an
    /// empty string.
    /// </summary>
    public static string GetLicenseErrorHtml(EllaVanLib.LicenseHelper license, string productCode)
    {
        StringBuilder result = new StringBuilder();
        UserFriendlyLicense ufLicense = new UserFriendlyLicense();
        string licenseerrorstring_GRID = ufLicense.LicenseErrorHTML(license, productCode);


        if (!string.IsNullOrEmpty(licenseerrorstring_GRID))
        {
            result.Append(licenseerrorstring_GRID + StringTable.bzt(638503201));
        }

        if (!string.IsNullOrEmpty(licenseupdateinformation))
        {
            result.Append(licenseupdateinformation + StringTable.bzt(638503201));
        }

        return result.ToString();
    }

    /// <summary>
    /// For commercial licenses, adds either an evaluation warning with the days left or, otherwise,
    /// the trimmed support-expiry text when it is not empty. Cached update info follows for any
    /// license.
    /// </summary>
    public static string GetLicenseWarningHtml(EllaVanLib.LicenseHelper license)
    {
        StringBuilder result = new StringBuilder();

        if (license.isCommercial)
        {
            if (license.IsEval())
            {
                string evalKeyWarn = string.Format(MessageText.bhg(), license.GetDaysLeft());
                result.Append(evalKeyWarn);
            }
            else
            {
                string eval = license.GenSupportExpireInfo(About.title).Trim();
                if (!string.IsNullOrEmpty(eval))
                {
                    result.Append(eval);
                }
            }
        }
        if (!string.IsNullOrEmpty(licenseupdateinformation))
        {
            result.Append(licenseupdateinformation + StringTable.bzt(638503201));
        }

        return result.ToString();
    }

    /// <summary>
    /// Generates the update info on the first call and caches it in the static field. Only null
    /// triggers generation, so an empty result is cached as well.
    /// </summary>
    public static string GetUpdateInfo()
    {
        if (licenseupdateinformation == null)
            licenseupdateinformation = Updater.GenerateUpdateInfo(About.title, About.productCode, About.version, StringTable.bzt(638482308));

        return licenseupdateinformation;
    }

    /// <summary>
    /// Passes every argument through unchanged to AD_Audit_Functions.IsAuditEnabled, including the
    /// ref error string.
    /// </summary>
    public static bool IsAuditEnabledForObject(string ldapPath, string Domain, ref string err, bool recursive)
    {
        return AD_Audit_Functions.IsAuditEnabled(ldapPath, Domain, ref err, recursive);
    }

    /// <summary>
    /// Inserts the message into the warning template returned by MessageText.bma.
    /// </summary>
    public static string FormatWarningHtml(string message)
    {
        return string.Format(MessageText.bma(), message);
    }

    /// <summary>
    /// A missing setting leaves alternativeSummary at false. The flag is marked loaded in either
    /// case, so the registry is not read again by this instance.
    /// </summary>
    private bool UseAlternativeSummary()
    {
        if (!summaryModeLoaded)
        {
            object oAlternativeSummary = DB_Utils.GetRegistryDBSetting(string.Empty, StringTable.bzt(638482308), StringTable.bzt(638509462));
            if (oAlternativeSummary != null)
            {
                alternativeSummary = Convert.ToBoolean(oAlternativeSummary);
            }

            summaryModeLoaded = true;
        }

        return alternativeSummary;
    }

    /// <summary>
    /// Rows are written in the order added, removed, modified, which differs from the parameter
    /// order. BuildAlternativeSummaryTable uses the same row order with a different wrapper and
    /// value cells.
    /// </summary>
    private string BuildSummaryTable(string title, string objectName, int added, int modified, int removed)
    {
        StringBuilder table = new StringBuilder();
        table.Append(StringTable.bzt(638509428));
        table.Append(StringTable.bzt(638509373) + title + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509339) + objectName + StringTable.bzt(638512894));
        table.Append(StringTable.bzt(638512851) + added + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509339) + objectName + StringTable.bzt(638512826));
        table.Append(StringTable.bzt(638512851) + removed + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509339) + objectName + StringTable.bzt(638512751));
        table.Append(StringTable.bzt(638512851) + modified + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509450));
        return table.ToString();
    }

    private string BuildAlternativeSummaryTable(string title, string objectName, int added, int modified, int removed)
    {
        StringBuilder table = new StringBuilder();
        table.Append(StringTable.bzt(638512729));
        table.Append(StringTable.bzt(638512662));
        table.Append(StringTable.bzt(638513150));
        table.Append(StringTable.bzt(638509373) + title + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509339) + objectName + StringTable.bzt(638512894));
        table.Append(StringTable.bzt(638513094) + added + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509339) + objectName + StringTable.bzt(638512826));
        table.Append(StringTable.bzt(638513094) + removed + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509339) + objectName + StringTable.bzt(638512751));
        table.Append(StringTable.bzt(638513094) + modified + StringTable.bzt(638509156));
        table.Append(StringTable.bzt(638509450));
        return table.ToString();
    }

    /// <summary>
    /// Both overloads return new collections and leave the input untouched. A null element would
    /// throw at Trim.
    /// </summary>
    private List<string> TrimAll(List<string> values)
    {
        List<string> result = new List<string>();
        for (int i = 0; i < values.Count; i++)
            result.Add(values[i].Trim());
        return result;
    }

    private string[] TrimAll(string[] values)
    {
        string[] result = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
            result[i] = values[i].Trim();
        return result;
    }

    /// <summary>
    /// Throws ArgumentNullException for null. Otherwise it removes every Environment.NewLine
    /// sequence and then trailing dots, so "Access denied..." becomes "Access denied" and a dot
    /// before a removed line break stays in the text.
    /// </summary>
    private static string TrimMessage(string message)
    {
        if (message == null)
        {
            throw new ArgumentNullException(StringTable.bzt(638513059), StringTable.bzt(638513079));
        }

        string result = message.Replace(Environment.NewLine, string.Empty);
        return result.TrimEnd('.');
    }
}
