/*
 * Undoes recorded directory changes: a list of change elements is split into additions,
 * modifications and deletions, each group is sorted, and the groups are then rolled back in that
 * order on a worker thread. Additions are deleted with their subtree. Deleted objects are restored
 * from the tombstone area and then given back their saved properties. Modifications are reverted
 * in three phases: rename, move, then attribute values. Objects are found by GUID across the
 * domain, configuration and schema partitions through a shared connection pool, and outcomes go to
 * registered callbacks and the audit session. Nearly all state is static, so the task info and
 * session from the latest constructor apply to every instance.
 */
using ADCRLib;
using EllaVanLib;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DistinguishedNameParsing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;

internal sealed class ADChangeApplier
{
    /// <summary>
    /// LDAP result code checked against the restore result in RollbackDeleteOperation. On a match
    /// it throws a message from MessageText instead of the generic LDAP error text.
    /// </summary>
    private const int LDAP_ALREADY_EXISTS = 68;

    /// <summary>
    /// Static and overwritten by each constructor. The static search helpers read the domain name
    /// from whichever instance was built last.
    /// </summary>
    private static CTaskInfo mTaskInfo;
    /// <summary>
    /// Receives per-property results in ApplyChangeDetails and the final ApplyResults call from the
    /// timer. Only the two-argument constructor sets it; the other constructor leaves any earlier
    /// value in place.
    /// </summary>
    private static AuditSession mAuditSession;
    /// <summary>
    /// Built lazily in ApplyChangeDetails. If construction throws, it stays null and attribute
    /// mapping is skipped.
    /// </summary>
    private static AttributeMapper mAttributeMapper;
    /// <summary>
    /// Multicast delegate that every rollback outcome is reported to, as change, success flag and
    /// message. Every call site checks it for null first.
    /// </summary>
    private static ChangeCallback mOnRollbackCompleteDelegate;
    /// <summary>
    /// Refreshed only when the current entry's property cache lacks the looked-up property.
    /// Otherwise the list read from an earlier entry is reused.
    /// </summary>
    private static PropertyValueCollection mAllowedAttributes;
    /// <summary>
    /// Forest schema cached across calls and replaced when an object's domain differs from the
    /// domain derived from the schema's name.
    /// </summary>
    private static ActiveDirectorySchema mSchema;
    /// <summary>
    /// Polls the worker thread and disposes itself once that thread has ended.
    /// </summary>
    private System.Threading.Timer mTimer = null;
    private System.Threading.Thread mRollbackThread = null;

    /// <summary>
    /// Stores task info and session in the shared static fields and makes sure the pool holds a
    /// connection for the task's domain before any rollback runs.
    /// </summary>
    public ADChangeApplier(CTaskInfo taskInfo, AuditSession session)
    {
        mTaskInfo = taskInfo;
        mAuditSession = session;
        mConnectionPool.EnsureConnection(taskInfo.strDomainName);
    }

    /// <summary>
    /// Same as the other constructor, but mAuditSession is not touched.
    /// </summary>
    public ADChangeApplier(CTaskInfo taskInfo)
    {
        mTaskInfo = taskInfo;
        mConnectionPool.EnsureConnection(taskInfo.strDomainName);
    }

    /// <summary>
    /// ProcessChanges sets this false before phases 1 and 2 of every modification and true before
    /// phase 3. ApplyChangeDetails reports successes only while it is true, so only final-phase
    /// successes reach the audit session; failures are reported in every phase.
    /// </summary>
    private static bool bFinalPhase = false;
    private static LdapConnectionPool mConnectionPool = new LdapConnectionPool();

    /// <summary>
    /// Turns a GUID string into the backslash-escaped byte form used in LDAP filters. ToByteArray
    /// stores the first three fields little-endian, so "00112233-4455-6677-8899-aabbccddeeff" gives
    /// \33\22\11\00\55\44\77\66\88\99\AA\BB\CC\DD\EE\FF, which is 16 pairs and 48 characters.
    /// </summary>
    public static string GuidToBinaryString(string objectGUID)
    {
        Guid g = new Guid(objectGUID);
        byte[] bytes = g.ToByteArray();
        string destGUID = string.Empty;
        foreach (byte oneByte in bytes)
        {
            destGUID += @"\" + oneByte.ToString("X2");
        }

        return destGUID;
    }

    /// <summary>
    /// Thin pass-through to the shared helper. SetTombstoneLifeTime below works the same way.
    /// </summary>
    public int GetTombstoneLifeTime(string ADName)
    {
        return CommonSharedFunctions.GetTombStoneLifeTime(ADName);
    }

    public void SetTombstoneLifeTime(int days, string ADName)
    {
        CommonSharedFunctions.SetTombStoneLifeTime(days, ADName);
    }

    /// <summary>
    /// Returns the first match or null. With tombstone true the search also covers deleted objects,
    /// and the searcher is disposed while the returned SearchResult stays usable.
    /// </summary>
    private static SearchResult FindDeletedObject(DirectoryEntry searchRoot, string filter, bool tombstone)
    {
        SearchResult sr = null;
        using (DirectorySearcher ds = new DirectorySearcher(searchRoot, filter))
        {
            ds.Tombstone = tombstone;
            SearchResult result = ds.FindOne();
            if (result != null)
            {
                sr = result;
            }
        }

        return sr;
    }

    private static DirectoryEntry GetDirectoryEntry(string ADPath)
    {
        string domainName = GetDomainFromDN(ADPath);
        StringBuilder searchRootPath = new StringBuilder();
        searchRootPath.AppendFormat("LDAP://{0}/{1}", mConnectionPool.GetDomainController(domainName), ADPath);
        bool isExist = false;
        try
        {
            isExist = DirectoryEntry.Exists(searchRootPath.ToString());
        }
        catch (System.Runtime.InteropServices.COMException e)
        {
            // A COM failure is handled like a missing object: isExist stays false and the
            // rediscovery below runs.
            Trace.TraceInformation(string.Format("Current DC is corrupt {0} {1}", mConnectionPool.GetDomainController(domainName), e.Message));
        }
        if (!isExist)
        {
            Trace.TraceInformation(String.Format("Exist operation fails for {0}, change it", mConnectionPool.GetDomainController(domainName)));
            mConnectionPool.RediscoverDomainController(domainName);
            // Clear the builder so the new controller's path replaces the old one instead of being
            // appended to it.
            searchRootPath.Remove(0, searchRootPath.Length);
            searchRootPath.AppendFormat("LDAP://{0}/{1}", mConnectionPool.GetDomainController(domainName), ADPath);
            Trace.TraceInformation(string.Format("This have to work {0}", mConnectionPool.GetDomainController(domainName)));
        }
        return new DirectoryEntry(searchRootPath.ToString());
    }

    /// <summary>
    /// Resolves the task domain's DN and searches under it.
    /// </summary>
    private static SearchResult FindDeletedObjectInDomain(string filter, bool tombstone)
    {
        string domainDN = string.Empty;
        string dnsName = string.Empty;
        EllaVanLib.AD_Utils.GetDomainParameters(mTaskInfo.strDomainName, ref dnsName, ref domainDN);
        return FindDeletedObject(domainDN, filter, tombstone);
    }

