/*
 * Matches AD changes (an ADChanges holding ADChangeElem entries, each with ADChangeDetails) to AAL
 * cmdlet events, and copies the winning event's caller and originating server into the change's
 * who/where hashtables. ProcessChanges first indexes every event in a dictionary under lowercased
 * keys built from object path, cmdlet, property and space-sorted old/new values. It then rebuilds
 * the same kinds of keys from the AD side for each change still pending attribution, and collects
 * the events stored under the first keys that hit. From those candidates, the event with the
 * smallest change-time-minus-run-time is attached and removed from the unreferenced list that
 * GetEvents exposes. The constructor must run first so that exclusions are loaded and the key maps
 * exist. ChangeEventProcessor holds a back-reference to this object and receives the exclusion
 * hits and flagged changes at the end.
 */
using ADCRLib.Exchange2010;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

public sealed class AdChangeEventReporter
{
    /// <summary>
    /// May be null; ProcessChanges then only traces and does no matching.
    /// </summary>
    private readonly ADChanges _adchanges;
    private readonly string _DomainName;
    /// <summary>
    /// The full event list as passed in. ProcessChanges iterates it, while matching removes events
    /// only from _unreferencedEvents, so this list is never shortened during the loop.
    /// </summary>
    private readonly List<AALResult._Event> _EventsList;
    private readonly AALToADPropertiesProcessor _oAALPropProcessor;
    /// <summary>
    /// Maps a lowercased "cmdlet.property" key to a source string. GetValuePairs searches that
    /// string for markers to decide whether values are used raw, DN-resolved, or both.
    /// </summary>
    private readonly Dictionary<string, string> _Setting_UniqueProps_SourceMap_List;
    /// <summary>
    /// Built with a reference to this reporter; its exclusions are loaded in the constructor before
    /// ProcessChanges queries IsObjectExcluded or IsPropertyExcluded.
    /// </summary>
    private readonly ChangeEventProcessor _ADCRChangeDetailsProcessor;
    /// <summary>
    /// Starts as a copy of every event and shrinks as RemoveEvent takes out the events that were
    /// matched to a change.
    /// </summary>
    private readonly List<AALResult._Event> _unreferencedEvents;

    /// <summary>
    /// aalEvents must not be null, because the List copy constructor throws on null. When
    /// oAALPropProcessor is null, a new processor is built for DomainName so that the later mapper
    /// lookups always have a source.
    /// </summary>
    public AdChangeEventReporter(ADChanges adchanges, List<AALResult._Event> aalEvents, string DomainName, AALToADPropertiesProcessor oAALPropProcessor)
    {
        Trace.TraceInformation("ADCRChangeDataCollector created.");
        this._DomainName = DomainName;
        this._adchanges = adchanges;
        if (this._adchanges == null)
        {
            Trace.TraceInformation("     No AD Changes for  this object.");
        }
        // Both traces log whether the argument was null, not the field, so they print the same
        // value.
        Trace.TraceInformation((oAALPropProcessor == null).ToString());
        if (oAALPropProcessor == null)
        {
            this._oAALPropProcessor = new AALToADPropertiesProcessor(DomainName);
        }
        else
        {
            this._oAALPropProcessor = oAALPropProcessor;
        }
        Trace.TraceInformation((oAALPropProcessor == null).ToString());
        // The prefix map is read once here and reused by every GetValuePairs call.
        this._Setting_UniqueProps_SourceMap_List = this._oAALPropProcessor.GetListOfAALPropsPrefixesFromADAndAALMapper();
        Trace.TraceInformation("     _Setting_UniqueProps_SourceMap_List.Count = " + this._Setting_UniqueProps_SourceMap_List.Count);
        this._EventsList = aalEvents;
        this._ADCRChangeDetailsProcessor = new ChangeEventProcessor(this, DomainName);
        this._ADCRChangeDetailsProcessor.LoadExclusions();
        // This is a separate copy so that removing matched events does not change the _EventsList
        // that ProcessChanges enumerates.
        this._unreferencedEvents = new List<AALResult._Event>(aalEvents);
    }

    /// <summary>
    /// Returns the object given to the constructor, which may be null.
    /// </summary>
    public ADChanges GetAdChanges()
    {
        return this._adchanges;
    }

    /// <summary>
    /// ReadOnlyCollection wraps the live list rather than copying it, so later RemoveEvent calls
    /// show through the returned collection.
    /// </summary>
    public ReadOnlyCollection<AALResult._Event> GetEvents()
    {
        return new ReadOnlyCollection<AALResult._Event>(this._unreferencedEvents);
    }

    /// <summary>
    /// Removes the first equal element and does nothing if the event was already removed, so
    /// matching the same event twice is harmless.
    /// </summary>
    public void RemoveEvent(AALResult._Event eventToMark)
    {
        this._unreferencedEvents.Remove(eventToMark);
    }

