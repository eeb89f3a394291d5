/*
 * Matches audit events, each paired with a list of property names, against change replicas
 * collected from the directory, attaches each event to the replica or replica detail it explains,
 * and then removes the event from the reporter. LoadExclusions must run before IsObjectExcluded or
 * IsPropertyExcluded, because it creates the filter dictionary they read. ProcessEvents drives the
 * matching: an empty property name goes to the creation and deletion matcher, the name
 * "aals_other_sources" goes to the membership matcher, and any other name is matched by property
 * name plus old and new values. The AdChangeEventReporter passed to the constructor holds the full
 * change list and receives every attachment, merge and event removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;

using ADCRLib;
using ADCRLib.ADUtils;
using ADCRLib.EllaVanLists;
using ADCRLib.Exchange2010;
using ADCRLib.Exchange2010.CmdletProcessors.ProcessorFactories;
using ADCRLib.Exchange2010.CmdletProcessors;
using _Event = ADCRLib.Exchange2010.AALResult._Event;

internal sealed class ChangeEventProcessor
{
    private const string IgnoredEventsListName = "IGNORED_EVENTS_LIST";
    private const string RemovalCmdletPrefix = "REMOVAL_CMDLET_PREFIX";
    private const string CreationCmdletPrefix = "CREATION_CMDLET_PREFIX";
    /// <summary>
    /// Name of the modified property whose ';'-separated member lists ParseUserNameFromEvent
    /// compares to find the added or removed member.
    /// </summary>
    private const string MembersPropertyName = "MEMBERS_PROPERTY";

    /// <summary>
    /// Keys are "type|" for excluded object types and "default|prop" for properties excluded on any
    /// type; the values are empty strings and are never read. The field stays null until
    /// LoadExclusions runs.
    /// </summary>
    private Dictionary<string, string> dictFilters;
    private Dictionary<string, string> _DomainDict;
    private AdChangeEventReporter oBackEnd;
    private ADCmdletProcessorFactory factory;
    private ICmdletProcessor processor;

    /// <summary>
    /// The reporter is kept for all later lookups, attachments and event removals, and the cmdlet
    /// processor is obtained once for the given domain.
    /// </summary>
    public ChangeEventProcessor(AdChangeEventReporter wrapper, string domainName)
    {
        oBackEnd = wrapper;
        factory = new ADCmdletProcessorFactory();
        processor = factory.GetCmdletProcessor(domainName);
    }
    /// <summary>
    /// Функция возвращает true если указанная реплика должна быть проигнорирована
    /// </summary>
    /// <param name="objectType">Тип реплики</param>
    /// <returns>
    /// true или false
    /// </returns>
    public bool IsObjectExcluded(string objectType) { return IsPropertyExcluded(objectType, string.Empty); }
    /// <summary>
    /// Checks the exact "type|property" key first, then the property alone under "default|"; both
    /// keys are lower-cased, so the match ignores case. For example, ("User", "Mail") looks up
    /// "user|mail" and then "default|mail". With an empty property name, the first key becomes
    /// "user|", which is the form LoadExclusions writes for an ignored object type.
    /// </summary>
    public bool IsPropertyExcluded(string objectType, string propName)
    {
        if (dictFilters.ContainsKey(objectType.ToLower() + "|" + propName.ToLower()))
            return true;
        //Проверка свойства
        if (dictFilters.ContainsKey("default|" + propName.ToLower()))
            return true;
        return false;
    }
    /// <summary>
    /// Rebuilds both dictionaries on every call and then reads key/value pairs from the file
    /// resolved for IgnoredEventsListName. Any exception, including Dictionary.Add throwing on a
    /// repeated entry such as "user, User", silently ends loading and keeps the keys added up to
    /// that point.
    /// </summary>
    public void LoadExclusions()
    {
        TxtFileReader rdr = null;
        try
        {
            dictFilters = new Dictionary<string, string>(); //Filters : object type + prop name / object type / prop name *****************
            _DomainDict = new Dictionary<string, string>();
            rdr = new TxtFileReader(ADChangeBuilder.GetFilePathByExecModule(IgnoredEventsListName, null));
            System.Collections.Generic.Dictionary<string, string> keys = rdr.GetData(false);
            if (keys.ContainsKey("IgnoredObjectTypes"))
            {
                // The values are comma separated. Each entry is trimmed and lower-cased, so "User,
                // Group" yields the keys "user|" and "group|" that IsObjectExcluded asks for.
                string[] objectTypes = keys["IgnoredObjectTypes"].Split(new char[] { ',' });
                foreach (string type in objectTypes)
                    dictFilters.Add(type.ToLower().Trim() + "|", string.Empty);
            }
            if (keys.ContainsKey("IgnoredProperties"))
            {
                // Property entries get the "default|" prefix so they apply to every object type;
                // "Mail, Title" yields "default|mail" and "default|title".
                string[] properties = keys["IgnoredProperties"].Split(new char[] { ',' });
                foreach (string property in properties)
                    dictFilters.Add("default|" + property.ToLower().Trim(), string.Empty);
            }
        }
        catch (Exception)
        { return; }
    }

    /// <summary>
    /// Функция возвращает true для создания/удаления пользователя, группы или контакта, а также если у реплики есть свойства не из события
    /// </summary>
    public bool HasNonEventDetails(ADChangeElem oReplica)
    {
        string strType = oReplica.strObjectType.ToLower();
        // Creation or deletion of these three types counts whatever its details are; the type name
        // is lower-cased, so the comparison ignores case.
        bool bUserOrGroup = (oReplica.ctChangeType == ChangeType.Added || oReplica.ctChangeType == ChangeType.Deleted) && (strType == "user" || strType == "group" || strType == "contact");

        if (bUserOrGroup)
            return true;

        // Otherwise one detail not taken from the event log is enough, and a replica with no
        // details returns false.
        foreach (ADChangeDetails details in oReplica.arrDetails)
        {
            if (!details.bFromEvent) //если есть свойства, взятые не из eventlog, а через адсишки - значит реплика не из AAL события является
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns every replica whose object path equals the event's modified object, compared without
    /// case. A name the event reports in CN format is first converted to the replica path notation
    /// so that both sides compare alike. The result is an empty list, not null, when nothing
    /// matches.
    /// </summary>
    private List<ADChangeElem> FindReplicaByObjectPath(_Event _event, List<ADChangeElem> _listReplicas)
    {
        List<ADChangeElem> _resultListReplicas = new List<ADChangeElem>();   //список подходящих либо реплик для заполнения

        string strObjectPath = _event.ObjectModified;
        if (_event.FormatMO(true) == FormatModifiedObject.CN)
            strObjectPath = _event.ConvertAALObjectNameToADCRPath();

        strObjectPath = strObjectPath.ToLower();
        foreach (ADChangeElem oRep in _listReplicas)
            if (strObjectPath == oRep.strObjectPath.ToLower())
                _resultListReplicas.Add(oRep);

        return _resultListReplicas;
    }

    /// <summary>
    /// Copies the old and new values of the first modified property whose name matches without
    /// case, and returns true. When no property matches, it returns false and leaves both ref
    /// arguments unchanged, so callers keep their empty-string defaults.
    /// </summary>
    private bool ParsePropertyValues(_Event _event, string strPropertyName, ref string strOldValue, ref string strNewValue)
    {
        bool _bResult = false;
        foreach (_Event._ModifiedProperties._Property _prop in _event.ModifiedProperties.Properties)
        {
            if (_prop.Name.ToLower() == strPropertyName.ToLower())
            {
                strOldValue = _prop.OldValue;
                strNewValue = _prop.NewValue;

                _bResult = true;

                break;
            }
        }

        return _bResult;
    }

    public void ProcessEvents(Dictionary<_Event, List<string>> dictAALEvents, List<ADChangeElem> _presetRepsToCheck)
    {
        foreach (_Event _curAALEvent in dictAALEvents.Keys)
        {
            // Candidate replicas are looked up once per event and reused for every property name
            // listed for that event.
            List<ADChangeElem> listOfFoundReplicas = FindReplicaByObjectPath(_curAALEvent, _presetRepsToCheck);

            foreach (string _strPropertyName in dictAALEvents[_curAALEvent])
            {
                string strOldValue = string.Empty;
                string strNewValue = string.Empty;

                if (_strPropertyName.Length > 0)
                {
                    if (_strPropertyName.ToLower() == "aals_other_sources")
                    {
                        RemoveReplicasWithoutAdditionalInfo(_curAALEvent, _presetRepsToCheck);

                        continue;
                    }

                    // The return value is ignored: if the event lacks this property, both values
                    // stay empty, and only details of that name with empty old and new values can
                    // match.
                    ParsePropertyValues(_curAALEvent, _strPropertyName, ref strOldValue, ref strNewValue);
                }
                else
                {
                    AttachEventToCreatedOrDeletedReplica(_curAALEvent, _presetRepsToCheck);

                    continue;
                }

                // bMsgHasInfoFromExchange tells whether any replica matched; bReplicaMatched is
                // reset for each replica, so only the replicas with a matching detail are marked
                // and merged.
                bool bMsgHasInfoFromExchange = false;
                foreach (ADChangeElem _curFoundReplica in listOfFoundReplicas)
                {
                    bool bReplicaMatched = false;
                    // A detail matches only when name, old value and new value all agree; for
                    // example, a "title" change from "" to "Manager" pairs only with a detail that
                    // holds exactly those two values.
                    foreach (ADChangeDetails _cdd in _curFoundReplica.arrDetails)
                    {
                        if (_cdd.strPropName_Full.ToLower() == _strPropertyName.ToLower() &&
                            strOldValue == _cdd.strOldVal && strNewValue == _cdd.strNewVal)
                        {
                            oBackEnd.AttachEventToDetails(_cdd, _curAALEvent);
                            bMsgHasInfoFromExchange = bReplicaMatched = true;
                        }
                    }
                    if (bReplicaMatched)
                    {
                        _curFoundReplica.bIsReferencedToAAL = true;
                        oBackEnd.MergeChangeElem(_curFoundReplica);
                        continue;
                    }
                }
                // The removal happens inside the per-property loop, so an event with two matched
                // properties reaches RemoveEvent twice, and its remaining properties are still
                // processed afterwards.
                if (bMsgHasInfoFromExchange)
                {
                    oBackEnd.RemoveEvent(_curAALEvent);
                }
            }
        }
    }

    /// <summary>
    /// Handles membership changes. It first works out which member the event added or removed, then
    /// looks for a Modified replica at the event's object path whose msexchpawdbpath detail came
    /// from the event, is not marked deleted, is still pending its "who" data, and names that
    /// member; the event is attached to that detail. Failing that, an Added or Deleted replica at
    /// the same path in the reporter's full change list also counts as a match. A match removes the
    /// event, and any exception ends the handling silently.
    /// </summary>
    private void RemoveReplicasWithoutAdditionalInfo(_Event _curAALEvent, List<ADChangeElem> _presetRepsToCheck)
    {
        try
        {
            bool bIsRemoval = _curAALEvent.Cmdlet.ToLower().StartsWith(RemovalCmdletPrefix);
            string _strUserFullDomainNameFromAAL = string.Empty;
            string _strUserDN = string.Empty;
            string _strUserCNwithParents = ParseUserNameFromEvent(_curAALEvent, bIsRemoval, ref _strUserFullDomainNameFromAAL, ref _strUserDN).ToLower();
            _strUserFullDomainNameFromAAL = _strUserFullDomainNameFromAAL.ToLower();
            string _strObjectPath = _curAALEvent.ObjectModified.ToLower();
            // Canonical names are turned into object paths so they compare with replica paths.
            if (ADsPathDetector.IsCanonicalName(_strObjectPath))
                _strObjectPath = AD_Utils.CNToObjectPath(_strObjectPath).ToLower();
            System.Diagnostics.Trace.TraceInformation("{0} modification found. Try to get info from the event property {1}...", _curAALEvent.Cmdlet, _strObjectPath);
            bool bExchangePropertiesMatch = false;
            foreach (ADChangeElem rep in _presetRepsToCheck) {
                if (rep.ctChangeType != ChangeType.Modified)
                    continue;
                if (rep.strObjectPath.ToLower() != _strObjectPath)
                    continue;
                foreach (ADChangeDetails details in rep.arrDetails) {
                    if (!details.bDeleted && details.bFromEvent && details.strPropName_Full.ToLower() == "msexchpawdbpath" && oBackEnd.HasPendingDetailWho(details)) {
                        // For a removal the member must appear in the old value, and for an
                        // addition in the new value. Canonical-form values are compared with the
                        // member name from the members list, and other values with the NT4-style
                        // name taken from the event.
                        if (bIsRemoval && details.strOldVal.Length > 0) {
                            if (ADsPathDetector.IsCanonicalName(details.strOldVal))
                                bExchangePropertiesMatch = (details.strOldVal.ToLower() == _strUserCNwithParents);
                            else bExchangePropertiesMatch = (details.strOldVal.ToLower() == _strUserFullDomainNameFromAAL);
                            if (bExchangePropertiesMatch)
                                oBackEnd.AttachEventToDetails(details, _curAALEvent);
                        }
                        if (!bIsRemoval && details.strNewVal.Length > 0) {
                            if (ADsPathDetector.IsCanonicalName(details.strNewVal))
                                bExchangePropertiesMatch = (details.strNewVal.ToLower() == _strUserCNwithParents);
                            else bExchangePropertiesMatch = (details.strNewVal.ToLower() == _strUserFullDomainNameFromAAL);
                            if (bExchangePropertiesMatch)
                                oBackEnd.AttachEventToDetails(details, _curAALEvent);
                        }
                        // Stops at the first matching detail, and the check below stops at the
                        // first matching replica, so the event is attached to at most one detail.
                        if (bExchangePropertiesMatch)
                            break;
                    }
                }
                if (bExchangePropertiesMatch)
                    break;
            }
            if (!bExchangePropertiesMatch) {
                // The fallback searches the reporter's whole change list rather than the preset
                // list, and converts the raw event object name with CNToObjectPath.
                string strObjectPath = AD_Utils.CNToObjectPath(_curAALEvent.ObjectModified).ToLower();
                ADChanges changes = oBackEnd.GetAdChanges();
                foreach (ADChangeElem rep in changes.changes) {
                    if ((rep.ctChangeType == ChangeType.Added || rep.ctChangeType == ChangeType.Deleted) && rep.strObjectPath.ToLower() == strObjectPath) {
                        bExchangePropertiesMatch = true;
                        break;
                    }
                }
            }
            if (bExchangePropertiesMatch)
                oBackEnd.RemoveEvent(_curAALEvent);
            // Runs whether a match was found or not, and does nothing when the event gave no DN
            // for the member.
            MarkReplicaIfWorthToCompareDetails(bIsRemoval, _strUserDN);
        }
        catch (Exception)
        { }
    }

    /// <summary>
    /// A creation cmdlet pairs only with Added replicas, and any other cmdlet only with Deleted
    /// ones. The first such replica still pending its "who" data receives the event, which is then
    /// removed; when there is no such replica, the event stays with the reporter.
    /// </summary>
    private void AttachEventToCreatedOrDeletedReplica(_Event _curAALEvent, List<ADChangeElem> _presetRepsToCheck)
    {
        bool bIsCreation = _curAALEvent.Cmdlet.ToLower().StartsWith(CreationCmdletPrefix);
        List<ADChangeElem> listOfFoundReplicas = FindReplicaByObjectPath(_curAALEvent, _presetRepsToCheck);
        bool bAttached = false;
        foreach (ADChangeElem rep in listOfFoundReplicas) {
            if (bIsCreation && rep.ctChangeType != ChangeType.Added)
                continue;
            if (!bIsCreation && rep.ctChangeType != ChangeType.Deleted)
                continue;
            if (oBackEnd.HasPendingWhoChanges(rep)) {
                oBackEnd.AttachEventToElem(rep, _curAALEvent);
                bAttached = true;
                break;
            }
        }
        if (bAttached)
            oBackEnd.RemoveEvent(_curAALEvent);
    }

    /// <summary>
    /// Finds the member that the change added or removed. For a removal, the new member list is the
    /// base and the old list is the changed one; for an addition it is the reverse. The first
    /// changed entry missing from the base is taken as the member. For example, an addition from
    /// "a;b" to "a;b;c" yields "c". The member is then looked up in the event's NT4 and DN user
    /// lists to fill the two ref outputs. All three results are empty when the members property is
    /// absent or no entry differs.
    /// </summary>
    private string ParseUserNameFromEvent(_Event _event, bool bIsRemoval, ref string _strUserFullDomainNameFromAAL, ref string _strUserDN)
    {
        string _strUserName = string.Empty;
        string strBaseValues = string.Empty;
        string strChangedValues = string.Empty;
        _strUserFullDomainNameFromAAL = string.Empty;
        _strUserDN = string.Empty;

        bool _bParsePropResult;
        if (bIsRemoval)
            _bParsePropResult = ParsePropertyValues(_event, MembersPropertyName, ref strChangedValues, ref strBaseValues);
        else
            _bParsePropResult = ParsePropertyValues(_event, MembersPropertyName, ref strBaseValues, ref strChangedValues);

        if (!_bParsePropResult)
            return _strUserName;

        // Splitting an empty string gives a single empty entry, so a change from "" to "c" still
        // finds "c".
        List<string> listBaseValues = new List<string>(strBaseValues.Split(new char[1] { ';' }));
        List<string> listChangedValues = new List<string>(strChangedValues.Split(new char[1] { ';' }));
        foreach (string strValue in listChangedValues)
        {
            if (!listBaseValues.Contains(strValue))
            {
                _strUserName = strValue;
                break;
            }
        }

        if (_strUserName.Length > 0)
        {
            string _strUserDisplayed = _strUserName.ToLower();
            // Both lookups match the member name without case, and leave their output empty when
            // the list is null or has no entry with that name.
            if (_event.UserNT4 != null)
            {
                foreach (_Event._UserFormat _user in _event.UserNT4.Users)
                    if (_user.Name.ToLower() == _strUserDisplayed)
                    {
                        _strUserFullDomainNameFromAAL = _user.Value;
                        break;
                    }
            }
            if (_event.UserDN != null)
            {
                _strUserDN = string.Empty;
                foreach (_Event._UserFormat _user in _event.UserDN.Users)
                    if (_user.Name.ToLower() == _strUserDisplayed)
                    {
                        _strUserDN = _user.Value;
                        break;
                    }
            }
        }

        return _strUserName;
    }

    /// <summary>
    /// Scans every replica in the reporter's change list and marks as deleted each msexchpawdbpath
    /// detail not taken from the event log that shows the same membership change. For a removal,
    /// the old value must contain the member DN and the new value must not; for an addition it is
    /// the reverse. The containment test is a substring check that ignores case.
    /// </summary>
    private void MarkReplicaIfWorthToCompareDetails(bool bIsRemoval, string _strUserDN)
    {
        if (_strUserDN.Length == 0)
            return;

        ADChanges changes = oBackEnd.GetAdChanges();
        foreach (ADChangeElem _replica in changes.changes)
        {
            foreach (ADChangeDetails _detail in _replica.arrDetails)
            {
                if (_detail.bFromEvent) //значит этот стринг уже пробит по событию - пропуск
                    continue;

                if (_detail.strPropName_Full.ToLower() != "msexchpawdbpath")
                    continue;

                if (bIsRemoval)
                {
                    if (_detail.strOldVal.ToLower().Contains(_strUserDN.ToLower()) && !_detail.strNewVal.ToLower().Contains(_strUserDN.ToLower()))
                        _detail.bDeleted = true;
                }
                else if (!_detail.strOldVal.ToLower().Contains(_strUserDN.ToLower()) && _detail.strNewVal.ToLower().Contains(_strUserDN.ToLower()))
                    _detail.bDeleted = true;
            }
        }
    }
}