    /// <summary>
    /// Binds the root through GetDirectoryEntry, with its controller fallback, and disposes it
    /// after the single search.
    /// </summary>
    private static SearchResult FindDeletedObject(string ADPath, string filter, bool tombstone)
    {
        SearchResult sr = null;
        using (DirectoryEntry searchRoot = GetDirectoryEntry(ADPath))
        {
            sr = FindDeletedObject(searchRoot, filter, tombstone);
        }
        return sr;
    }

    /// <summary>
    /// Searches the domain, then the configuration partition, then the schema partition, and the
    /// first hit wins. The filter matches any object class with exactly this GUID, and a null
    /// return means all three searches missed.
    /// </summary>
    private static SearchResult FindWithSystemDeletedObject(EllaVanLib.DataBase.AD.ADChangeElem change, bool tombstone)
    {
        Trace.TraceInformation(String.Format("FindWithSystemDeletedObject from ADObjectPath: {0}", change.strObjectPath));
        string sGUID = GuidToBinaryString(change.strObjectGuid);
        string filter = @"(&(objectClass=*)(objectGUID=" + sGUID + "))";
        SearchResult r = FindDeletedObjectInDomain(filter, tombstone);
        if (r == null)
        {
            r = FindDeletedObject(change.m_RepHeader.configurationDN, filter, tombstone);
        }
        if (r == null)
        {
            r = FindDeletedObject(change.m_RepHeader.schemaDN, filter, tombstone);
        }
        if (r == null)
        {
            Trace.TraceInformation(String.Format("DN not found (maybe everyone object) {0}", change.strObjectPath));
        }
        return r;
    }

    /// <summary>
    /// Undoes an addition by finding the live object (not tombstoned) and deleting it with its
    /// subtree. Success, not-found and exceptions each end in a callback; nothing is rethrown, so
    /// ProcessChanges goes on with the next change.
    /// </summary>
    private static void RollbackAddOperation(EllaVanLib.DataBase.AD.ADChangeElem change)
    {
        Trace.TraceInformation("RollbackAddOperation");
        Trace.TraceInformation(String.Format("change.strObjectPath {0} ; change.strObjectPath_New {1}", change.strObjectPath, change.strObjectPath_New));
        try
        {
            //first try to search from mTaskInfo.strDomainName then (change.m_RepHeader.configurationDN) then from change.m_RepHeader.schemaDN
            SearchResult sr = FindWithSystemDeletedObject(change, false);
            if (sr != null)
            {
                // Read only for logging. A missing property throws here, and the catch below turns
                // that into a failure callback.
                string sName = (string)sr.Properties[StringTable.bzt(638458506)][0];
                Trace.TraceError(String.Format("Found object with name {0}", sName));

                DirectoryEntry de;
                de = sr.GetDirectoryEntry();

                // DeleteTree removes the object together with all its children in one call.
                de.DeleteTree();
                de.CommitChanges();
                if (mOnRollbackCompleteDelegate != null)
                {
                    mOnRollbackCompleteDelegate(change, true, string.Empty);
                }
            }
            else
            {
                Trace.TraceInformation("Not possible to rename - object is not found");
                RaiseErrorEvent(change);
            }
        }
        catch (Exception e)
        {
            Trace.TraceInformation(String.Format("RollbackAddOperation: {0}", e.ToString()));
            if (mOnRollbackCompleteDelegate != null)
            {
                mOnRollbackCompleteDelegate(change, false, e.Message);
                Trace.TraceInformation("Error event will be raised to ADCRService");
            }
        }
        Trace.TraceInformation("Exit RollbackAddOperation");
    }