    /// <summary>
    /// Runs in two phases, and only when changes and events both exist. It first indexes every
    /// event by lookup key, then walks changes that still need attribution and matches them against
    /// that index. Exclusion hits and flagged changes go to ChangeEventProcessor.ProcessEvents
    /// last.
    /// </summary>
    public void ProcessChanges()
    {
        Trace.TraceInformation("ProcessAnnotateElements started");
        if (this._adchanges == null)
        {
            Trace.TraceInformation("     No AD Changes for the object.");
        }
        else if (this._adchanges.changes.Count == 0)
        {
            Trace.TraceInformation("     No change elements defined.");
        }
        else if (this._EventsList.Count == 0)
        {
            Trace.TraceInformation("     No events from Exchange - skipped.");
        }
        else
        {
            Trace.TraceInformation(" Processed events: " + this._EventsList.Count);
            // Collects events that hit an exclusion rule, mapped to the property names that hit.
            // An empty string marks a cmdlet-level exclusion.
            Dictionary<AALResult._Event, List<string>> ReferencedEvents = new Dictionary<AALResult._Event, List<string>>();
            // Index from lowercased key to every event stored under it. An event can appear under
            // many keys, and more than once under the same key.
            Dictionary<string, List<AALResult._Event>> dicEventsByADEventPath = new Dictionary<string, List<AALResult._Event>>();
            Trace.TraceInformation("dicEventsByADEventPath - Count: " + dicEventsByADEventPath.Count);
            // Both maps are keyed in lower case, so the lookups below lowercase the cmdlet and
            // property before testing.
            Dictionary<string, int> SetofAALUniqueObjects = this._oAALPropProcessor.GetListOfAALObjectsFromADAndAALMapper();
            Trace.TraceInformation("SetofAALUniqueObjects.Count: " + SetofAALUniqueObjects.Count);
            Dictionary<string, int> dicAALObjProps = this._oAALPropProcessor.GetListOfAALPropsFromADAndAALMapper();
            Trace.TraceInformation("listOfUniqueAALProps.Count: " + dicAALObjProps.Count);
            foreach (AALResult._Event aalEvent in this._EventsList)
            {
                string ADObjectPath = aalEvent.ObjectModified;
                // When the modified object is given as a name rather than a path, it is converted
                // first so that keys line up with the AD object paths used in phase two.
                if (aalEvent.FormatMO(true) == FormatModifiedObject.Name)
                {
                    ADObjectPath = aalEvent.ConvertAALObjectNameToADCRPath();
                }
                // Excluded events are still indexed by the code below; the exclusion only adds
                // them to ReferencedEvents.
                if (this._ADCRChangeDetailsProcessor.IsObjectExcluded(aalEvent.Cmdlet))
                {
                    if (!ReferencedEvents.ContainsKey(aalEvent))
                    {
                        ReferencedEvents.Add(aalEvent, new List<string>());
                    }
                    ReferencedEvents[aalEvent].Add(string.Empty);
                    Trace.TraceInformation("Action Cmdlet: " + aalEvent.Cmdlet);
                }
                // Remove- and Disable- cmdlets, except the two distribution-group ones, are keyed
                // as whole-object deletions. The two listed Disable- cmdlets fall through to
                // property indexing, which is how the Disable-DistributionGroup ManagedBy branch
                // below can be reached.
                if (((aalEvent.Cmdlet.StartsWith("Remove-") || aalEvent.Cmdlet.StartsWith("Disable-")) && (aalEvent.Cmdlet != "Disable-DistributionGroup")) && (aalEvent.Cmdlet != "Disable-DistributionGroupMember"))
                {
                    if (SetofAALUniqueObjects.ContainsKey(aalEvent.Cmdlet.ToLower()))
                    {
                        string strChangeType = this.GetChangeTypeFromCmdlet(aalEvent.Cmdlet);
                        // Produces "path|changetype|cmdlet" in lower case.
                        // ProcessAnnotateCreateDeleteChanges looks up exactly this shape, using
                        // the change's own ChangeType name and a mapped property in the last slot.
                        string strKey = (ADObjectPath + "|" + strChangeType + "|" + aalEvent.Cmdlet).ToLower();
                        Trace.TraceInformation("dicEventsByADEventPath += key: " + strKey);
                        if (!dicEventsByADEventPath.ContainsKey(strKey))
                        {
                            dicEventsByADEventPath[strKey] = new List<AALResult._Event>();
                        }
                        dicEventsByADEventPath[strKey].Add(aalEvent);
                    }
                }
                else
                {
                    // Non-deletion cmdlets are indexed per modified property and then per cmdlet
                    // parameter.
                    foreach (AALResult._Event._ModifiedProperties._Property oProperty in aalEvent.ModifiedProperties.Properties)
                    {
                        string strPropName = oProperty.Name;
                        string strCmdletProp = aalEvent.Cmdlet + "." + strPropName;
                        if (this._ADCRChangeDetailsProcessor.IsPropertyExcluded(aalEvent.Cmdlet, strPropName))
                        {
                            if (!ReferencedEvents.ContainsKey(aalEvent))
                            {
                                ReferencedEvents.Add(aalEvent, new List<string>());
                            }
                            ReferencedEvents[aalEvent].Add(strPropName);
                            Trace.TraceInformation("Action Cmdlet: " + strCmdletProp);
                        }
                        // Only properties the mapper knows about as "cmdlet.property" are indexed;
                        // everything else is ignored for matching.
                        if (dicAALObjProps.ContainsKey(aalEvent.Cmdlet.ToLower() + "." + strPropName.ToLower()))
                        {
                            // Skips a property when both values are empty, or when they differ
                            // only by surrounding whitespace. For example, old " A" and new "A "
                            // trim to the same text and are skipped.
                            if (((oProperty.NewValue.Length != 0) || (oProperty.OldValue.Length != 0)) && (oProperty.NewValue.Trim() != oProperty.OldValue.Trim()))
                            {
                                string strOldProp = oProperty.OldValue;
                                string strNewProp = oProperty.NewValue;
                                // Three entries are made: the raw values, the resolved values, and
                                // a bare key without values. The bare key is what the value-less
                                // fallback lookups (tries 2 and 3) in ProcessAnnotateModifyChanges
                                // find.
                                this.UpdateDictionaryOfEvents(dicEventsByADEventPath, aalEvent, strPropName, strOldProp, strNewProp, ADObjectPath, "ORIGINAL CHANGE ELEMENT", false);
                                this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strPropName, strOldProp, strNewProp, ADObjectPath, "ORIGINAL CHANGE ELEMENT");
                                this.UpdateDictionaryOfEvents(dicEventsByADEventPath, aalEvent, strPropName, string.Empty, string.Empty, ADObjectPath, "ORIGINAL", false);
                                // ManagedBy lists are reduced to their differences before
                                // resolving. For example, old "a b c" and new "b c d" become old
                                // "a" and new "d".
                                if ((aalEvent.Cmdlet == "Set-DistributionGroup") && (strPropName == "ManagedBy"))
                                {
                                    strOldProp = oProperty.OldValue;
                                    strNewProp = oProperty.NewValue;
                                    this.ReplaceDuplicates(ref strOldProp, ref strNewProp);
                                    this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strPropName, strOldProp, strNewProp, ADObjectPath, string.Empty);
                                }
                                else if ((aalEvent.Cmdlet == "Disable-DistributionGroup") && (strPropName == "ManagedBy"))
                                {
                                    strOldProp = oProperty.OldValue;
                                    strNewProp = oProperty.NewValue;
                                    this.ReplaceDuplicates(ref strOldProp, ref strNewProp);
                                    strNewProp = string.Empty;
                                    strOldProp = UserAliasResolver.ResolveNt4Aliases(strOldProp, aalEvent);
                                    this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strPropName, strOldProp, strNewProp, ADObjectPath, string.Empty);
                                }
                                else if ((aalEvent.Cmdlet == "New-DistributionGroup") && (strPropName == "ManagedBy"))
                                {
                                    strNewProp = oProperty.NewValue;
                                    string[] strNewDNs = UserAliasResolver.SplitAddresses(strNewProp);
                                    foreach (string strNewDN in strNewDNs)
                                    {
                                        this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strPropName, string.Empty, strNewDN, ADObjectPath, string.Empty);
                                    }
                                    strOldProp = oProperty.OldValue;
                                    string[] strOldDNs = UserAliasResolver.SplitAddresses(strOldProp);
                                    foreach (string strOldDN in strOldDNs)
                                    {
                                        this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strPropName, strOldDN, string.Empty, ADObjectPath, "New- section");
                                        strOldProp = UserAliasResolver.ResolveNt4Aliases(strOldDN, aalEvent);
                                        this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strPropName, strOldProp, string.Empty, ADObjectPath, string.Empty);
                                    }
                                }
                            }
                        }
                    }
                    foreach (AALResult._Event._CmdletParameters._Parameter oParam in aalEvent.CmdletParameters.Parameters)
                    {
                        string strParamName = oParam.Name;
                        string strCmdletParam = aalEvent.Cmdlet + "." + strParamName;
                        // Member additions come from parameters, not modified properties. The new
                        // value is the group path, a separator and the parameter value, and the
                        // old value is empty.
                        if ((strCmdletParam == "New-DistributionGroupMember.Member") || (strCmdletParam == "Add-DistributionGroupMember.Member"))
                        {
                            string strOldVal = string.Empty;
                            string strNewVal = ADObjectPath;
                            if (strParamName == "Name")
                            {
                                strNewVal = strNewVal + StringTable.bzt(638495567);
                            }
                            else
                            {
                                strNewVal = strNewVal + StringTable.bzt(638495582);
                            }
                            strNewVal = strNewVal + oParam.Value;
                            this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strParamName, strOldVal, strNewVal, ADObjectPath, StringTable.bzt(638495531));
                            this.UpdateDictionaryOfEvents(dicEventsByADEventPath, aalEvent, strParamName, string.Empty, string.Empty, ADObjectPath, "PARAM-Section ADD", false);
                            // Skips the removal check below, since an addition parameter cannot
                            // also match it.
                            continue;
                        }
                        if (strCmdletParam == "Remove-DistributionGroupMember.Member")
                        {
                            string strNewVal = string.Empty;
                            // The removed member is resolved from an NT4-style alias so that it
                            // can match the DN stored on the AD side.
                            string strDN = UserAliasResolver.ResolveNt4Aliases(oParam.Value, aalEvent);
                            string strOldVal = ADObjectPath + StringTable.bzt(638495582) + strDN;
                            this.UpdateDictionaryOfEventsResolved(dicEventsByADEventPath, aalEvent, strParamName, strOldVal, strNewVal, ADObjectPath, StringTable.bzt(638494923));
                            this.UpdateDictionaryOfEvents(dicEventsByADEventPath, aalEvent, strParamName, string.Empty, string.Empty, ADObjectPath, "PARAM-Section Remove", false);
                        }
                    }
                }
            }
            // Despite its name, this collects AD change elements, namely those the processor
            // reports as having non-event details. They are passed to ProcessEvents along with the
            // exclusion hits.
            List<ADChangeElem> AALEventsToRemove = new List<ADChangeElem>();
            foreach (ADChangeElem change in this._adchanges.changes)
            {
                // Only changes with no known who, or with a who key ending in "$", are matched.
                // Changes already attributed to a named caller are left alone.
                if (this.HasPendingWhoChanges(change))
                {
                    if (this._ADCRChangeDetailsProcessor.HasNonEventDetails(change))
                    {
                        AALEventsToRemove.Add(change);
                    }
                    this.ProcessAnnotateElement(change, dicEventsByADEventPath);
                }
            }
            this._ADCRChangeDetailsProcessor.ProcessEvents(ReferencedEvents, AALEventsToRemove);
        }
    }

    /// <summary>
    /// Maps a cmdlet to a ChangeType name by prefix, with a third fixed string as the fallback. The
    /// result only helps a lookup if, once lowercased, it equals the change's ctChangeType name
    /// used by the create/delete keys.
    /// </summary>
    private string GetChangeTypeFromCmdlet(string strCmdlet)
    {
        if (strCmdlet.StartsWith(StringTable.bzt(638494850)))
        {
            return ChangeType.Deleted.ToString();
        }
        if (strCmdlet.StartsWith(StringTable.bzt(638494871)))
        {
            return ChangeType.Added.ToString();
        }
        return StringTable.bzt(638469835);
    }

    /// <summary>
    /// Same as UpdateDictionaryOfEvents with value resolution switched on.
    /// </summary>
    private void UpdateDictionaryOfEventsResolved(Dictionary<string, List<AALResult._Event>> dicEventsByADEventPath, AALResult._Event oEvent, string strPropName, string strOldVal, string strNewVal, string strObjectPath, string strTag)
    {
        this.UpdateDictionaryOfEvents(dicEventsByADEventPath, oEvent, strPropName, strOldVal, strNewVal, strObjectPath, strTag, true);
    }

    /// <summary>
    /// With at least one non-empty value, stores the event under "path.cmdlet.prop" plus a
    /// separator, the sorted old value, another separator and the sorted new value, once per value
    /// pair. With both values empty, it uses just "path.cmdlet.prop". Resolution may yield zero
    /// pairs, in which case the raw pair is used so that the event is still indexed.
    /// </summary>
    private void UpdateDictionaryOfEvents(Dictionary<string, List<AALResult._Event>> dicEventsByADEventPath, AALResult._Event oEvent, string strPropName, string strOldVal, string strNewVal, string strObjectPath, string strTag, bool bResolveValues)
    {
        string strCmdletProp = oEvent.Cmdlet + "." + strPropName;
        string strKey;
        if ((strOldVal.Length != 0) || (strNewVal.Length != 0))
        {
            List<ChangeValuePair> valuePairs = new List<ChangeValuePair>();
            if (bResolveValues)
            {
                valuePairs = this.GetValuePairs(oEvent, strCmdletProp, strOldVal, strNewVal);
            }
            if (valuePairs.Count == 0)
            {
                valuePairs.Add(new ChangeValuePair(strOldVal, strNewVal));
            }
            foreach (ChangeValuePair pair in valuePairs)
            {
                // Sorting space-separated tokens makes the key independent of value order.
                // PreOperation sorts the AD-side values the same way, so "b a" and "a b" produce
                // the same key.
                string strOld = this.SortString(pair.Before);
                string strNew = this.SortString(pair.After);
                strKey = strObjectPath + "." + strCmdletProp + StringTable.bzt(638455726) + strOld + StringTable.bzt(638494825) + strNew;
                this.AddEventToDictionary(strKey, dicEventsByADEventPath, oEvent, strTag);
            }
        }
        else
        {
            strKey = strObjectPath + "." + strCmdletProp;
            this.AddEventToDictionary(strKey, dicEventsByADEventPath, oEvent, strTag);
        }
    }

    /// <summary>
    /// Keys are lowercased here, so every lookup must lowercase its key too. The same event may be
    /// appended to a key's list more than once. strTag is used only in the trace line.
    /// </summary>
    private void AddEventToDictionary(string strKey, Dictionary<string, List<AALResult._Event>> dicEventsByADEventPath, AALResult._Event oEvent, string strTag)
    {
        strKey = strKey.ToLower();
        Trace.TraceInformation(strTag + StringTable.bzt(638494819) + strKey);
        if (!dicEventsByADEventPath.ContainsKey(strKey))
        {
            dicEventsByADEventPath[strKey] = new List<AALResult._Event>();
        }
        dicEventsByADEventPath[strKey].Add(oEvent);
    }

    /// <summary>
    /// Returns zero, one or two pairs. There are none when the "cmdlet.property" has no source
    /// mapping, a raw pair when the source contains the first marker, and a DN-resolved pair when
    /// it contains the second. An empty result makes the caller fall back to the raw values.
    /// </summary>
    private List<ChangeValuePair> GetValuePairs(AALResult._Event oEvent, string strCmdletProp, string strOldVal, string strNewVal)
    {
        List<ChangeValuePair> valuePairs = new List<ChangeValuePair>();
        if (!this._Setting_UniqueProps_SourceMap_List.ContainsKey(strCmdletProp.ToLower()))
        {
            Trace.TraceInformation(StringTable.bzt(638494795) + strCmdletProp);
            return valuePairs;
        }
        string strSource = this._Setting_UniqueProps_SourceMap_List[strCmdletProp.ToLower()].ToLower();
        if (strSource.Contains(StringTable.bzt(638494773)))
        {
            valuePairs.Add(new ChangeValuePair(strOldVal, strNewVal));
        }
        if (strSource.Contains(StringTable.bzt(638494731).ToLower()))
        {
            if (strOldVal.Length > 0)
            {
                // Only non-empty values are resolved, so an empty side stays empty and keeps its
                // place in the key.
                strOldVal = UserAliasResolver.ResolveDnAliases(strOldVal, oEvent);
            }
            if (strNewVal.Length > 0)
            {
                strNewVal = UserAliasResolver.ResolveDnAliases(strNewVal, oEvent);
            }
            valuePairs.Add(new ChangeValuePair(strOldVal, strNewVal));
        }
        if (valuePairs.Count == 0)
        {
            Trace.TraceInformation(StringTable.bzt(638494744));
        }
        return valuePairs;
    }

    /// <summary>
    /// Added and deleted objects are matched as whole objects; every other change type is matched
    /// per detail.
    /// </summary>
    private void ProcessAnnotateElement(ADChangeElem oADChange, Dictionary<string, List<AALResult._Event>> dicEventsByADEventPath)
    {
        if ((oADChange.ctChangeType == ChangeType.Deleted) || (oADChange.ctChangeType == ChangeType.Added))
        {
            this.ProcessAnnotateCreateDeleteChanges(oADChange, dicEventsByADEventPath);
        }
        else
        {
            this.ProcessAnnotateModifyChanges(oADChange, dicEventsByADEventPath);
        }
    }

    /// <summary>
    /// Unmapped object types are only traced. For mapped types, each mapped property is tried until
    /// one key hits, and the best event among the hits is attached to the change.
    /// </summary>
    private void ProcessAnnotateCreateDeleteChanges(ADChangeElem oADChange, Dictionary<string, List<AALResult._Event>> dicEventsByADEventPath)
    {
        string strLastWho = string.Empty;
        Trace.TraceInformation("         Processing Create or Delete  change");
        if (!this.IsMappedObjectType(oADChange.strObjectType))
        {
            // Hashtable enumeration order is unspecified, so the "last" caller traced here is
            // whichever key happens to enumerate last.
            foreach (string who in oADChange.hWhoChanged.Keys)
            {
                strLastWho = who;
            }
            Trace.TraceWarning("             This change-type($objectClass) does not need any annotation objectClass = {0}. objectPath= {1}. WhoChanged= {2}.", new object[] { oADChange.strObjectType, oADChange.strObjectPath, strLastWho });
            Trace.TraceInformation("         Processing Create or Delete  change Completed.");
        }
        else
        {
            Dictionary<ADChangeElem, List<AALResult._Event>> AALEventsOnADChanges = new Dictionary<ADChangeElem, List<AALResult._Event>>();
            // Rechecked here because the caller's check ran before earlier changes may have been
            // attributed.
            if (this.HasPendingWhoChanges(oADChange))
            {
                this.TraceChangeKey(oADChange, null);
                string ADObjType = oADChange.strObjectType;
                List<string> propsToBeAnnotated = this._oAALPropProcessor.MapADAndAALProps(ADObjType);
                AALEventsOnADChanges[oADChange] = new List<AALResult._Event>();
                string strDN_MapFromAALList = string.Empty;
                foreach (string ADObjProp in propsToBeAnnotated)
                {
                    bool isMapped = false;
                    // Try 0 uses the "path|changetype|prop" shape indexed for Remove-/Disable-
                    // cmdlets. Try 1 uses the new path with "." and is only attempted when the
                    // object was renamed or moved.
                    for (int i = 0; i < 2; i++)
                    {
                        string strEvKeyADChanges = string.Empty;
                        if (i == 0)
                        {
                            strEvKeyADChanges = string.Concat(new object[] { AD_Utils.UnescapeString(oADChange.strObjectPath), "|", oADChange.ctChangeType.ToString(), "|", ADObjProp });
                            strEvKeyADChanges = strEvKeyADChanges.ToLower();
                            // Keeps every key tried so that the failure warning below can list
                            // them.
                            strDN_MapFromAALList = strDN_MapFromAALList + "\t" + i + "\t" + strEvKeyADChanges + System.Environment.NewLine;
                        }
                        else if ((i == 1) && (oADChange.strObjectPath_New != oADChange.strObjectPath))
                        {
                            strEvKeyADChanges = AD_Utils.UnescapeString(oADChange.strObjectPath_New) + "." + ADObjProp;
                            strEvKeyADChanges = strEvKeyADChanges.ToLower();
                            strDN_MapFromAALList = strDN_MapFromAALList + "\t" + i + "\t" + strEvKeyADChanges + System.Environment.NewLine;
                        }
                        if ((strEvKeyADChanges.Length > 0) && dicEventsByADEventPath.ContainsKey(strEvKeyADChanges))
                        {
                            AALEventsOnADChanges[oADChange].AddRange(dicEventsByADEventPath[strEvKeyADChanges]);
                            Trace.TraceWarning(StringTable.bzt(638495037), new object[] { strEvKeyADChanges, i });
                            isMapped = true;
                            break;
                        }
                    }
                    // Stops at the first property whose key hit, so later properties are never
                    // tried once events are found.
                    if (isMapped)
                    {
                        break;
                    }
                }
                if (propsToBeAnnotated.Count == 0)
                {
                    Trace.TraceWarning("Failded to map AD-AAL native property propsToBeAnnotated for= {0}", new object[] { ADObjType });
                }
                else if (AALEventsOnADChanges[oADChange].Count == 0)
                {
                    Trace.TraceWarning("Failded to map _EventsList for  propsToBeAnnotated=  {0}", new object[] { strDN_MapFromAALList });
                }
                // Picks the candidate closest in time to the change, keeps only that one, marks
                // the change as referenced and removes the event from the unreferenced list.
                AALResult._Event eventFromEvent = this.SearchForTheBestEvent(AALEventsOnADChanges, oADChange);
                if (eventFromEvent != null)
                {
                    AALEventsOnADChanges[oADChange].Clear();
                    AALEventsOnADChanges[oADChange].Add(eventFromEvent);
                    oADChange.bIsReferencedToAAL = true;
                    this.TraceMatch(oADChange, null, eventFromEvent);
                    this.RemoveEvent(eventFromEvent);
                }
                AALResult._Event eventResult = null;
                // After the reduction above the list holds at most one event, so index 0 is either
                // the winner or nothing.
                if (AALEventsOnADChanges[oADChange].Count > 0)
                {
                    eventResult = AALEventsOnADChanges[oADChange][0];
                }
                if (eventResult != null)
                {
                    this.AttachEventToElem(oADChange, eventResult);
                }
                else
                {
                    Trace.TraceInformation("                        !!!!!  NO references to the Exchange event");
                }
                Trace.TraceInformation("         Processing Create or Delete  change Completed.");
            }
        }
    }

    /// <summary>
    /// For each detail that came from AD (not from an event) and still lacks a named who, builds
    /// candidate keys from the mapped properties and its values, picks the closest event and
    /// attaches it. The whole change is then merged from its details.
    /// </summary>
    private void ProcessAnnotateModifyChanges(ADChangeElem oADChange, Dictionary<string, List<AALResult._Event>> dicEventsByADEventPath)
    {
        Trace.TraceInformation("         Processing Modify change");
        Dictionary<ADChangeDetails, List<AALResult._Event>> AALEventsByADChangesDetails = new Dictionary<ADChangeDetails, List<AALResult._Event>>();
        Trace.TraceInformation("             oADChange.arrDetails.Count: " + oADChange.arrDetails.Count);
        foreach (ADChangeDetails oChangeDetails in oADChange.arrDetails)
        {
            if (!oChangeDetails.bFromEvent && (this.HasPendingDetailWho(oChangeDetails) && !(oChangeDetails.strPropName_Full.ToLower() == "proxyAddresses")))
            {
                string ADObjTypeWithProp = oADChange.strObjectType + "." + oChangeDetails.strPropName_Full;
                // Unmapped "type.property" combinations are only traced; their details get no
                // event.
                if (!this.IsMappedProperty(ADObjTypeWithProp))
                {
                    string strLastWho = string.Empty;
                    foreach (string who in oADChange.hWhoChanged.Keys)
                    {
                        strLastWho = who;
                    }
                    Trace.TraceWarning(StringTable.bzt(638506511), new object[] { oADChange.strObjectType, oADChange.strObjectPath, strLastWho, ADObjTypeWithProp });
                }
                else
                {
                    this.TraceChangeKey(oADChange, oChangeDetails);
                    List<string> propsToBeAnnotated = this._oAALPropProcessor.MapADAndAALProps(ADObjTypeWithProp);
                    AALEventsByADChangesDetails[oChangeDetails] = new List<AALResult._Event>();
                    string strDN_MapFromAALList = string.Empty;
                    foreach (string ADObjProp in propsToBeAnnotated)
                    {
                        List<ChangeValuePair> objectsToFind = new List<ChangeValuePair>();
                        // Returns the mapped property with any "[prefix]" stripped, and fills
                        // objectsToFind with the old/new pairs to search for.
                        string strEventKey = this.ConstructKeyForEventFromAD(oADChange, oChangeDetails, ADObjProp, ref objectsToFind);
                        foreach (ChangeValuePair pair in objectsToFind)
                        {
                            string strOldVal = pair.Before;
                            string strNewVal = pair.After;
                            bool isMapped = false;
                            // Tries keys from most to least specific: new path with values, old
                            // path with values, new path alone, old path alone. The old-path tries
                            // run only when the path changed. A hit ends the search for this
                            // property, but later properties still run and can add more
                            // candidates.
                            for (int i = 0; i < 4; i++)
                            {
                                string strEvKeyADChanges = string.Empty;
                                if (i == 0)
                                {
                                    // Must equal a key made by UpdateDictionaryOfEvents, so
                                    // strEventKey has to take the same form as the
                                    // "cmdlet.property" part there, with values sorted and
                                    // separated the same way.
                                    strEvKeyADChanges = AD_Utils.UnescapeString(oADChange.strObjectPath_New) + "." + strEventKey + StringTable.bzt(638455726) + strOldVal + StringTable.bzt(638494825) + strNewVal;
                                    strEvKeyADChanges = strEvKeyADChanges.ToLower();
                                    strDN_MapFromAALList = strDN_MapFromAALList + "\t" + i + "\t" + strEvKeyADChanges + System.Environment.NewLine;
                                }
                                else if ((i == 1) && (oADChange.strObjectPath_New != oADChange.strObjectPath))
                                {
                                    strEvKeyADChanges = AD_Utils.UnescapeString(oADChange.strObjectPath) + "." + strEventKey + StringTable.bzt(638455726) + strOldVal + StringTable.bzt(638494825) + strNewVal;
                                    strEvKeyADChanges = strEvKeyADChanges.ToLower();
                                    strDN_MapFromAALList = strDN_MapFromAALList + "\t" + i + "\t" + strEvKeyADChanges + System.Environment.NewLine;
                                }
                                else if (i == 2)
                                {
                                    strEvKeyADChanges = AD_Utils.UnescapeString(oADChange.strObjectPath_New) + "." + strEventKey;
                                    strEvKeyADChanges = strEvKeyADChanges.ToLower();
                                    strDN_MapFromAALList = strDN_MapFromAALList + "\t" + i + "\t" + strEvKeyADChanges + System.Environment.NewLine;
                                }
                                else if ((i == 3) && (oADChange.strObjectPath_New != oADChange.strObjectPath))
                                {
                                    strEvKeyADChanges = AD_Utils.UnescapeString(oADChange.strObjectPath) + "." + strEventKey;
                                    strEvKeyADChanges = strEvKeyADChanges.ToLower();
                                    strDN_MapFromAALList = strDN_MapFromAALList + "\t" + i + "\t" + strEvKeyADChanges + System.Environment.NewLine;
                                }
                                if ((strEvKeyADChanges.Length > 0) && dicEventsByADEventPath.ContainsKey(strEvKeyADChanges))
                                {
                                    AALEventsByADChangesDetails[oChangeDetails].AddRange(dicEventsByADEventPath[strEvKeyADChanges]);
                                    Trace.TraceWarning("             Found event for=\"{0}\" AD.key=\"{1}\" it= {2}", new object[] { ADObjTypeWithProp, strEvKeyADChanges, i });
                                    isMapped = true;
                                    break;
                                }
                            }
                            if (isMapped)
                            {
                                break;
                            }
                        }
                    }
                    // Member values are cut to 20 characters so that large group lists do not
                    // flood the trace.
                    if (propsToBeAnnotated.Count == 0)
                    {
                        string strNewValOrigin = AD_Utils.UnescapeString(oChangeDetails.strNewValOrigin);
                        string strNewVal = AD_Utils.UnescapeString(oChangeDetails.strNewVal);
                        if (oChangeDetails.strPropName_Full == "member")
                        {
                            strNewValOrigin = StringTable.bzt(638506806) + this.TruncateValue(strNewValOrigin);
                            strNewVal = StringTable.bzt(638506806) + this.TruncateValue(strNewVal);
                        }
                        Trace.TraceWarning("Failed to map AD-AAL native property propsToBeAnnotated--form AAL for=Cmdlet:{0}.AAL_Prop:{1}; but found in AD", new object[] { ADObjTypeWithProp, strNewValOrigin, strNewVal });
                    }
                    else if (AALEventsByADChangesDetails[oChangeDetails].Count == 0)
                    {
                        Trace.TraceWarning(StringTable.bzt(638506222), new object[] { ADObjTypeWithProp, strDN_MapFromAALList });
                    }
                    // Same selection as for create/delete, but per detail. Several details may be
                    // matched to different events within one change.
                    AALResult._Event eventToProcess = this.SearchForTheBestEvent(AALEventsByADChangesDetails, oChangeDetails);
                    if (eventToProcess != null)
                    {
                        AALEventsByADChangesDetails[oChangeDetails].Clear();
                        AALEventsByADChangesDetails[oChangeDetails].Add(eventToProcess);
                        oADChange.bIsReferencedToAAL = true;
                        this.TraceMatch(oADChange, oChangeDetails, eventToProcess);
                        this.RemoveEvent(eventToProcess);
                    }
                }
            }
        }
        // Each detail's list now holds zero or one event. Details with one get that event's caller
        // and server attached.
        AALResult._Event eventResult = null;
        foreach (KeyValuePair<ADChangeDetails, List<AALResult._Event>> de in AALEventsByADChangesDetails)
        {
            ADChangeDetails changeDetails = de.Key;
            eventResult = null;
            if (de.Value.Count > 0)
            {
                eventResult = de.Value[0];
            }
            if (eventResult != null)
            {
                this.AttachEventToDetails(changeDetails, eventResult);
            }
        }
        // The flag is set when a detail got an event, or if it was already set on the change. Only
        // then is the parent's who/where rebuilt from its details.
        if (oADChange.bIsReferencedToAAL)
        {
            this.MergeChangeElem(oADChange);
        }
        else
        {
            Trace.TraceInformation("     Change doesn't have any references to Exchange events.");
        }
        Trace.TraceInformation("         Processing Modify change Completed.");
    }

    /// <summary>
    /// Chooses which stored AD values to use and turns them into search pairs. By default it uses
    /// the full old value and the origin new value. For three specific "type.property" combinations
    /// it switches to the short strOldVal/strNewVal, except when the property is legacyexchangedn.
    /// </summary>
    private string ConstructKeyForEventFromAD(ADChangeElem oADChange, ADChangeDetails oADChangeDet, string strADObjProp, ref List<ChangeValuePair> objectsToFind)
    {
        string strObj = (oADChange.strObjectType + "." + oADChangeDet.strPropName_Full).ToLower();
        string oldVal = oADChangeDet.strOldVal_Full;
        string newVal = oADChangeDet.strNewValOrigin;
        if ((strObj == StringTable.bzt(638506055)) || ((strObj == "remote mailbox.user") && (oADChangeDet.strPropName.ToLower() != "legacyexchangedn")) || ((strObj == "mailbox.user") && (oADChangeDet.strPropName.ToLower() != "legacyexchangedn")))
        {
            oldVal = oADChangeDet.strOldVal;
            newVal = oADChangeDet.strNewVal;
        }
        string strTrimmedADObjProp = strADObjProp.ToLower();
        string strPrefix = string.Empty;
        // A mapped property such as "[abc]set-x.y" yields prefix "abc" and returns "set-x.y".
        // Without a closing "]" the prefix stays empty and the "[" is kept.
        if (strTrimmedADObjProp.StartsWith("["))
        {
            int j = strTrimmedADObjProp.IndexOf(']');
            if (j > -1)
            {
                strPrefix = strTrimmedADObjProp.Substring(1, j - 1).ToLower();
                strTrimmedADObjProp = strTrimmedADObjProp.Substring(j + 1);
            }
        }
        // Group membership is searched per member. Values are first rewritten through
        // ReturnSecurityChangesObject, then each split entry is cut before its first "(" and
        // trimmed. For example, "CN=Bob (x)" becomes "CN=Bob" and gives the pair ("",
        // "<path>.members.CN=Bob").
        if (oADChangeDet.strPropName_Full == "member")
        {
            Trace.TraceInformation("             Group member operation detected: " + strObj);
            oldVal = oADChangeDet.strOldVal_Full;
            newVal = oADChangeDet.strNewValOrigin;
            ADChangeSecure oADChangeSecure = new ADChangeSecure();
            oADChangeSecure.ReturnSecurityChangesObject(null, this._DomainName, oADChangeDet.strOldVal_Full, oADChangeDet.strNewValOrigin, ref oldVal, ref newVal, ChangeSecurityFor.Unknown, false);
            foreach (string strDN in UserAliasResolver.SplitAddresses(newVal))
            {
                int iPos = strDN.IndexOf('(');
                if (iPos == -1)
                {
                    iPos = strDN.Length;
                }
                string strCN = AD_Utils.UnescapeString(oADChange.strObjectPath) + ".members." + strDN.Substring(0, iPos).Trim();
                objectsToFind.Add(new ChangeValuePair(string.Empty, strCN));
                Trace.TraceInformation("                 New.ToFind += Key: " + strCN);
            }
            foreach (string strDN in UserAliasResolver.SplitAddresses(oldVal))
            {
                int iPos = strDN.IndexOf('(');
                if (iPos == -1)
                {
                    iPos = strDN.Length;
                }
                string strCN = AD_Utils.UnescapeString(oADChange.strObjectPath) + ".members." + strDN.Substring(0, iPos).Trim();
                objectsToFind.Add(new ChangeValuePair(strCN, string.Empty));
                Trace.TraceInformation("                 Old.ToFind += Key: " + strCN);
            }
        }
        else
        {
            // Non-member values are normalized by the prefix rule and searched as one pair.
            this.PreOperation(strPrefix, ref oldVal, ref newVal);
            objectsToFind.Add(new ChangeValuePair(oldVal, newVal));
            // proxyAddresses also gets one pair per added and per removed address, after the
            // addresses common to both sides are dropped. A single-address change can then match
            // even when the whole-list key does not.
            if (oADChangeDet.strPropName_Full == "proxyAddresses")
            {
                oldVal = oADChangeDet.strOldVal;
                newVal = oADChangeDet.strNewVal;
                this.ReplaceDuplicates(ref oldVal, ref newVal);
                string[] strNewAddresses = UserAliasResolver.SplitAddresses(newVal);
                for (int i = 0; i < strNewAddresses.Length; i++)
                {
                    string strNewAddress = strNewAddresses[i];
                    string strOldValues = oldVal;
                    // A copy of oldVal is passed so that oldVal itself stays intact for the
                    // removed-address loop below.
                    this.PreOperation(strPrefix, ref strOldValues, ref strNewAddress);
                    objectsToFind.Add(new ChangeValuePair(string.Empty, strNewAddress));
                }
                foreach (string strAddress in UserAliasResolver.SplitAddresses(oldVal))
                {
                    string strOldAddress = strAddress;
                    // newVal is passed by reference here, so each call rewrites it. It is no
                    // longer used for keys after this point.
                    this.PreOperation(strPrefix, ref strOldAddress, ref newVal);
                    objectsToFind.Add(new ChangeValuePair(strOldAddress, string.Empty));
                }
            }
        }
        return strTrimmedADObjProp;
    }

    /// <summary>
    /// Removes tokens found on both sides, one-for-one. Old "a a b" with new "a c" becomes old "a
    /// b" and new "c". Values are split on single spaces with empty tokens dropped, and rejoined
    /// with single spaces.
    /// </summary>
    private void ReplaceDuplicates(ref string strOldVal, ref string strNewVal)
    {
        string[] strOldValues = strOldVal.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        List<string> newOldValues = new List<string>(strOldValues);
        string[] strNewValues = strNewVal.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        List<string> newNewValues = new List<string>(strNewValues);
        for (int i = newNewValues.Count - 1; i >= 0; i--)
        {
            for (int j = newOldValues.Count - 1; j >= 0; j--)
            {
                if (newNewValues[i] == newOldValues[j])
                {
                    newNewValues.RemoveAt(i);
                    newOldValues.RemoveAt(j);
                    break;
                }
            }
        }
        strOldVal = string.Join(" ", newOldValues.ToArray());
        strNewVal = string.Join(" ", newNewValues.ToArray());
    }

    /// <summary>
    /// The first prefix branch that matches rewrites the values; later branches are not tested.
    /// Afterwards, "$null" becomes empty, other values are unescaped, and both sides are
    /// token-sorted so that they line up with the event-side keys.
    /// </summary>
    private void PreOperation(string strPrefix, ref string oldVal, ref string newVal)
    {
        if (strPrefix.Length > 0)
        {
            if (strPrefix.Contains(StringTable.bzt(638506400).ToLower()))
            {
                // In this branch an empty or "$null" value becomes the placeholder "[--]".
                if (!((oldVal.Length != 0) && (oldVal != "$null")))
                {
                    oldVal = "[--]";
                }
                if (!((newVal.Length != 0) && (newVal != "$null")))
                {
                    newVal = "[--]";
                }
            }
            else if (strPrefix.Contains(StringTable.bzt(638506375).ToLower()))
            {
                if (oldVal.Length > 0)
                {
                    // Compares with bool's text "True". So "True" gives "true" and anything else,
                    // such as "yes", gives "false". Empty values are left empty.
                    oldVal = (oldVal == true.ToString()).ToString().ToLower();
                }
                if (newVal.Length > 0)
                {
                    newVal = (newVal == true.ToString()).ToString().ToLower();
                }
            }
            else if (strPrefix.Contains(StringTable.bzt(638506389).ToLower()))
            {
                if (oldVal.Length > 0)
                {
                    // The inverse of the branch above: "True" gives "false" and any other
                    // non-empty value gives "true".
                    oldVal = (oldVal != true.ToString()).ToString().ToLower();
                }
                if (newVal.Length > 0)
                {
                    newVal = (newVal != true.ToString()).ToString().ToLower();
                }
            }
            else if (strPrefix.Contains(StringTable.bzt(638506340).ToLower()))
            {
                // This and the branches below replace both values with fixed markers whatever the
                // input, so matching depends only on the event side having stored the same
                // markers.
                oldVal = "[isEmptyCheck.OldVal]";
                newVal = "[--]";
            }
            else if (strPrefix.Contains(StringTable.bzt(638506245).ToLower()))
            {
                oldVal = StringTable.bzt(638505705);
                newVal = "[--]";
            }
            else if (strPrefix.Contains(StringTable.bzt(638505679).ToLower()))
            {
                oldVal = "!!!isChangedBy.OldVal";
                newVal = "!!!isChangedBy.NewVal";
            }
            else if (strPrefix.Contains(StringTable.bzt(638505651).ToLower()))
            {
                oldVal = "!!!isChangedByList.OldVal";
                newVal = "!!!isChangedBy.NewVal";
            }
        }
        oldVal = (oldVal == "$null") ? string.Empty : AD_Utils.UnescapeString(oldVal);
        newVal = (newVal == "$null") ? string.Empty : AD_Utils.UnescapeString(newVal);
        oldVal = this.SortString(oldVal);
        newVal = this.SortString(newVal);
    }

    /// <summary>
    /// Splits on single spaces, keeping empty tokens, and sorts with the default string comparer.
    /// "b a" becomes "a b", "" stays "", and "b  a" gives ["b","","a"], which sorts to " a b".
    /// </summary>
    private string SortString(string strValue)
    {
        string[] strArray = strValue.Split(new string[] { " " }, StringSplitOptions.None);
        Array.Sort<string>(strArray);
        return string.Join(" ", strArray);
    }

    /// <summary>
    /// Keeps the event with the smallest change time minus run time. For a change at 10:00 with
    /// events at 09:58 and 09:59, the differences are 2 and 1 minutes, so 09:59 wins. An event at
    /// 10:01 gives -1 minute and would beat both. Ties keep the earlier candidate. Returns null for
    /// an empty list, and the dictionary must already contain the key.
    /// </summary>
    private AALResult._Event SearchForTheBestEvent(Dictionary<ADChangeElem, List<AALResult._Event>> AALEventsOnADChanges, ADChangeElem oADChanges)
    {
        AALResult._Event eventResult = null;
        foreach (AALResult._Event e in AALEventsOnADChanges[oADChanges])
        {
            if (eventResult == null)
            {
                eventResult = e;
                continue;
            }
            // Convert.ToDateTime parses the stored text. ToUniversalTime then treats a result of
            // unspecified kind as local time.
            DateTime dateUtc = Convert.ToDateTime(e.RunDateUTC).ToUniversalTime();
            DateTime dateUtcBest = Convert.ToDateTime(eventResult.RunDateUTC).ToUniversalTime();
            DateTime adChangeData = this.GetDateFromADChange(oADChanges);
            if (adChangeData.Subtract(dateUtc) < adChangeData.Subtract(dateUtcBest))
            {
                eventResult = e;
            }
        }
        return eventResult;
    }

    /// <summary>
    /// Same selection as the overload above, using the detail's own time.
    /// </summary>
    private AALResult._Event SearchForTheBestEvent(Dictionary<ADChangeDetails, List<AALResult._Event>> dicAALEventsOnADChanges, ADChangeDetails oADChangeDetInfo)
    {
        AALResult._Event eventResult = null;
        foreach (AALResult._Event e in dicAALEventsOnADChanges[oADChangeDetInfo])
        {
            if (eventResult == null)
            {
                eventResult = e;
                continue;
            }
            DateTime dateUtc = Convert.ToDateTime(e.RunDateUTC).ToUniversalTime();
            DateTime dateUtcBest = Convert.ToDateTime(eventResult.RunDateUTC).ToUniversalTime();
            DateTime adChangeDateData = this.GetDateFromADChange(oADChangeDetInfo);
            if (adChangeDateData.Subtract(dateUtc) < adChangeDateData.Subtract(dateUtcBest))
            {
                eventResult = e;
            }
        }
        return eventResult;
    }

    /// <summary>
    /// Only writes a trace line describing the change, and the detail when one is given.
    /// </summary>
    private void TraceChangeKey(ADChangeElem oADChange, ADChangeDetails oADChangeDet)
    {
        string strKey = AD_Utils.UnescapeString(oADChange.strObjectPath) + StringTable.bzt(638505916) + oADChange.strObjectType + StringTable.bzt(638470982);
        if (oADChangeDet != null)
        {
            Trace.TraceInformation(StringTable.bzt(638505869) + oADChangeDet.strPropName);
            strKey = strKey + "." + this.DescribeDetails(oADChangeDet);
        }
        Trace.TraceInformation(StringTable.bzt(638505832) + strKey.ToLower());
    }

    /// <summary>
    /// Builds a diagnostic description of a detail. Member values are cut to 20 characters. If
    /// unescaping throws, the exception message is added and the raw values are used instead.
    /// </summary>
    private string DescribeDetails(ADChangeDetails oADChangeDet)
    {
        string strResult = oADChangeDet.strPropName_Full;
        try
        {
            if (oADChangeDet.strPropName_Full != "member")
            {
                strResult = strResult + StringTable.bzt(638455726) + AD_Utils.UnescapeString(oADChangeDet.strOldVal) + StringTable.bzt(638494825) + AD_Utils.UnescapeString(oADChangeDet.strNewVal) + StringTable.bzt(638505845) + AD_Utils.UnescapeString(oADChangeDet.strOldVal_Full) + StringTable.bzt(638494825) + AD_Utils.UnescapeString(oADChangeDet.strNewValOrigin) + StringTable.bzt(638505816);
            }
            else
            {
                strResult = strResult + StringTable.bzt(638505808) + this.TruncateValue(AD_Utils.UnescapeString(oADChangeDet.strOldVal)) + StringTable.bzt(638505737) + this.TruncateValue(AD_Utils.UnescapeString(oADChangeDet.strNewVal)) + StringTable.bzt(638505212) + this.TruncateValue(AD_Utils.UnescapeString(oADChangeDet.strOldVal_Full)) + StringTable.bzt(638505737) + this.TruncateValue(AD_Utils.UnescapeString(oADChangeDet.strNewValOrigin)) + StringTable.bzt(638505816);
            }
        }
        catch (Exception ex)
        {
            strResult = strResult + StringTable.bzt(638505120) + ex.Message + StringTable.bzt(638505092);
            if (oADChangeDet.strPropName_Full != "member")
            {
                strResult = strResult + StringTable.bzt(638455726) + oADChangeDet.strOldVal + StringTable.bzt(638494825) + oADChangeDet.strNewVal + StringTable.bzt(638505845) + oADChangeDet.strOldVal_Full + StringTable.bzt(638494825) + oADChangeDet.strNewValOrigin + StringTable.bzt(638505816);
            }
            else
            {
                strResult = strResult + StringTable.bzt(638505808) + oADChangeDet.strOldVal + StringTable.bzt(638505737) + oADChangeDet.strNewVal + StringTable.bzt(638505212) + oADChangeDet.strOldVal_Full + StringTable.bzt(638505737) + oADChangeDet.strNewValOrigin + StringTable.bzt(638505816);
            }
        }
        return strResult;
    }

    /// <summary>
    /// Returns at most the first 20 characters. A 25-character value gives its first 20, and a
    /// shorter value is returned whole.
    /// </summary>
    private string TruncateValue(string strValue)
    {
        int iLength = (strValue.Length < 20) ? strValue.Length : 20;
        return strValue.Substring(0, iLength);
    }

    /// <summary>
    /// Only writes trace lines for a matched change and its event.
    /// </summary>
    private void TraceMatch(ADChangeElem oADChange, ADChangeDetails oADChangeDet, AALResult._Event oEvent)
    {
        string strChangeInfo = AD_Utils.UnescapeString(oADChange.strObjectPath) + "." + oADChange.strObjectType;
        if (oADChangeDet != null)
        {
            strChangeInfo = strChangeInfo + "." + oADChangeDet.strPropName_Full + StringTable.bzt(638455726) + AD_Utils.UnescapeString(oADChangeDet.strOldVal_Full) + StringTable.bzt(638494825) + AD_Utils.UnescapeString(oADChangeDet.strNewValOrigin);
        }
        Trace.TraceInformation(StringTable.bzt(638505069) + strChangeInfo);
        string strEventInfo = oEvent.ObjectModified + "." + oEvent.Cmdlet + StringTable.bzt(638505955) + oEvent.RunDateUTC;
        Trace.TraceInformation(StringTable.bzt(638505024) + strEventInfo);
    }

    /// <summary>
    /// The same key set serves object types alone (here) and "type.property" (IsMappedProperty).
    /// The dictionary is fetched from the processor on every call.
    /// </summary>
    private bool IsMappedObjectType(string strObjectType)
    {
        Dictionary<string, int> dicADKeys = this._oAALPropProcessor.GetListOfADKeysFromADAndAALMapper();
        return dicADKeys.ContainsKey(strObjectType.ToLower());
    }

    private bool IsMappedProperty(string strObjectTypeWithProp)
    {
        Dictionary<string, int> dicADKeys = this._oAALPropProcessor.GetListOfADKeysFromADAndAALMapper();
        return dicADKeys.ContainsKey(strObjectTypeWithProp.ToLower());
    }

    private DateTime GetDateFromADChange(ADChangeElem oADChange)
    {
        return oADChange.when;
    }

    private DateTime GetDateFromADChange(ADChangeDetails oADChangeDetInfo)
    {
        return oADChangeDetInfo.when;
    }

    /// <summary>
    /// Replaces the change's who table with a copy that drops "$" keys and adds the event's caller
    /// with the change's time. It then adds the event's server under that caller in the where table
    /// and pushes the caller onto every detail. A null caller becomes an empty-string key.
    /// </summary>
    public void AttachEventToElem(ADChangeElem oADChange, AALResult._Event oBestEvent)
    {
        Hashtable hWho = this.GetWhoChanged(oADChange);
        string strWho = string.Empty + oBestEvent.Caller;
        hWho[strWho] = this.GetDateFromADChange(oADChange);
        if (hWho.Count > 0)
        {
            oADChange.hWhoChanged = hWho;
        }
        Hashtable hWhere = this.GetWhereChanged(oADChange);
        // Each caller maps to a list of servers; repeated attachments append to it, so duplicate
        // servers are possible.
        if (!hWhere.Contains(strWho))
        {
            hWhere[strWho] = new List<string>();
        }
        ((List<string>) hWhere[strWho]).Add(oBestEvent.OriginatingServer);
        oADChange.hWhereChanged = hWhere;
        Trace.TraceInformation("Winner Who={0}", new object[] { strWho });
        this.CleanHTableForADChange(oADChange, strWho);
    }

    /// <summary>
    /// For each detail, replaces who and where with copies without "$" keys, but only when entries
    /// remain. It then copies the parent's date for strWho, so detail and parent agree on the
    /// winner.
    /// </summary>
    private void CleanHTableForADChange(ADChangeElem change, string strWho)
    {
        foreach (ADChangeDetails whatDet in change.arrDetails)
        {
            Hashtable hWho = this.GetWhoChanged(whatDet);
            if (hWho.Count > 0)
            {
                whatDet.hWhoChanged = hWho;
            }
            Hashtable hWhere = this.GetWhereChanged(whatDet);
            if (hWhere.Count > 0)
            {
                whatDet.hWhereChanged = hWhere;
            }
            if ((strWho.Length > 0) && change.hWhoChanged.Contains(strWho))
            {
                whatDet.hWhoChanged[strWho] = change.hWhoChanged[strWho];
            }
        }
    }

    /// <summary>
    /// Same as AttachEventToElem for a single detail, without pushing anything further.
    /// </summary>
    public void AttachEventToDetails(ADChangeDetails oADChangeDetInfo, AALResult._Event oBestEvent)
    {
        Hashtable hWho = this.GetWhoChanged(oADChangeDetInfo);
        string strWho = string.Empty + oBestEvent.Caller;
        hWho[strWho] = this.GetDateFromADChange(oADChangeDetInfo);
        if (hWho.Count > 0)
        {
            oADChangeDetInfo.hWhoChanged = hWho;
        }
        Hashtable hWhere = this.GetWhereChanged(oADChangeDetInfo);
        if (!hWhere.Contains(strWho))
        {
            hWhere[strWho] = new List<string>();
        }
        ((List<string>) hWhere[strWho]).Add(oBestEvent.OriginatingServer);
        oADChangeDetInfo.hWhereChanged = hWhere;
    }

    /// <summary>
    /// Returns a new table without keys ending in "$". The original table is not changed, while
    /// values such as the server lists are shared with it.
    /// </summary>
    private Hashtable GetWhereChanged(ADChangeDetails oADChangeDetInfo)
    {
        Hashtable hResultInfo2 = new Hashtable();
        foreach (string strKey in oADChangeDetInfo.hWhereChanged.Keys)
        {
            if (!strKey.EndsWith("$"))
            {
                hResultInfo2[strKey] = oADChangeDetInfo.hWhereChanged[strKey];
            }
        }
        return hResultInfo2;
    }

    private Hashtable GetWhoChanged(ADChangeDetails oADChangeDetInfo)
    {
        Hashtable hResultInfo2 = new Hashtable();
        foreach (string strKey in oADChangeDetInfo.hWhoChanged.Keys)
        {
            if (!strKey.EndsWith("$"))
            {
                hResultInfo2[strKey] = oADChangeDetInfo.hWhoChanged[strKey];
            }
        }
        return hResultInfo2;
    }

    /// <summary>
    /// Rebuilds the parent's who/where as a union: first the parent's own non-"$" entries, then
    /// each detail's entries whose key is not yet present. Detail keys are taken as they are,
    /// unfiltered. Who values must be DateTime, or the cast throws.
    /// </summary>
    public void MergeChangeElem(ADChangeElem oADChanges)
    {
        string strObjInfo = AD_Utils.UnescapeString(oADChanges.strObjectPath) + "." + oADChanges.strObjectType;
        Trace.TraceInformation(StringTable.bzt(638505452), new object[] { strObjInfo });
        Hashtable hWho = this.GetWhoChanged(oADChanges);
        Hashtable hWhere = this.GetWhereChanged(oADChanges);
        foreach (ADChangeDetails oChangesInfo in oADChanges.arrDetails)
        {
            foreach (string strKey in oChangesInfo.hWhoChanged.Keys)
            {
                DateTime dtChgDateKey = (DateTime) oChangesInfo.hWhoChanged[strKey];
                if (!hWho.ContainsKey(strKey))
                {
                    hWho[strKey] = dtChgDateKey;
                    Trace.TraceInformation("WH details parent, key= {0} Date={1} Det.propname= {2} Det.pr.full= {3}", new object[] { strKey, dtChgDateKey.ToString(), oChangesInfo.strPropName, oChangesInfo.strPropName_Full });
                    continue;
                }
                Trace.TraceInformation("WH details parent, key= {0} Date={1} Det.propname= {2} Det.pr.full= {3}", new object[] { strKey, dtChgDateKey.ToString(), oChangesInfo.strPropName, oChangesInfo.strPropName_Full });
            }
        }
        foreach (ADChangeDetails oChangesInfo in oADChanges.arrDetails)
        {
            foreach (string strKey in oChangesInfo.hWhereChanged.Keys)
            {
                if (!hWhere.ContainsKey(strKey))
                {
                    hWhere[strKey] = oChangesInfo.hWhereChanged[strKey];
                }
            }
        }
        // The existing table is cleared before being replaced, so when the union is empty the
        // parent keeps its original, now empty, table.
        oADChanges.hWhoChanged.Clear();
        if (hWho.Count > 0)
        {
            oADChanges.hWhoChanged = hWho;
        }
        oADChanges.hWhereChanged.Clear();
        if (hWhere.Count > 0)
        {
            oADChanges.hWhereChanged = hWhere;
        }
    }

    private Hashtable GetWhereChanged(ADChangeElem oADChanges)
    {
        Hashtable hResultInfo2 = new Hashtable();
        foreach (string strKey in oADChanges.hWhereChanged.Keys)
        {
            if (!strKey.EndsWith("$"))
            {
                hResultInfo2[strKey] = oADChanges.hWhereChanged[strKey];
            }
        }
        return hResultInfo2;
    }

    private Hashtable GetWhoChanged(ADChangeElem change)
    {
        Hashtable hResultInfo2 = new Hashtable();
        foreach (string strKey in change.hWhoChanged.Keys)
        {
            if (!strKey.EndsWith("$"))
            {
                hResultInfo2[strKey] = change.hWhoChanged[strKey];
            }
        }
        return hResultInfo2;
    }

    /// <summary>
    /// Returns true when the who table is empty or any key ends in "$". {"alice": t} gives false;
    /// {"HOST$": t} or {} gives true.
    /// </summary>
    public bool HasPendingWhoChanges(ADChangeElem oADChange)
    {
        bool bReturnValue = oADChange.hWhoChanged.Count == 0;
        foreach (string strKey in oADChange.hWhoChanged.Keys)
        {
            if (strKey.EndsWith("$"))
            {
                bReturnValue = true;
                break;
            }
        }
        return bReturnValue;
    }

    /// <summary>
    /// Same test as HasPendingWhoChanges, applied to a detail's who table.
    /// </summary>
    public bool HasPendingDetailWho(ADChangeDetails oADChange)
    {
        bool bReturnValue = oADChange.hWhoChanged.Count == 0;
        foreach (string strKey in oADChange.hWhoChanged.Keys)
        {
            if (strKey.EndsWith("$"))
            {
                bReturnValue = true;
                break;
            }
        }
        return bReturnValue;
    }

    /// <summary>
    /// An old/new value pair used both for event-side keys and for AD-side search values. The
    /// constructor overwrites the empty defaults with whatever is passed, including null.
    /// </summary>
    private sealed class ChangeValuePair
    {
        internal string Before = string.Empty;
        internal string After = string.Empty;

        internal ChangeValuePair(string before, string after)
        {
            this.Before = before;
            this.After = after;
        }
    }
}