    /// <summary>
    /// Synchronized on a static method locks on the type, so concurrent add and remove calls cannot
    /// lose a delegate.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static void AddCallback(ChangeCallback newOnRollback)
    {
        mOnRollbackCompleteDelegate += newOnRollback;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static void RemoveCallback(ChangeCallback newOnRollback)
    {
        mOnRollbackCompleteDelegate -= newOnRollback;
    }

    /// <summary>
    /// Runs one phase of a modification rollback. The found result is returned so ProcessChanges
    /// can decide whether to run the next phase; it is null when the object is missing or any
    /// exception occurred.
    /// </summary>
    private static SearchResult RollbackModifyOperation(EllaVanLib.DataBase.AD.ADChangeElem change, int phase)
    {
        Trace.TraceInformation(String.Concat("RollbackModifyOperation at Timer ", phase));
        SearchResult sr = null;
        Trace.TraceInformation(String.Format("change.strObjectPath {0} ; change.strObjectPath_New {1}", change.strObjectPath, change.strObjectPath_New));

        try
        {
            sr = FindWithSystemDeletedObject(change, false);

            if (sr != null)
            {
                string sName = (string)sr.Properties[StringTable.bzt(638458506)][0];
                Trace.TraceError(String.Format("Found object with name {0}", sName));
                DirectoryEntry de = sr.GetDirectoryEntry();
                ApplyChange(de, change, phase);
            }
            else
            {
                Trace.TraceInformation("Not possible to rename - object is not found");
                RaiseErrorEvent(change);
            }
        }
        catch (Exception e)
        {
            // Null tells ProcessChanges to skip the remaining phases for this change.
            sr = null;
            Trace.TraceInformation(String.Format("RollbackModifyOperation: {0}", e.ToString()));
            if (mOnRollbackCompleteDelegate != null)
            {
                mOnRollbackCompleteDelegate(change, false, e.Message);
                Trace.TraceInformation("Error event will be raised to ADCRService");
            }
        }

        Trace.TraceInformation("Exit RollbackModifyOperation at Timer ");

        return sr;
    }

    /// <summary>
    /// This returns an entry for the domain's DN that GetDomainParameters gives, which serves as the
    /// search root for the GUID reload.
    /// </summary>
    private static DirectoryEntry GetDomainRootEntry()
    {
        string dnsName = String.Empty;
        string domainDN = string.Empty;
        EllaVanLib.AD_Utils.GetDomainParameters(mTaskInfo.strDomainName, ref dnsName, ref domainDN);
        DirectoryEntry root = GetDirectoryEntry(domainDN);
        Trace.TraceInformation("Domain Name:" + mTaskInfo.strDomainName);
        Trace.TraceInformation("PDC:" + domainDN);
        return root;
    }

    /// <summary>
    /// Searches the schema partition with a filter formatted from attributeName and loads one
    /// property. Each value is appended followed by a separator, and the last character is then cut
    /// off.
    /// </summary>
    private static string GetSchemaAttributeValues(EllaVanLib.DataBase.AD.ADChangeElem change, string attributeName, string propertyName)
    {
        SearchResult result;
        using (DirectoryEntry schemaEntry = GetDirectoryEntry(change.m_RepHeader.schemaDN))
        using (DirectorySearcher searcher = new DirectorySearcher(schemaEntry, string.Format(StringTable.bzt(638458063), attributeName)))
        {
            searcher.PropertiesToLoad.Add(propertyName);
            result = searcher.FindOne();
        }
        string values = string.Empty;
        // FindOne returns null when nothing matches, so this line throws and the caller's catch
        // takes its fallback path.
        foreach (object value in result.Properties[propertyName])
        {
            values = values + Convert.ToString(value) + StringTable.bzt(638458072);
        }
        values = values.Remove(values.Length - 1);
        return values;
    }

    /// <summary>
    /// Restores a deleted object from the tombstone area through the dumper, then returns the
    /// tombstone search result so ProcessChanges can restore properties later. It returns null on
    /// not-found or any failure, after reporting through the callback.
    /// </summary>
    private static SearchResult RollbackDeleteOperation(EllaVanLib.DataBase.AD.ADChangeElem change)
    {
        SearchResult sr = null;
        try
        {
            Trace.TraceInformation("RollbackDeleteOperation");
            Trace.TraceInformation("change.strObjectPath {0} ; change.strObjectPath_New {1}", change.strObjectPath, change.strObjectPath_New);
            //first try to search from mTaskInfo.strDomainName then (change.m_RepHeader.configurationDN) then from change.m_RepHeader.schemaDN
            sr = FindWithSystemDeletedObject(change, true);

            if (sr != null)//object is in system tombstone container
            {
                string sDeletedDN = (string)sr.Properties[StringTable.bzt(638458506)][0];
                Trace.TraceInformation("Found object with name {0}", sDeletedDN);

                string sParentPath;
                // The parent comes from the saved original DN when the change recorded it.
                // Otherwise it is read from the tombstone result.
                if (change.htRWObjProps.Contains(StringTable.bzt(638458506)))
                {
                    DN originalDN = new DN(((ADProp)change.htRWObjProps[StringTable.bzt(638458506)]).m_value);
                    // The DN library gives the parent without escape characters, for example
                    // CN=x,OU=y,DC=z becomes OU=y,DC=z.
                    sParentPath = originalDN.Parent.ToString(EscapeChars.None);
                    Trace.TraceInformation(StringTable.bzt(638458239), sParentPath);
                }
                else
                {
                    sParentPath = (string)sr.Properties[StringTable.bzt(638458158)][0];
                    Trace.TraceInformation(StringTable.bzt(638458164), sParentPath);
                }

                Trace.TraceInformation(StringTable.bzt(638453440));
                ADDUMPLib.IADDumper iADDumperObj = ADSnapshot.CreateADDumper();
                int result = 0;
                // One object type is restored with the shared-folder call, which also needs a
                // share property from the saved values. The comparison ignores case.
                if (change.strObjectType.Equals(StringTable.bzt(638453418), StringComparison.OrdinalIgnoreCase))
                {
                    ADProp shareProp = (ADProp)change.htRWObjProps[StringTable.bzt(638453439)];
                    try
                    {
                        // A nonzero return is turned into an exception here, so this branch never
                        // reaches the result check below with a nonzero value.
                        result = iADDumperObj.RollbackRemoveOperationForSharedFolder(sDeletedDN, sParentPath, shareProp.m_value);
                        if (result != 0)
                        {
                            Trace.TraceInformation(string.Concat(StringTable.bzt(638453389), result));
                            throw new Exception(string.Concat(StringTable.bzt(638453407), result));
                        }
                    }
                    catch (Exception e)
                    {
                        // When both saved property tables are empty, the error is wrapped with a
                        // different message and a warning. Otherwise the original exception goes
                        // up unchanged.
                        if (change.htRWObjProps.Count == 0 && change.htObjProps.Count == 0)
                        {
                            Trace.TraceWarning(StringTable.bzt(638453316));
                            throw new Exception(StringTable.bzt(638453251), e);
                        }
                        throw;
                    }
                }
                else
                {
                    Trace.TraceInformation(StringTable.bzt(638453686));
                    // The controller is picked for the parent path's domain, which can differ from
                    // the task's domain.
                    result = iADDumperObj.RollbackRemoveOperation2(sDeletedDN, sParentPath, mConnectionPool.GetDomainController(GetDomainFromDN(sParentPath)));
                    Trace.TraceInformation(string.Format(StringTable.bzt(638453635), result));

                    SearchResult restored = null;
                    string productCode = sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spAdcr);
                    // Retry count comes from a provider registry value. A null string converts to
                    // 0, giving one attempt; non-numeric text throws into the outer catch.
                    string retryCount = sessioninterfaces.Shared_Methods.GetProviderRegistryValue(productCode, StringTable.bzt(638453617), StringTable.bzt(638453585));
                    int maxRetries = Convert.ToInt32(retryCount);
                    int attempt;
                    // Runs maxRetries + 1 times and sleeps a second after each miss. With 3 that
                    // is up to 4 searches and about 4 seconds. A miss after every attempt is only
                    // logged; it does not fail the rollback.
                    for (attempt = 0; attempt <= maxRetries; attempt++)
                    {
                        restored = FindWithSystemDeletedObject(change, false);
                        if (restored != null)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    Trace.TraceInformation(string.Concat(
                        StringTable.bzt(638453546), retryCount,
                        StringTable.bzt(638453515), attempt.ToString(),
                        StringTable.bzt(638453534), restored == null ? StringTable.bzt(638452984) : StringTable.bzt(638452969)));
                }

                // Checked after polling, so the polling runs even when the restore call returned
                // an error.
                if (result != 0)
                {
                    if (result == LDAP_ALREADY_EXISTS)
                    {
                        throw new Exception(MessageText.bmr());
                    }
                    Trace.TraceInformation(string.Concat(StringTable.bzt(638453389), result));
                    throw new Exception(EllaVanLib.LdapErrToString.GetError(result));
                }
            }
            else
            {
                Trace.TraceInformation("Not possible to rename - object is not found");
                RaiseErrorEvent(change);
            }
        }
        catch (Exception e)
        {
            sr = null;
            Trace.TraceError(StringTable.bzt(638452979), e.ToString());
            if (mOnRollbackCompleteDelegate != null)
            {
                mOnRollbackCompleteDelegate(change, false, e.Message);
                Trace.TraceInformation("Error event will be raised to ADCRService");
            }
        }
        Trace.TraceInformation("Exit RollbackDeleteOperation");
        return sr;
    }

    /// <summary>
    /// Writes the saved properties back onto the restored object. Each property is written in two
    /// full passes over the table, and each write is committed on its own. Account objects then get
    /// their control value reapplied. Any rethrown error skips the rest and reports failure through
    /// the callback.
    /// </summary>
    private static void RestoreObjectProperties(EllaVanLib.DataBase.AD.ADChangeElem change)
    {
        try
        {
            Trace.TraceInformation(StringTable.bzt(638452847));
            SearchResult sr = FindWithSystemDeletedObject(change, false);
            if (sr != null)
            {
                Trace.TraceInformation(StringTable.bzt(638452818));
                Trace.TraceInformation("Found object with name {0}", (string)sr.Properties[StringTable.bzt(638458506)][0]);
                DirectoryEntry de = sr.GetDirectoryEntry();

                for (int pass = 0; pass < 2; pass++)
                {
                    foreach (DictionaryEntry entry in change.htRWObjProps)
                    {
                        ADProp prop = (ADProp)entry.Value;
                        // Extra logging for one property, done only in the second pass.
                        if (pass == 1 && prop.m_name == StringTable.bzt(638452748))
                        {
                            Trace.TraceInformation(StringTable.bzt(638452765) + prop.m_name + StringTable.bzt(638453222) + prop.m_value);
                        }

                        if (string.Compare(prop.m_name, StringTable.bzt(638453238), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            AddMembers(de, prop);
                        }
                        else
                        {
                            UpdateAttrValue(de, prop.m_name, prop.m_value);
                            try
                            {
                                de.CommitChanges();
                            }
                            catch (DirectoryServicesCOMException e)
                            {
                                Trace.TraceError(e.Message);
                                // For these three error codes the entry is fetched fresh, which
                                // drops the uncommitted failed value, and the loop goes on. Any
                                // other error is rethrown to the outer catch.
                                if (e.ErrorCode == -2147016651 || e.ErrorCode == -2147024865 || e.ErrorCode == -2147016682)
                                {
                                    de = sr.GetDirectoryEntry();
                                }
                                else
                                {
                                    Trace.TraceError(StringTable.bzt(638453195) + prop.m_name + StringTable.bzt(638453222) + prop.m_value);
                                    throw;
                                }
                            }
                        }
                    }
                }

                bool isAccount = false;
                if (de.Properties.Contains(StringTable.bzt(638453200)))
                {
                    PropertyValueCollection accountType = de.Properties[StringTable.bzt(638453200)];
                    // The object counts as an account only when this property is present and holds
                    // one of the two listed values.
                    isAccount = 805306368 == Convert.ToInt32(accountType.Value) || 805306369 == Convert.ToInt32(accountType.Value);
                }

                if (isAccount)
                {
                    try
                    {
                        // 512 is used when no control value was saved. If parsing fails,
                        // int.TryParse leaves 0, so "abc" gives 0 and not 512.
                        int accountControl = 512;
                        if (change.htRWObjProps.ContainsKey(StringTable.bzt(638453181)))
                        {
                            ADProp controlProp = (ADProp)change.htRWObjProps[StringTable.bzt(638453181)];
                            int.TryParse(controlProp.m_value, out accountControl);
                        }
                        Trace.TraceInformation(StringTable.bzt(638453126));
                        string policy = null;
                        try
                        {
                            // If the schema lookup fails, the control value is put without reset
                            // and then with reset if that also fails. policy stays null, so
                            // neither comparison below matches.
                            policy = GetSchemaAttributeValues(change, StringTable.bzt(638453098), StringTable.bzt(638453108));
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError(StringTable.bzt(638453062), e.ToString(), e.StackTrace);
                            try
                            {
                                PutAccountControl(de, accountControl, false);
                            }
                            catch (Exception putError)
                            {
                                Trace.TraceError(StringTable.bzt(638453013), putError.ToString(), putError.StackTrace);
                                PutAccountControl(de, accountControl, true);
                            }
                        }

                        // One policy value tries without reset first and then with reset. Another
                        // value goes straight to reset. Any other value leaves the control
                        // untouched.
                        if (string.Compare(policy, StringTable.bzt(638452409), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                PutAccountControl(de, accountControl, false);
                            }
                            catch (Exception putError)
                            {
                                Trace.TraceError(StringTable.bzt(638452401), putError.ToString(), putError.StackTrace);
                                PutAccountControl(de, accountControl, true);
                            }
                        }
                        else if (string.Compare(policy, StringTable.bzt(638452344), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            PutAccountControl(de, accountControl, true);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures in the account step are only logged, so the success callback
                        // below still fires.
                        Trace.TraceInformation(StringTable.bzt(638452336) + e.ToString());
                    }
                }

                if (mOnRollbackCompleteDelegate != null)
                {
                    mOnRollbackCompleteDelegate(change, true, string.Empty);
                }
            }
            else
            {
                Trace.TraceInformation(StringTable.bzt(638452305));
                RaiseErrorEvent(change);
            }
        }
        catch (Exception e)
        {
            Trace.TraceError(StringTable.bzt(638452232), e.ToString());
            if (mOnRollbackCompleteDelegate != null)
            {
                mOnRollbackCompleteDelegate(change, false, e.Message);
                Trace.TraceInformation("Error event will be raised to ADCRService");
            }
        }
        Trace.TraceInformation(StringTable.bzt(638452720));
    }

    /// <summary>
    /// When resetPassword is true, a one-argument method is invoked on the entry before the control
    /// value is put. The entry is committed either way.
    /// </summary>
    private static void PutAccountControl(DirectoryEntry de, int accountControl, bool resetPassword)
    {
        if (resetPassword)
        {
            de.Invoke(StringTable.bzt(638452444), new object[] { StringTable.bzt(638452398) });
        }
        de.Invoke(StringTable.bzt(638452995), new object[] { StringTable.bzt(638453181), accountControl });
        de.CommitChanges();
    }

    /// <summary>
    /// Splits the value on ';' and passes each member's ADsPath to a method invoked on the group.
    /// Directory COM and invocation errors are logged per member so the rest go on; other exception
    /// types leave the loop.
    /// </summary>
    private static void AddMembers(DirectoryEntry group, ADProp prop)
    {
        foreach (string member in prop.m_value.Split(';'))
        {
            try
            {
                using (DirectoryEntry memberEntry = GetDirectoryEntry(member))
                {
                    group.Invoke(StringTable.bzt(638452658), new object[] { memberEntry.Path });
                }
            }
            catch (DirectoryServicesCOMException e)
            {
                Trace.TraceError(string.Format(StringTable.bzt(638452612), e.ToString()));
            }
            catch (TargetInvocationException e)
            {
                Trace.TraceError(string.Format(StringTable.bzt(638452612), e.ToString()));
            }
        }
    }

    /// <summary>
    /// Reports a failure with the not-found message. Every rollback method uses this when the GUID
    /// search misses.
    /// </summary>
    private static void RaiseErrorEvent(EllaVanLib.DataBase.AD.ADChangeElem change)
    {
        Trace.TraceInformation(MessageText.bka());
        if (mOnRollbackCompleteDelegate != null)
        {
            mOnRollbackCompleteDelegate(change, false, MessageText.bka());
            Trace.TraceInformation("Object missing event will be raised to ADCRService");
        }
    }

    /// <summary>
    /// Thread entry point. oParams must be an ArrayList of change elements, or the cast throws, and
    /// change types other than the three cases are ignored. Additions are undone first, then
    /// deletions are restored with their properties, then modifications are reverted.
    /// </summary>
    public static void ProcessChanges(Object oParams)
    {
        ArrayList arrAdded = new ArrayList();
        ArrayList arrModified = new ArrayList();
        ArrayList arrDeleted = new ArrayList();

        foreach (EllaVanLib.DataBase.AD.ADChangeElem change in (ArrayList)oParams)
        {
            switch (change.ctChangeType)
            {
                case EllaVanLib.DataBase.ChangeType.Added:
                    arrAdded.Add(change);
                    break;
                case EllaVanLib.DataBase.ChangeType.Modified:
                    arrModified.Add(change);
                    break;
                case EllaVanLib.DataBase.ChangeType.Deleted:
                    arrDeleted.Add(change);
                    break;
            }
        }

        Trace.TraceInformation(StringTable.bzt(638452545), arrAdded.Count, arrModified.Count, arrDeleted.Count);

        // ObjectTypeComparer sorts one object type last and each group shallow-first by the count of
        // backslashes in strObjectPath. Reversing it puts that type first and the deepest paths
        // next, so added children are removed before their parents.
        arrAdded.Sort(new ObjectTypeComparer());
        arrAdded.Reverse();
        arrDeleted.Sort(new ObjectTypeComparer());
        // One object type sorts before the others, then shallower paths come first.
        arrModified.Sort(new PathDepthComparer());

        foreach (EllaVanLib.DataBase.AD.ADChangeElem change in arrAdded)
        {
            RollbackAddOperation(change);
        }

        // Only non-null results are stored, so the null check below always passes.
        Dictionary<EllaVanLib.DataBase.AD.ADChangeElem, SearchResult> found = new Dictionary<EllaVanLib.DataBase.AD.ADChangeElem, SearchResult>();
        foreach (EllaVanLib.DataBase.AD.ADChangeElem change in arrDeleted)
        {
            SearchResult sr = RollbackDeleteOperation(change);
            if (sr != null)
            {
                found[change] = sr;
            }
        }
        // All restores finish before any property is written, so a saved value that names another
        // deleted object in the batch points at one already restored.
        foreach (EllaVanLib.DataBase.AD.ADChangeElem change in found.Keys)
        {
            if (found[change] != null)
            {
                RestoreObjectProperties(change);
            }
        }

        found = new Dictionary<EllaVanLib.DataBase.AD.ADChangeElem, SearchResult>();
        foreach (EllaVanLib.DataBase.AD.ADChangeElem change in arrModified)
        {
            // Keeps phase 1 and phase 2 successes out of the audit report.
            bFinalPhase = false;
            // Phase 2 runs only if phase 1 found the object, and only changes that pass both are
            // kept for phase 3.
            SearchResult sr = RollbackModifyOperation(change, 1);
            if (sr != null)
            {
                sr = RollbackModifyOperation(change, 2);
            }
            if (sr != null)
            {
                found[change] = sr;
            }
        }
        foreach (EllaVanLib.DataBase.AD.ADChangeElem change in found.Keys)
        {
            // Phase 3 runs for each kept change only after every change has been renamed and
            // moved, and with bFinalPhase set its successes are reported.
            bFinalPhase = true;
            RollbackModifyOperation(change, 3);
        }
    }

    /// <summary>
    /// Runs ProcessChanges on a new thread and starts a timer that calls ApplyResults on the
    /// session once that thread has finished.
    /// </summary>
    public void StartProcessing(ArrayList arr)
    {
        mRollbackThread = new Thread(new ParameterizedThreadStart(ProcessChanges));
        // Started before the timer, so its first tick cannot find a thread that has not run yet.
        mRollbackThread.Start(arr);

        // The timer fires at once and then every 1000 ms. Once the worker thread is no longer
        // alive, it disposes itself and calls ApplyResults.
        mTimer = new System.Threading.Timer(delegate(object state)
        {
            if (!mRollbackThread.IsAlive)
            {
                // The first tick can run before the constructor's result is stored in mTimer. In
                // that case nothing happens and a later tick does the cleanup.
                if (mTimer != null)
                {
                    mTimer.Dispose();
                    mAuditSession.ApplyResults();
                }
            }
        }, null, 0, 1000);
    }

    /// <summary>
    /// Unescapes the member DN and reads the group's membership. It returns early if the member is
    /// already there; otherwise it adds the member and commits. Directory COM errors are logged and
    /// not rethrown, so callers continue.
    /// </summary>
    private static void AddMemberToGroup(string groupDN, string memberDN)
    {
        try
        {
            Trace.TraceInformation(StringTable.bzt(638452532) + memberDN + StringTable.bzt(638452487) + groupDN);
            memberDN = EllaVanLib.AD_Utils.UnescapeString(memberDN);
            using DirectoryEntry group = GetDirectoryEntry(groupDN);
            AttributeValues members = new AttributeValues();
            members.ReadAttribute(group, StringTable.bzt(638453238));
            if (members.ContainsValue(memberDN))
            {
                Trace.TraceInformation(StringTable.bzt(638452496));
                group.Close();
                return;
            }
            group.Properties[StringTable.bzt(638453238)].Add(memberDN);
            group.CommitChanges();
            group.Close();
            Trace.TraceInformation(StringTable.bzt(638451939));
        }
        catch (DirectoryServicesCOMException e)
        {
            Trace.TraceInformation(string.Concat(StringTable.bzt(638451912), memberDN, StringTable.bzt(638452487), groupDN, StringTable.bzt(638457965), e.Message));
        }
    }

    /// <summary>
    /// Removes the member if present, otherwise adds it, so applying the same value twice restores
    /// the first state. Nothing is committed here.
    /// </summary>
    private static void ToggleMember(DirectoryEntry de, string member)
    {
        AttributeValues members = new AttributeValues();
        members.ReadAttribute(de, StringTable.bzt(638453238));
        member = EllaVanLib.AD_Utils.UnescapeString(member);
        if (members.ContainsValue(member))
        {
            de.Properties[StringTable.bzt(638453238)].Remove(member);
        }
        else
        {
            de.Properties[StringTable.bzt(638453238)].Add(member);
        }
    }

    /// <summary>
    /// A single-valued property gets the unescaped value. The membership property is toggled. Any
    /// other multi-valued property is set to exactly the ';'-separated list: with current {a,b} and
    /// value "b;c", c is added and a removed, giving {b,c}. The caller commits.
    /// </summary>
    private static void SetPropertyValue(DirectoryEntry de, string propName, string value, bool isSingleValued)
    {
        if (isSingleValued)
        {
            de.Properties[propName].Value = EllaVanLib.AD_Utils.UnescapeString(value);
            return;
        }
        if (string.Compare(propName, StringTable.bzt(638453238), StringComparison.OrdinalIgnoreCase) == 0)
        {
            ToggleMember(de, value);
            return;
        }

        AttributeValues currentValues = new AttributeValues();
        currentValues.ReadAttribute(de, propName);
        string[] values = value.Split(';');
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = EllaVanLib.AD_Utils.UnescapeString(values[i]);
        }
        ArrayList newValues = new ArrayList(values);
        for (int i = 0; i < values.Length; i++)
        {
            if (!currentValues.ContainsValue(values[i]))
            {
                de.Properties[propName].Add(values[i]);
            }
        }
        // newValues.Contains uses Equals, so string values match by content.
        foreach (ResultPropertyValueCollection collection in currentValues)
        {
            foreach (object existing in collection)
            {
                if (!newValues.Contains(existing))
                {
                    de.Properties[propName].Remove(existing);
                }
            }
        }
    }

    /// <summary>
    /// Collects the value of every component that starts with the prefix, each up to the next comma
    /// or the end, joined with a separator. A DN whose last two such components hold a and b gives
    /// a, the separator, then b.
    /// </summary>
    private static string GetDomainFromDN(string dn)
    {
        string domain = string.Empty;
        string prefix = StringTable.bzt(638451927);
        int start = dn.IndexOf(prefix, StringComparison.Ordinal);
        int end;
        do
        {
            // The comma search starts at the prefix itself, so it finds the comma ending this
            // component.
            end = dn.IndexOf(',', start);
            if (end == -1)
            {
                end = dn.Length;
            }
            domain += dn.Substring(start + prefix.Length, end - start - prefix.Length);
            start = dn.IndexOf(prefix, end, StringComparison.Ordinal);
            if (start != -1)
            {
                domain += StringTable.bzt(638451881);
            }
        } while (start != -1);
        return domain;
    }

    /// <summary>
    /// Swaps each adjacent pair of characters: "1234AB" becomes "2143BA". An odd trailing character
    /// stays where it is, so "abc" gives "bac".
    /// </summary>
    private static string SwapCharPairs(string value)
    {
        char[] chars = value.ToCharArray();
        for (int i = 1; i < chars.Length; i += 2)
        {
            char tmp = chars[i];
            chars[i] = chars[i - 1];
            chars[i - 1] = tmp;
        }
        StringBuilder sb = new StringBuilder(chars.Length);
        sb.Append(chars);
        return sb.ToString();
    }

    /// <summary>
    /// Reads two hex digits at a time into a byte array boxed as object, so "0aFF" gives {0x0A,
    /// 0xFF}. An odd trailing digit is ignored.
    /// </summary>
    private static object HexToBytes(string hex)
    {
        ArrayList bytes = new ArrayList();
        for (int i = 1; i < hex.Length; i += 2)
        {
            bytes.Add(byte.Parse(hex.Substring(i - 1, 2), NumberStyles.AllowHexSpecifier));
        }
        return bytes.ToArray(typeof(byte));
    }

    /// <summary>
    /// Sets one attribute on the entry from its text form. A group-list property makes the object a
    /// member of each listed group. Names not on the allowed list and constructed attributes are
    /// skipped. An id-valued property moves group membership. Everything else is converted by
    /// schema syntax. Apart from group membership, which commits on the group, changes stay
    /// uncommitted.
    /// </summary>
    private static void UpdateAttrValue(DirectoryEntry de, string propName, string value)
    {
        if (StringTable.bzt(638451873) == propName)
        {
            string[] groups = value.Split(';');
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i] = EllaVanLib.AD_Utils.UnescapeString(groups[i]);
            }
            Trace.TraceInformation(StringTable.bzt(638451888));
            foreach (string group in groups)
            {
                AddMemberToGroup(group, Convert.ToString(de.Properties[StringTable.bzt(638458506)].Value));
            }
            return;
        }

        // The allowed-attribute list is loaded with RefreshCache. Names not on it return silently
        // without any error.
        if (!de.Properties.Contains(StringTable.bzt(638451856)))
        {
            de.RefreshCache(new string[] { StringTable.bzt(638451856) });
            mAllowedAttributes = de.Properties[StringTable.bzt(638451856)];
        }

        bool isAllowed = false;
        if (mAllowedAttributes != null && mAllowedAttributes.Value != null)
        {
            object[] allowed = (object[])mAllowedAttributes.Value;
            for (int i = 0; i < allowed.Length; i++)
            {
                // Exact, case-sensitive match against the allowed names.
                if ((string)allowed[i] == propName)
                {
                    isAllowed = true;
                    break;
                }
            }
        }
        else
        {
            Trace.TraceInformation(StringTable.bzt(638451825));
        }
        if (!isAllowed)
        {
            return;
        }

        string objectDN = (string)de.Properties[StringTable.bzt(638458506)].Value;
        string domainName = GetDomainFromDN(objectDN);
        // mSchema.Name is a DN, so the same domain extraction applies. A different domain loads
        // that forest's schema.
        if (mSchema == null || domainName != GetDomainFromDN(mSchema.Name))
        {
            Domain domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
            mSchema = domain.Forest.Schema;
        }
        ActiveDirectorySchemaProperty schemaProperty = mSchema.FindProperty(propName);
        using (DirectoryEntry schemaEntry = schemaProperty.GetDirectoryEntry())
        {
            // A true flag means the attribute cannot be written, so it is skipped. Null or false
            // go on.
            bool? isConstructed = (bool?)schemaEntry.Properties[StringTable.bzt(638451720)].Value;
            if (isConstructed == true)
            {
                return;
            }
        }

        // When the id already matches, nothing is done. Otherwise all groups in the domain are
        // scanned by id: the object joins the target group and the property is set, and the
        // current group's DN is kept. With current 10 and target 20, the object joins group 20,
        // the property becomes 20, and the object is also added to group 10.
        if (StringTable.bzt(638451737) == propName)
        {
            de.RefreshCache(new string[] { StringTable.bzt(638452198) });
            int currentGroupId = (int)de.Properties[StringTable.bzt(638451737)].Value;
            if (currentGroupId == int.Parse(value))
            {
                return;
            }
            string previousGroupDN = string.Empty;
            // The domain's own DN, from the object DN's first domain component on.
            string domainDN = objectDN.Substring(objectDN.IndexOf(StringTable.bzt(638451927), StringComparison.Ordinal));
            using (DirectoryEntry domainEntry = GetDirectoryEntry(domainDN))
            using (DirectorySearcher searcher = new DirectorySearcher(domainEntry, StringTable.bzt(638452174), new string[] { StringTable.bzt(638458506), StringTable.bzt(638452198) }))
            using (SearchResultCollection groups = searcher.FindAll())
            {
                Trace.TraceInformation(StringTable.bzt(638452179));
                foreach (SearchResult group in groups)
                {
                    int groupId = (int)group.Properties[StringTable.bzt(638452198)][0];
                    if (groupId == int.Parse(value))
                    {
                        string groupDN = (string)group.Properties[StringTable.bzt(638458506)][0];
                        AddMemberToGroup(groupDN, Convert.ToString(de.Properties[StringTable.bzt(638458506)].Value));
                        SetPropertyValue(de, propName, value, schemaProperty.IsSingleValued);
                    }
                    else if (groupId == currentGroupId)
                    {
                        previousGroupDN = (string)group.Properties[StringTable.bzt(638458506)][0];
                    }
                }
            }
            Trace.TraceInformation(StringTable.bzt(638452147));
            AddMemberToGroup(previousGroupDN, Convert.ToString(de.Properties[StringTable.bzt(638458506)].Value));
            return;
        }

        if (StringTable.bzt(638452748) == propName)
        {
            // For this property, any value other than one specific value is replaced by a fixed
            // value.
            if (string.Compare(value, StringTable.bzt(638452344), StringComparison.OrdinalIgnoreCase) != 0)
            {
                value = StringTable.bzt(638452115);
            }
        }

        string newValue = string.Empty;
        switch (schemaProperty.Syntax)
        {
            // This syntax is rejected with an exception, which becomes a failed result for the
            // caller.
            case ActiveDirectorySyntax.AccessPointDN:
                Trace.TraceInformation(StringTable.bzt(638452068) + propName);
                throw new Exception(StringTable.bzt(638452024));
            case ActiveDirectorySyntax.Bool:
                // Bool values are uppercased, so "true" becomes "TRUE".
                newValue = value.ToUpper();
                SetPropertyValue(de, propName, newValue, schemaProperty.IsSingleValued);
                break;
            case ActiveDirectorySyntax.CaseExactString:
            case ActiveDirectorySyntax.CaseIgnoreString:
            case ActiveDirectorySyntax.NumericString:
            case ActiveDirectorySyntax.DirectoryString:
            case ActiveDirectorySyntax.Int:
            case ActiveDirectorySyntax.Int64:
            case ActiveDirectorySyntax.Oid:
            case ActiveDirectorySyntax.DN:
            case ActiveDirectorySyntax.Enumeration:
            case ActiveDirectorySyntax.IA5String:
            case ActiveDirectorySyntax.PrintableString:
            case ActiveDirectorySyntax.ORName:
            case ActiveDirectorySyntax.PresentationAddress:
                SetPropertyValue(de, propName, value, schemaProperty.IsSingleValued);
                break;
            case ActiveDirectorySyntax.OctetString:
            case ActiveDirectorySyntax.Sid:
            case ActiveDirectorySyntax.ReplicaLink:
                // Each hex string is pair-swapped before parsing, so "A0" is read as 0x0A.
                // Multi-valued attributes are cleared and refilled in reverse list order.
                if (schemaProperty.IsSingleValued)
                {
                    newValue = SwapCharPairs(value);
                    de.Properties[propName].Value = HexToBytes(newValue);
                }
                else
                {
                    string[] binaryValues = value.Split(';');
                    de.Properties[propName].Clear();
                    for (int i = binaryValues.Length - 1; i >= 0; i--)
                    {
                        newValue = SwapCharPairs(binaryValues[i]);
                        de.Properties[propName].Add(HexToBytes(newValue));
                    }
                }
                break;
            // Each item is unescaped and split on a separator. Only the last piece is
            // pair-swapped, then the pieces are joined again and built with the 'B' prefix.
            case ActiveDirectorySyntax.DNWithBinary:
                string[] parts = value.Split(';');
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = EllaVanLib.AD_Utils.UnescapeString(parts[i]);
                }
                for (int i = 0; i < parts.Length; i++)
                {
                    string[] pieces = parts[i].Split(new string[] { StringTable.bzt(638455522) }, StringSplitOptions.None);
                    pieces[pieces.Length - 1] = SwapCharPairs(pieces[pieces.Length - 1]);
                    parts[i] = string.Join(StringTable.bzt(638455522), pieces);
                }
                newValue = BuildDNWithValue(string.Join(StringTable.bzt(638458072), parts), 'B');
                SetPropertyValue(de, propName, newValue, schemaProperty.IsSingleValued);
                break;
            case ActiveDirectorySyntax.DNWithString:
                newValue = BuildDNWithValue(value, 'S');
                SetPropertyValue(de, propName, newValue, schemaProperty.IsSingleValued);
                break;
            case ActiveDirectorySyntax.GeneralizedTime:
            case ActiveDirectorySyntax.UtcTime:
                if (schemaProperty.IsSingleValued)
                {
                    // Multi-valued times are added only when missing; existing times that are not
                    // in the list are kept.
                    de.Properties[propName].Value = ADSnapshot.ParseDateTime(value);
                }
                else
                {
                    string[] timeValues = value.Split(';');
                    for (int i = timeValues.Length - 1; i >= 0; i--)
                    {
                        DateTime time = ADSnapshot.ParseDateTime(timeValues[i]);
                        if (!de.Properties[propName].Contains(time))
                        {
                            de.Properties[propName].Add(time);
                        }
                    }
                }
                break;
            // '=' becomes ':' and '*' becomes ';' to form SDDL, so "O=BA" becomes "O:BA". One
            // property name goes through ObjectSecurity and the rest are written as binary through
            // an invoked setter.
            case ActiveDirectorySyntax.SecurityDescriptor:
                string sddl = value;
                sddl = sddl.Replace('=', ':');
                sddl = sddl.Replace('*', ';');
                if (string.Compare(propName, StringTable.bzt(638455536), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    de.ObjectSecurity.SetSecurityDescriptorSddlForm(sddl, AccessControlSections.All);
                }
                else
                {
                    ActiveDirectorySecurity security = new ActiveDirectorySecurity();
                    security.SetSecurityDescriptorSddlForm(sddl, AccessControlSections.All);
                    byte[] binaryForm = security.GetSecurityDescriptorBinaryForm();
                    de.Invoke(StringTable.bzt(638452995), new object[] { propName, binaryForm });
                }
                break;
            // Any syntax not listed throws, so the caller records a failed property.
            default:
                Trace.TraceInformation(StringTable.bzt(638455515) + propName);
                throw new Exception(StringTable.bzt(638455434));
        }
    }

    /// <summary>
    /// For each ';' item it writes the prefix, the length of the text after the last ':', that
    /// text, then a span starting at the first ':' whose length is the first '|' index minus 2. For
    /// "a:b|c:ff" that gives the prefix, 2, ff, then ":". Items are joined with a separator but
    /// none follows the last.
    /// </summary>
    private static string BuildDNWithValue(string value, char prefix)
    {
        string[] items = value.Split(';');
        string result = string.Empty;
        for (int i = 0; i < items.Length; i++)
        {
            result = string.Concat(result, prefix.ToString(), StringTable.bzt(638455407));
            int dataStart = items[i].LastIndexOf(':') + 1;
            string data = items[i].Substring(dataStart);
            result = result + data.Length.ToString() + StringTable.bzt(638455407) + data;
            int colon = items[i].IndexOf(':');
            int length = items[i].IndexOf('|') - 2;
            result += items[i].Substring(colon, length);
            if (i + 1 != items.Length)
            {
                result += StringTable.bzt(638458072);
            }
        }
        return result;
    }

    /// <summary>
    /// Logs the property name, the new and original new values, and the old and full old values
    /// under the given action label.
    /// </summary>
    private static void TraceChangeDetails(ADChangeDetails details, string action)
    {
        Trace.TraceInformation(StringTable.bzt(638455399) + action);
        Trace.TraceInformation(string.Concat(new string[]
        {
            StringTable.bzt(638455417), details.strPropName_Full, Environment.NewLine,
            StringTable.bzt(638455391), details.strNewVal, Environment.NewLine,
            StringTable.bzt(638455391), details.strNewValOrigin, Environment.NewLine,
            StringTable.bzt(638455379), details.strOldVal, Environment.NewLine,
            StringTable.bzt(638455379), details.strOldVal_Full
        }));
    }

    /// <summary>
    /// Entry point used by the modify rollback, with reporting on.
    /// </summary>
    private static void ApplyChange(DirectoryEntry de, EllaVanLib.DataBase.AD.ADChangeElem change, int phase)
    {
        ApplyChangeDetails(de, change, true, phase);
    }

    /// <summary>
    /// Applies one phase to every detail of a change, marking each as handled through bDeleted so
    /// later phases skip it. Each detail is committed on its own. A failure is reported and sets
    /// needReload, so the next detail starts from an entry re-read by GUID instead of one holding
    /// the failed change.
    /// </summary>
    private static void ApplyChangeDetails(DirectoryEntry de, EllaVanLib.DataBase.AD.ADChangeElem change, bool bReport, int phase)
    {
        try
        {
            if (mAttributeMapper == null)
            {
                mAttributeMapper = new AttributeMapper();
            }
        }
        catch (Exception e)
        {
            Trace.TraceInformation(e.Message);
        }

        bool needReload = false;
        foreach (ADChangeDetails detail in change.arrDetails)
        {
            try
            {
                if (phase == 1)
                {
                    Trace.TraceInformation(StringTable.bzt(638455334) + detail.strPropName_Full);
                }
                // The reload searches only under the domain root.
                if (needReload)
                {
                    SearchResult found;
                    using (DirectoryEntry root = GetDomainRootEntry())
                    using (DirectorySearcher searcher = new DirectorySearcher(root, @"(&(objectClass=*)(objectGUID=" + GuidToBinaryString(change.strObjectGuid) + "))"))
                    {
                        found = searcher.FindOne();
                    }
                    de = found.GetDirectoryEntry();
                    needReload = false;
                }

                // Phase 1 writes the mapped companion attribute through a recursive call with
                // reporting off, clears properties whose old value was empty, and renames the
                // object when this detail is the naming property.
                if (phase == 1 && !detail.bDeleted)
                {
                    if (mAttributeMapper != null && mAttributeMapper.IsMapped(detail.strPropName_Full))
                    {
                        TraceChangeDetails(detail, StringTable.bzt(638455350));
                        detail.bDeleted = false;
                        ADChangeDetails mappedDetail = new ADChangeDetails(detail);
                        mappedDetail.strPropName_Full = mAttributeMapper.GetMappedAttribute(detail.strPropName_Full);
                        EllaVanLib.DataBase.AD.ADChangeElem mappedChange = new EllaVanLib.DataBase.AD.ADChangeElem();
                        mappedChange.arrDetails.Add(mappedDetail);
                        ApplyChangeDetails(de, mappedChange, false, phase);
                    }
                    if (detail.bOldEmpty)
                    {
                        TraceChangeDetails(detail, StringTable.bzt(638455322));
                        detail.bDeleted = true;
                        de.Properties[detail.strPropName_Full].Value = null;
                    }
                    else if (detail.strPropName_Full == StringTable.bzt(638455786))
                    {
                        TraceChangeDetails(detail, StringTable.bzt(638455805));
                        detail.bDeleted = true;
                        // The RDN prefix depends on the object type and is joined to the full old
                        // value.
                        string rdnPrefix = StringTable.bzt(638459332) == change.strObjectType ? StringTable.bzt(638455765) : StringTable.bzt(638455772);
                        de.Rename(rdnPrefix + StringTable.bzt(638455726) + detail.strOldVal_Full);
                    }
                }

                // Phase 2 moves the object only when old and new values differ.
                if (phase == 2 && !detail.bDeleted && detail.strPropName_Full == StringTable.bzt(638455718))
                {
                    if (detail.strOldVal != detail.strNewVal)
                    {
                        TraceChangeDetails(detail, StringTable.bzt(638455730));
                        detail.bDeleted = true;
                        string oldPath = detail.strOldVal_Full;
                        // The parent is the text after the first comma, so "CN=a,OU=b,DC=c" gives
                        // "OU=b,DC=c".
                        string parentDN = oldPath.Substring(oldPath.IndexOf(',') + 1);
                        using (DirectoryEntry newParent = GetDirectoryEntry(parentDN))
                        {
                            de.MoveTo(newParent);
                        }
                    }
                }

                // Phase 3 writes every detail not yet handled back to its old value.
                if (phase == 3 && !detail.bDeleted)
                {
                    TraceChangeDetails(detail, StringTable.bzt(638455657));
                    detail.bDeleted = true;
                    string oldValue = detail.strOldVal_Full;
                    if (string.Compare(detail.strPropName_Full, StringTable.bzt(638453238), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // For membership, the old origin value is preferred, then the new origin
                        // value, then the full old value.
                        if (!string.IsNullOrEmpty(detail.strOldValOrigin))
                        {
                            oldValue = detail.strOldValOrigin;
                        }
                        else if (!string.IsNullOrEmpty(detail.strNewValOrigin))
                        {
                            oldValue = detail.strNewValOrigin;
                        }
                    }
                    UpdateAttrValue(de, detail.strPropName_Full, oldValue);
                }

                // Runs after every detail, even when no phase applied to it.
                de.CommitChanges();
                // The recursive mapped call passes false here, so mapped companions never report
                // success; failures are still reported in the catch.
                if (bReport && bFinalPhase)
                {
                    mAuditSession.ReportPropertyResult(change, detail, true, string.Empty);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(StringTable.bzt(638455677), detail.strPropName_Full, detail.strOldVal_Full, e.Message, e.StackTrace);
                mAuditSession.ReportPropertyResult(change, detail, false, e.Message);
                needReload = true;
            }
        }
    }

    /// <summary>
    /// Sorts one object type before all others, then orders by backslash count in the path, fewer
    /// first. ArrayList.Sort is not stable, so ties may come out in any order.
    /// </summary>
    private sealed class PathDepthComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            EllaVanLib.DataBase.AD.ADChangeElem first = (EllaVanLib.DataBase.AD.ADChangeElem)x;
            EllaVanLib.DataBase.AD.ADChangeElem second = (EllaVanLib.DataBase.AD.ADChangeElem)y;
            int firstDepth = CountOccurrences(@"\", first.strObjectPath);
            int secondDepth = CountOccurrences(@"\", second.strObjectPath);
            bool firstIsContainer = first.strObjectType.Equals(StringTable.bzt(638459332), StringComparison.OrdinalIgnoreCase);
            bool secondIsContainer = second.strObjectType.Equals(StringTable.bzt(638459332), StringComparison.OrdinalIgnoreCase);
            if (firstIsContainer != secondIsContainer)
            {
                return firstIsContainer ? -1 : 1;
            }
            return firstDepth.CompareTo(secondDepth);
        }

        private int CountOccurrences(string pattern, string text)
        {
            int count = 0;
            // Each search restarts one character after the last match, so "a\b\c" counts 2.
            for (int index = text.IndexOf(pattern, 0); index != -1; index = text.IndexOf(pattern, index + 1))
            {
                count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Used for additions, then reversed, and for deletions without reversing, so deletions are
    /// restored shallowest first with the singled-out type last.
    /// </summary>
    private sealed class ObjectTypeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            EllaVanLib.DataBase.AD.ADChangeElem first = (EllaVanLib.DataBase.AD.ADChangeElem)x;
            EllaVanLib.DataBase.AD.ADChangeElem second = (EllaVanLib.DataBase.AD.ADChangeElem)y;
            int firstDepth = CountOccurrences(@"\", first.strObjectPath);
            int secondDepth = CountOccurrences(@"\", second.strObjectPath);
            // The singled-out type sorts after all others, and shallower paths come first within
            // each group.
            bool firstIsLast = first.strObjectType.Equals(StringTable.bzt(638459309), StringComparison.OrdinalIgnoreCase);
            bool secondIsLast = second.strObjectType.Equals(StringTable.bzt(638459309), StringComparison.OrdinalIgnoreCase);
            if (firstIsLast != secondIsLast)
            {
                return firstIsLast ? 1 : -1;
            }
            return firstDepth.CompareTo(secondDepth);
        }

        private int CountOccurrences(string pattern, string text)
        {
            int count = 0;
            for (int index = text.IndexOf(pattern, 0); index != -1; index = text.IndexOf(pattern, index + 1))
            {
                count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Shape of every rollback callback: the change, whether it succeeded, and an error message
    /// that is empty on success.
    /// </summary>
    public delegate void ChangeCallback(EllaVanLib.DataBase.AD.ADChangeElem change, bool success, string errorMessage);
}
