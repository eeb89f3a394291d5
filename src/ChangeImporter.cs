/*
 * Turns the collected, compressed event log files of one domain into author and server information
 * on an ADChanges list, and links GP changes that an event touches. ProcessChangeFiles unpacks
 * each file, and ProcessFileLines reads it into records. ApplyEventToChanges matches those records
 * against existing change elements, and ApplyNewObjectChange turns them into event-only details or
 * elements. Afterwards ProcessChangeFiles normalizes times and splits elements whose details
 * differ in author or moment. It also separates rename pairs and lets deleted or moved children
 * take their parent's author. Window bounds, the current file's source kind and lazily built
 * resolvers live in fields, and several lookup caches are static and so shared by every instance.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System;
using System.DirectoryServices;
using System.IO;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.GP;
using EllaVanLib.NameTranslate;
using EllaVanLib.IO;
using System.Diagnostics;
using ADCRLib;
using ADCRLib.EllaVanRegistry;
using sessioninterfaces;
using ADCRLib.EventFileEngine;
using ADCRLib.LDAPOperations;
using ADCRLib.RealTime;


// Builds the normalized changes from the collected event log files of a domain.
internal sealed class ChangeImporter
{
  /// <summary>
  /// Built on the first ProcessChangeFiles call for that call's domain. Because it is static and
  /// created only while null, it is kept for every later instance and domain. It maps
  /// record.ResourceName to the class names compared with strObjectType.
  /// </summary>
  public static SchemaResolver ActiveResolver;
  /// <summary>
  /// Optional; when null, no progress is shown and CheckCancel never throws.
  /// </summary>
  public EllaVanLib.ProgressBarF Progress;
  /// <summary>
  /// Bounds of the time window set by ProcessChangeFiles. IsInWindow keeps records from
  /// windowStart, inclusive, up to windowEnd, exclusive. History queries widen the window by two
  /// minutes on each side.
  /// </summary>
  DateTime windowStart;
  DateTime windowEnd;
  /// <summary>
  /// Created on the first member event and reused; its ServerName is reset to the current server
  /// before each lookup.
  /// </summary>
  ADChangeSecure sidResolver;
  /// <summary>
  /// Loaded once, from the ObjectClass of the first record that needs it, and reused by every later
  /// record. historyChanges then holds the elements of the widened window, which are searched by
  /// SID.
  /// </summary>
  ChangeHistoryQuery historyQuery;
  ArrayList historyChanges;
  /// <summary>
  /// Cache for HasRegistryKey; it is read again on each call while null or empty.
  /// </summary>
  string registryValue;
  /// <summary>
  /// When false, ProcessFileLines only attaches events to existing changes and never calls
  /// ApplyNewObjectChange.
  /// </summary>
  bool parseConverted = true;
  string domainName = string.Empty;
  /// <summary>
  /// Lets ApplyNewObjectChange and AddDetailToElem append new elements when an event finds no
  /// matching change; when false, such events are dropped.
  /// </summary>
  public bool allowNewElements = false;

  /// <summary>
  /// Set from the force argument of ProcessChangeFiles; when true, ProcessFileLines also reads
  /// records outside the time window.
  /// </summary>
  public bool forceEvents = false;


  public ChangeImporter()
  {
    this.parseConverted = true;
  }

  public ChangeImporter(bool boolParseConverted)
  {
    this.parseConverted = boolParseConverted;
  }


  private string cancelMessage = StringTable.Get(638466928);


  /// <summary>
  /// Deleted or moved-and-renamed elements whose path lies inside more than one collected path;
  /// InheritParentAuthor looks parents up here.
  /// </summary>
  private List<PathEntry> movedEntries = new List<PathEntry>();


  /// <summary>
  /// One name converter per domain key, filled by GetNameConverter.
  /// </summary>
  Hashtable nameConverters = new Hashtable();

  /// <summary>
  /// For each user, the change time text of the last 517 or 1102 record seen. The table is created
  /// on the first such record and stays null until then.
  /// </summary>
  public Hashtable lastChangeTimes = null;


  /// <summary>
  /// Source kind of the current file. It is reset to null for each file in ProcessChangeFiles and
  /// taken from the first in-window record. It is then passed to each later record and continuation
  /// read of that file.
  /// </summary>
  AdChangeRecord.SourceKind sourceKind = null;


  /// <summary>
  /// Marks that GetParentGuid has asked for the older or the latest snapshot. Each flag is set
  /// before loading, so a failing load is not retried.
  /// </summary>
  bool olderSnapshotLoaded = false;


  bool latestSnapshotLoaded = false;


  /// <summary>
  /// Inputs of the predicates MatchesSearchPath and ContainsCurrentPath, since List.Find and
  /// FindAll can't pass arguments to them; each must be set right before its search.
  /// </summary>
  static string searchPath = string.Empty;


  static string currentPath = string.Empty;

  /// <summary>
  /// Static cache from a domain name to its DNS name, or to null after a failed lookup, shared by
  /// ResolveDomainName and FillDomainSid.
  /// </summary>
  static Hashtable domainNames = new Hashtable();

  /// <summary>
  /// Static cache from a domain name to its LDAP name, written only by FillDomainSid.
  /// </summary>
  static Hashtable domainPaths = new Hashtable();


  /// <summary>
  /// Only one property name is excluded. The list is rebuilt on every call and compared
  /// case-sensitively, so the method returns true only for an exact match of that one name.
  /// </summary>
  public bool IsExcludedProperty(string propertyName)
  {
    List<string> excludedNames = new List<string>();
    excludedNames.Add(StringTable.Get(638451873));

    bool excluded = false;
    foreach (string name in excludedNames)
    {
      if (string.Compare(name, propertyName) == 0)
      {
        excluded = true;
        break;
      }
    }

    return excluded;
  }

  /// <summary>
  /// Called between files and between elements, so a cancel request stops the run with an
  /// ApplicationException carrying cancelMessage.
  /// </summary>
  void CheckCancel()
  {
    if (null != Progress)
      if (Progress.doCancel)
        throw new ApplicationException(cancelMessage);
  }

  /// <summary>
  /// Start is inclusive and end exclusive: with a window of 10:00 to 11:00, a record at 10:00 is
  /// kept and one at 11:00 is not.
  /// </summary>
  public bool IsInWindow(AdChangeRecord item)
  {
    if (windowStart > item.ChangeTime || (item.ChangeTime >= windowEnd))
      return false;

    return true;
  }

  /// <summary>
  /// Same as ProcessChangeFiles with force false, so out-of-window records are skipped.
  /// </summary>
  public void ProcessChanges(ADChanges changes, GPChanges gpChanges, List<string> files, string domain, DateTime from, DateTime to)
  {
    ProcessChangeFiles(changes, gpChanges, files, domain, from, to, false);
  }

  /// <summary>
  /// Works in passes over the shared changes list. It first reads every file into the list. It then
  /// normalizes times, sorts details and records object paths, and then splits and reworks elements
  /// by author and rename while collecting deleted or moved parents. A last pass hands parent
  /// authors to children. A cancel request throws out of any pass, leaving changes partly
  /// processed.
  /// </summary>
  public void ProcessChangeFiles(ADChanges changes, GPChanges gpChanges, List<string> files, string domain, DateTime from, DateTime to, bool force)
  {

    Trace.TraceInformation(StringTable.Get(638470433));
    domainName = domain;
    forceEvents = force;
    List<string> objectPaths = new List<string>();
    windowStart = from;
    windowEnd = to;
    // Created only while null, so the resolver keeps the domain of the first call across
    // instances.
    if (null == ActiveResolver)
      ActiveResolver = new SchemaResolver(domain);
    int processed = 0;
    int step = 1;

    if (null != this.Progress)
    {
      this.Progress.current = 0;
      this.Progress.min = 0;
      this.Progress.max = files.Count;

      if (this.Progress.max < 1)
        this.Progress.max = 1;

      processed = this.Progress.current;

      // Progress is redrawn every step files, about a hundredth of the total: 250 files give step
      // 2, and 50 files give 0, which is raised to 1.
      step = this.Progress.max / 100;
      if (step < 1)
        step = 1;

    }


    foreach (string file in files)
    {

      // Missing files are skipped before the counter moves, so they are not counted as processed.
      if (!File.Exists(file))
        continue;

      if (null != this.Progress)
      {
        CheckCancel();
        processed++;
        if (processed % step == 0 || processed == this.Progress.max)
          this.Progress.ShowProgress(processed, string.Format(MessageText.FileProgress(), processed.ToString(), this.Progress.max.ToString()));
      }

      ADCRLib.CompressedFile compressedFile = new ADCRLib.CompressedFile(file);
      // Each file's kind is found again from that file's own first in-window record.
      sourceKind = null;
      Trace.TraceInformation(StringTable.Get(638470418), file);


      // Returns the path of the unpacked copy; when that path is null or empty, the file is passed
      // over.
      string extractedFile = compressedFile.BeginUsing();

      if (!string.IsNullOrEmpty(extractedFile))
      {
        string serverName;
        UInt32 firstRecord;
        DateTime firstTime;
        UInt32 lastRecord;

        DateTime lastTime;


        // Only serverName is used. It is parsed from the name of the compressed file, not the
        // unpacked copy, and recorded as the server for every event in it.
        ADCRLib.EventFileEngine.AdevtFileManager.ParseEventFileName(file, out serverName, out firstRecord, out firstTime,
                        out lastRecord, out lastTime);

        try
        {
          ProcessFileLines(changes, gpChanges, extractedFile, serverName, domain);
          Trace.TraceInformation(StringTable.Get(638482119));
        }
        finally
        {
          // Releases the unpacked copy even when parsing throws.
          compressedFile.StopUsing();
        }

      }
    }

    if (null != this.Progress)
      this.Progress.ShowProgress(MessageText.AnalyzingChanges());


    foreach (ADChangeElem element in changes.changes)
    {
      CheckCancel();

      // For elements that are not deleted, the earlier of the event time and WhenChanged wins.
      // Deleted elements keep their event time and take WhenChanged only when no time was set.
      DateTime changed = ADSnapshot.ParseDateTime(element.WhenChanged);
      if (!string.IsNullOrEmpty(element.WhenChanged) && (element.@when == DateTime.MinValue || (element.@when > changed && element.ctChangeType != ChangeType.Deleted)))
        element.@when = changed;


      foreach (ADChangeDetails detail in element.arrDetails)
      {

        // A detail takes its own WhenChanged when it has no time yet or when the element's time is
        // later than that value; the comparison uses the element's time, not the detail's.
        changed = ADSnapshot.ParseDateTime(detail.WhenChanged);
        if (!string.IsNullOrEmpty(detail.WhenChanged) && (detail.@when == DateTime.MinValue || element.@when > changed))
          detail.@when = changed;

        // An excluded property that has no author gets a fixed placeholder author, stored with no
        // time (DateTime.MinValue), as author times are read as DateTime.
        if (detail.hWhoChanged.Count == 0 && IsExcludedProperty(detail.strPropName))
          detail.hWhoChanged[StringTable.Get(638482110)] = DateTime.MinValue;

      }


      // Sorting must precede the split pass, which walks details in this order and compares each
      // one with the last kept one.
      DetailsComparer comparer = new DetailsComparer();
      element.arrDetails.Sort(comparer);


      // Collected before any splitting, so only paths of elements present at this point are
      // counted by ContainsCurrentPath.
      if (!objectPaths.Contains(element.strObjectPath))
        objectPaths.Add(element.strObjectPath);
    }


    ADChangeBuilder.FilterEventBasedChanges(changes);


    // Count is read on every pass, so split and rename copies appended below are visited later by
    // this same loop.
    for (int elementIndex = 0; elementIndex < changes.changes.Count; elementIndex++)
    {

      CheckCancel();

      ADChangeElem element = (ADChangeElem)changes.changes[elementIndex];

      // Elements already marked bObjectPath, such as the rename copies made here, skip the split
      // and rename work.
      if (!element.bObjectPath)
      {

        if (element.arrDetails.Count > 1)
        {

          ADChangeElem splitElement = new ADChangeElem(element);
          splitElement.arrDetails.Clear();


          // previous is the last detail kept on the element. The first detail always stays and
          // gives the element its author, as a copy, and its time.
          ADChangeDetails previous = null;

          int dnIndex, displayNameIndex;
          // int.MinValue means the property was not seen; both properties must be found for the
          // rename handling below to run.
          dnIndex = displayNameIndex = int.MinValue;

          for (int detailIndex = 0; detailIndex < element.arrDetails.Count; detailIndex++)
          {
            ADChangeDetails detail;

            detail = (ADChangeDetails)element.arrDetails[detailIndex];

            if (String.Equals(detail.strPropName, StringTable.Get(638455718), StringComparison.OrdinalIgnoreCase))
              displayNameIndex = detailIndex;
            else if (String.Equals(detail.strPropName, StringTable.Get(638482099), StringComparison.OrdinalIgnoreCase))
              dnIndex = detailIndex;


            if (null == previous)
            {

              previous = detail;

              element.hWhoChanged = (Hashtable)previous.hWhoChanged.Clone();

              element.@when = previous.@when;

              continue;
            }

            // A detail moves to splitElement when its author string differs from the last kept
            // one. It also moves when the last kept one has a time and the two are 5 seconds or
            // more apart. With previous at 10:00:00, a detail at 10:00:04 stays and one at
            // 10:00:05 moves. A kept detail becomes the new reference, so details at 0, 4 and 8
            // seconds all stay.
            if (string.Compare(ADChanges.GetWhoChangedString(previous.hWhoChanged, false), ADChanges.GetWhoChangedString(detail.hWhoChanged, false)) != 0 || (previous.@when != DateTime.MinValue && (!(previous.@when.AddSeconds(5) > detail.@when) || !(previous.@when.AddSeconds(-5) < detail.@when))))
            {
              ADChangeDetails detailCopy = new ADChangeDetails(detail);
              splitElement.arrDetails.Add(detailCopy);
              // The original is only flagged bDeleted, not removed, so the indices recorded above
              // still point at the same details.
              detail.bDeleted = true;
              continue;
            }

            previous = detail;

          }


          try
          {
            // Rename handling runs only when both the displayNameIndex and the dnIndex details
            // were found. Any exception in it is logged and ignored, and the split below still
            // runs.
            if (dnIndex != Int32.MinValue && displayNameIndex != Int32.MinValue)
            {

              ADChangeDetails displayNameDetail = (ADChangeDetails)element.arrDetails[displayNameIndex];
              ADChangeDetails dnDetail = (ADChangeDetails)element.arrDetails[dnIndex];

              // With equal author tables, the outcome depends on which values changed. With
              // different authors, the element is always split in two by the else branch below.
              if (EllaVanLib.AD_Utils.HastableCompare(dnDetail.hWhoChanged, displayNameDetail.hWhoChanged))
              {

                // Text from the last separator on is cut from both displayNameIndex values, so
                // only the part before it is compared.
                string oldName = displayNameDetail.strOldVal;

                if (oldName.Contains(StringTable.Get(638457612)))
                  oldName = oldName.Remove(oldName.LastIndexOf(StringTable.Get(638457612)));

                string newName = displayNameDetail.strNewVal;

                if (newName.Contains(StringTable.Get(638457612)))
                  newName = newName.Remove(newName.LastIndexOf(StringTable.Get(638457612)));


                // A value counts as unchanged when old equals new, either raw or with new escaped.
                // If both pairs are unchanged, the element is split in two. If only the
                // displayNameIndex value changed, the dnIndex detail is dropped and the element
                // takes the displayNameIndex detail's author.
                if (string.Equals(dnDetail.strOldVal, dnDetail.strNewVal) || string.Equals(dnDetail.strOldVal, EllaVanLib.AD_Utils.EscapeString(dnDetail.strNewVal)))
                  if (string.Equals(oldName, newName) || string.Equals(oldName, EllaVanLib.AD_Utils.EscapeString(newName)))
                  {

                    // The copy is taken before the element is changed. The element keeps the
                    // displayNameIndex detail, flagged with intObjectPath 1, and takes the dnIndex
                    // detail's author. The copy keeps the dnIndex detail, also flagged, and takes
                    // the displayNameIndex author.
                    ADChangeElem renamedElement = new ADChangeElem(element);


                    ((ADChangeDetails)element.arrDetails[displayNameIndex]).intObjectPath = 1;
                    element.hWhoChanged = (Hashtable)dnDetail.hWhoChanged.Clone();
                    element.@when = dnDetail.@when;

                    renamedElement.hWhoChanged = (Hashtable)displayNameDetail.hWhoChanged.Clone();
                    renamedElement.@when = displayNameDetail.@when;


                    // Removing by index shifts later details down, but displayNameIndex was
                    // already used for the flag above, so the shift does not affect it.
                    element.arrDetails.RemoveAt(dnIndex);


                    ((ADChangeDetails)renamedElement.arrDetails[dnIndex]).intObjectPath = 1;
                    renamedElement.arrDetails.RemoveAt(displayNameIndex);
                    changes.changes.Add(renamedElement);
                    // Set after appending. The loop reaches the copy later, and bObjectPath makes
                    // it skip the split and rename work.
                    renamedElement.bObjectPath = true;
                  }
                  else
                  {

                    element.hWhoChanged = (Hashtable)displayNameDetail.hWhoChanged.Clone();
                    element.@when = displayNameDetail.@when;


                    element.arrDetails.RemoveAt(dnIndex);

                  }
                else
                {
                  // The dnIndex value changed but the trimmed displayNameIndex value did not: the
                  // displayNameIndex detail is dropped, and the element takes the dnIndex detail's
                  // author.
                  if (string.Equals(oldName, newName) || string.Equals(oldName, EllaVanLib.AD_Utils.EscapeString(newName)))
                  {

                    element.hWhoChanged = (Hashtable)dnDetail.hWhoChanged.Clone();
                    element.@when = dnDetail.@when;


                    element.arrDetails.RemoveAt(displayNameIndex);
                  }
                  else
                  {

                    ADChangeElem renamedElement = new ADChangeElem(element);


                    ((ADChangeDetails)element.arrDetails[displayNameIndex]).intObjectPath = 1;
                    renamedElement.hWhoChanged = (Hashtable)displayNameDetail.hWhoChanged.Clone();
                    renamedElement.@when = displayNameDetail.@when;

                    element.hWhoChanged = (Hashtable)dnDetail.hWhoChanged.Clone();
                    element.@when = dnDetail.@when;


                    element.arrDetails.RemoveAt(dnIndex);


                    ((ADChangeDetails)renamedElement.arrDetails[dnIndex]).intObjectPath = 1;
                    renamedElement.arrDetails.RemoveAt(displayNameIndex);
                    changes.changes.Add(renamedElement);
                    renamedElement.bObjectPath = true;
                  }
                }

              }
              else
              {

                // The two details have different authors: the element is split exactly as when
                // both values are unchanged, so each detail keeps its own author.
                ADChangeElem renamedElement = new ADChangeElem(element);


                ((ADChangeDetails)element.arrDetails[displayNameIndex]).intObjectPath = 1;
                renamedElement.hWhoChanged = (Hashtable)displayNameDetail.hWhoChanged.Clone();
                renamedElement.@when = displayNameDetail.@when;

                element.hWhoChanged = (Hashtable)dnDetail.hWhoChanged.Clone();
                element.@when = dnDetail.@when;


                element.arrDetails.RemoveAt(dnIndex);


                ((ADChangeDetails)renamedElement.arrDetails[dnIndex]).intObjectPath = 1;
                renamedElement.arrDetails.RemoveAt(displayNameIndex);
                changes.changes.Add(renamedElement);
                renamedElement.bObjectPath = true;
              }
            }


          }
          catch (Exception ex)
          {
            Trace.TraceWarning(StringTable.Get(638482054), ex.ToString());
          }


          // Details moved out for another author or time become one extra element, which is
          // appended and visited again by this loop.
          if (splitElement.arrDetails.Count > 0)
          {

            changes.changes.Add(splitElement);
          }

        }
        else
        {

          // A single detail gives its author, as a copy, and its time to the element; elements
          // without details keep theirs.
          if (element.arrDetails.Count == 1)
          {

            element.hWhoChanged = (Hashtable)((ADChangeDetails)element.arrDetails[0]).hWhoChanged.Clone();
            element.@when = ((ADChangeDetails)element.arrDetails[0]).@when;
          }
        }
      }


      // Sets the input of ContainsCurrentPath before FindAll runs.
      currentPath = element.strObjectPath;

      // A count above 1 means some other collected path contains this one, as a child's path does;
      // the element's own collected path accounts for one of the matches.
      if ((element.ctChangeType == ChangeType.Deleted || element.ctChangeType == ChangeType.ctMovedAndRenamed) && objectPaths.FindAll(ContainsCurrentPath).Count > 1)
      {
        PathEntry entry;


        entry = new PathEntry();
        entry.Change = element;
        entry.Path = element.strObjectPath;


        movedEntries.Add(entry);
      }

    }

    // Skipped when no parent was recorded, because InheritParentAuthor could then never find one.
    if (movedEntries.Count > 0)
    {

      for (int elementIndex = 0; elementIndex < changes.changes.Count; elementIndex++)
      {
        ADChangeElem element = (ADChangeElem)changes.changes[elementIndex];

        InheritParentAuthor(element);
      }

    }

    Trace.TraceInformation(StringTable.Get(638481998));

  }

  /// <summary>
  /// Gives a deleted or moved-and-renamed element that has no author the author table and time of
  /// its parent path, when that parent is in movedEntries. An authorless parent is resolved first
  /// by recursion, so authors pass down several levels. Example: with A holding author X, its child
  /// B authorless and B's child C authorless, B and then C both end with X.
  /// </summary>
  void InheritParentAuthor(ADChangeElem element)
  {

    if (element.ctChangeType != ChangeType.Deleted && element.ctChangeType != ChangeType.ctMovedAndRenamed)
      return;


    if (element.hWhoChanged.Count != 0)
      return;


    if (element.strObjectPath.Contains(StringTable.Get(638457612)))
    {
      string parentPath = element.strObjectPath.Remove(element.strObjectPath.LastIndexOf(StringTable.Get(638457612)));
      PathEntry entry;

      entry = new PathEntry();
      entry.Path = parentPath;

      // PathEntry equality compares only Path, so this entry without a Change finds the recorded
      // one.
      if (movedEntries.Contains(entry))
      {
        searchPath = parentPath;
        PathEntry parent = movedEntries.Find(MatchesSearchPath);
        if (parent.Change.hWhoChanged.Count == 0)
          InheritParentAuthor(parent.Change);
        element.@when = (parent.Change.@when);
        // The parent's table itself is assigned, not a clone, so child and parent share one author
        // table from here on.
        element.hWhoChanged = (parent.Change.hWhoChanged);

      }

    }

  }
  /// <summary>
  /// Predicate for List.Find: matches only an entry whose path equals the static searchPath
  /// exactly.
  /// </summary>
  static bool MatchesSearchPath(PathEntry entry)
  {
    if (!entry.Path.Equals(searchPath))
      return false;

    return true;
  }
  /// <summary>
  /// Predicate for FindAll: a substring test against the static currentPath, so it matches the path
  /// itself and any path that contains it.
  /// </summary>
  static bool ContainsCurrentPath(string path)
  {
    if (!path.Contains(currentPath))
      return false;

    return true;
  }

  /// <summary>
  /// Each domain key gets one converter, created on first use and reused afterwards.
  /// </summary>
  EllaVanLib.NameTranslate.DsConvertNames GetNameConverter(Hashtable converters, string domain)
  {

    EllaVanLib.NameTranslate.DsConvertNames converter = null;

    if (!(converters.ContainsKey(domain)))
    {
      converter = new EllaVanLib.NameTranslate.DsConvertNames(domain);
      converters[(domain)] = converter;
    }
    else
      converter = (EllaVanLib.NameTranslate.DsConvertNames)converters[(domain)];

    return converter;

  }

  /// <summary>
  /// Reads the file one line at a time. A record outside the window is dropped before its
  /// continuation is read, unless forceEvents is set. Every kept record goes to
  /// ApplyEventToChanges. With parseConverted, it also goes to ApplyNewObjectChange when its domain
  /// resolves to this domain or to nothing.
  /// </summary>
  public void ProcessFileLines(ADChanges changes, GPChanges gpChanges, string file, string server, string domain)
  {

    using PositionableStreamReader reader = new PositionableStreamReader(file, Encoding.UTF8);

    string line = string.Empty;
    while (true)
    {

      line = reader.ReadLine();


      if (null == line)
      {
        break;
      }


      AdChangeRecord record;


      // The record is parsed with the source kind already known for this file, which is null for
      // the first record.
      record = new AdChangeRecord(line, sourceKind);

      if (!(forceEvents || IsInWindow(record)))
      {
        continue;
      }
      // Takes record by ref along with the reader itself, so it can complete the record from the
      // lines that follow. It runs before the record is used.
      EventFileParser.ReadContinuation(ref record, sourceKind, file, reader);
      // The first kept record fixes the source kind for the rest of the file.
      if (sourceKind == null)
        sourceKind = record.Source;


      // Raw record text is traced only when HasRegistryKey holds; tracing errors are ignored.
      if (HasRegistryKey())
      {
        try
        {
          Trace.TraceInformation(StringTable.Get(638468141), record.RawText);
        }
        catch { }
      }


      ApplyEventToChanges(changes, gpChanges, record, server, domain);


      if (parseConverted)
      {
        string recordDomain = GetRecordDomain(record);

        // An unresolved domain comes back empty and is accepted, so only records that resolve to
        // another domain are left out.
        if (recordDomain.Equals(domain, StringComparison.OrdinalIgnoreCase) || recordDomain == string.Empty)
          ApplyNewObjectChange(changes, record, server);
      }

    }


    reader.Close();
  }

  /// <summary>
  /// Tries ObjectClass first, then DomainName, resolving each to a DNS name; it returns an empty
  /// string when neither resolves.
  /// </summary>
  string GetRecordDomain(AdChangeRecord record)
  {

    string result = null;


    string name = string.Empty;

    if (record.ObjectClass != null)
    {
      name = record.ObjectClass;
      result = ResolveDomainName(name);
    }
    if (result == null && record.DomainName != null)
    {
      name = record.DomainName;
      result = ResolveDomainName(name);
    }

    if (result == null)
    {
      result = string.Empty;
    }

    return result;
  }

  /// <summary>
  /// Caches both outcomes, storing a failed lookup as null so it is not retried. FillDomainSid
  /// writes the same table but stores an empty string on failure. This method returns that string
  /// as it is, so GetRecordDomain stops there and reports an empty domain.
  /// </summary>
  string ResolveDomainName(string name)
  {

    if (domainNames.ContainsKey(name))
    {
      if (domainNames[name] == null)
        return null;
      else
        return domainNames[name].ToString();
    }
    else
    {

      string dnsName = string.Empty;
      string ldapName = string.Empty;
      try
      {
        AD_Utils.GetDomainParameters(name, ref dnsName, ref ldapName);

        domainNames[name] = dnsName;

        return dnsName;
      }
      catch
      {

        // Uses Add rather than assignment because the key is known to be absent here.
        domainNames.Add(name, null);

        return null;

      }
    }

  }

  /// <summary>
  /// Ignores both arguments and returns true.
  /// </summary>
  public bool IsAlwaysInRange(DateTime from, DateTime to)
  {
    return true;
  }


  /// <summary>
  /// Reads a numeric DB setting from the registry and returns 1 when it is missing; a value that
  /// Convert.ToInt32 can't read throws.
  /// </summary>
  public int GetDbSettingOrDefault()
  {

    int value = 1;

    object setting = DB_Utils.GetRegistryDBSetting(string.Empty, StringTable.Get(638482308), StringTable.Get(638482285));

    if (setting != null)
    {
      value = Convert.ToInt32(setting);
    }
    return value;

  }
  /// <summary>
  /// Returns the map value for the lower-cased GUID, or null, loading the map from snapshots as
  /// needed. Deleted objects need the older snapshot and others the latest, each loaded at most
  /// once. Loading is skipped while the map exists and both flags agree, so after one deleted and
  /// one other lookup nothing more is loaded. A map already filled elsewhere is used as is while
  /// both flags are still false.
  /// </summary>
  public string GetParentGuid(string objectGuid, bool deleted)
  {
    try
    {
      if (!(ADChangeBuilder.m_ParentsGUIDs != null && olderSnapshotLoaded == latestSnapshotLoaded))
      {
        if (deleted && !olderSnapshotLoaded)
        {
          this.olderSnapshotLoaded = true;
          FillParentGuids(true);
        }

        if (!deleted && !latestSnapshotLoaded)
        {
          latestSnapshotLoaded = true;
          FillParentGuids(false);
        }
      }
    }
    catch { }


    // Map keys are looked up in lower case.
    string key = objectGuid.ToLower();

    if (ADChangeBuilder.m_ParentsGUIDs != null && ADChangeBuilder.m_ParentsGUIDs.ContainsKey(key))
    {
      return ADChangeBuilder.m_ParentsGUIDs[key].ToString();
    }
    else
      return null;
  }
  /// <summary>
  /// Uses the last snapshot in the list for the latest and the one before it for the older, both
  /// under the current task's save path and domain folder. With fewer than two snapshots nothing is
  /// loaded, not even the latest.
  /// </summary>
  public void FillParentGuids(bool useOlderSnapshot)
  {
    ADChangeBuilder builder = new ADChangeBuilder(Program.CurrentTaskInfo);

    List<DateTime> snapshots = ADSnapshot.GetAvailableSnapshots(Program.CurrentTaskInfo.strSavePath, Program.CurrentTaskInfo.strDomainName);

    if (snapshots.Count < 2)
      return;


    int offset = 1;

    if (useOlderSnapshot)
      offset = 2;


    string snapshotPath = Path.Combine(Program.CurrentTaskInfo.strSavePath, Program.CurrentTaskInfo.strDomainName);
    snapshotPath = Path.Combine(snapshotPath, ADSnapshot.ConstructFileName(snapshots[snapshots.Count - offset]));


    builder.FillParentGUIDs(snapshotPath);

  }
  /// <summary>
  /// Attaches the record's user and server to matching change elements. Only the first element that
  /// passes the skip test is updated, except for event 565, which is applied to every element that
  /// passes. Modified elements take the author on each detail whose value the record matches. Other
  /// elements take it as a whole when the record is newer, with extra checks for 565.
  /// </summary>
  public void ApplyEventToChanges(ADChanges changes, GPChanges gpChanges, AdChangeRecord record, string server, string domain)
  {

    if (record.EventId < 0)
      return;


    // The user key joins record.DomainName and record.ServerName with the separator, then is
    // unescaped and capitalized. The server argument, taken from the file name, is kept apart.
    string user = record.DomainName + StringTable.Get(638457612) + record.ServerName;
    user = EllaVanLib.AD_Utils.UnescapeString(user);
    user = sessioninterfaces.Shared_Methods.GetNetWrixCapitalizedUserName(user);
    // These two events only record the time for the user and never touch changes; a later record
    // for the same user overwrites the stored time.
    if (record.EventId == 517 || record.EventId == 1102)
    {
      if (lastChangeTimes == null)
        lastChangeTimes = new Hashtable();
      lastChangeTimes[user] = record.ChangeTimeText;
      return;
    }


    if (record.ChangeKind == ChangeType.NoData)
      return;


    DateTime eventTime = ADSnapshot.ParseDateTime(record.ChangeTimeText);


    bool deleted = false;

    if ((record.ChangeKind == ChangeType.Deleted))

      deleted = true;


    int minDifference = 0;
    int closestIndex = 0;
    int closeMatches = 0;

    // For event 565 the closest matching change is searched in advance. The time difference is in
    // whole seconds, capped at int.MaxValue. closeMatches counts each candidate whose difference is
    // no larger than the best so far.
    if ((record.EventId == 565))
    {
      // The first element seeds the search whether or not it matches, so minDifference starts at
      // its difference. Example: with element 0 at 10 seconds, candidates at indices 3 and 5 both
      // at 4 seconds give closeMatches 2, closestIndex 5 and minDifference 4. If element 0 is
      // itself a candidate, it counts, since 10 >= 10.
      if ((changes.changes.Count > 0))
      {
        closestIndex = 0;
        DateTime firstTime;
        firstTime = ADSnapshot.ParseDateTime(((ADChangeElem)changes.changes[0]).WhenChanged);
        ((ADChangeElem)changes.changes[0]).EventDifferent = (int)System.Math.Min(System.Math.Abs((eventTime - firstTime).TotalSeconds), int.MaxValue);
        minDifference = ((ADChangeElem)changes.changes[0]).EventDifferent;
      }

      // A candidate must have the record's change kind and the class resolved from ResourceName.
      // Its parent path, the element path up to its last separator, must equal the value
      // GetParentGuid gives for ObjectName.
      if (record.ObjectName != Guid.Empty.ToString())
      {
        for (int elementIndex = 0; elementIndex < changes.changes.Count; elementIndex++)
        {
          ADChangeElem element = (ADChangeElem)changes.changes[elementIndex];
          string elementPath = element.strObjectPath;
          int separator = elementPath.LastIndexOf(StringTable.Get(638457612));

          if (separator != -1)
            elementPath = elementPath.Remove(separator);

          if (record.ChangeKind != element.ctChangeType || element.strObjectType != ActiveResolver.ResolveClassName(record.ResourceName))
            continue;

          if (GetParentGuid(record.ObjectName, deleted) == elementPath)
          {
            DateTime elementTime;
            elementTime = ADSnapshot.ParseDateTime(element.WhenChanged);
            element.EventDifferent = (int)System.Math.Min(System.Math.Abs((eventTime - elementTime).TotalSeconds), int.MaxValue);
            if (minDifference >= element.EventDifferent)
            {
              closeMatches += 1;
              closestIndex = elementIndex;
              minDifference = element.EventDifferent;
            }
          }

        }

      }
    }


    foreach (ADChangeElem element in changes.changes)
    {

      string elementPath = element.strObjectPath;
      int separator = elementPath.LastIndexOf(StringTable.Get(638457612));


      if (separator != -1)
        elementPath = elementPath.Remove(separator);


      bool skip;
      // Matches returning 0 means a match, and any record is applied when both the kind and the
      // match agree. For 565, a matched Added element is taken as well. An element of the same
      // kind and resolved class is also taken when its parent path equals the parent looked up for
      // ObjectName; all else is skipped.
      if (element.ctChangeType != record.ChangeKind || record.Matches(element) != 0)
      {
        if (record.EventId == 565)
        {
          if (record.Matches(element) != 0 || element.ctChangeType != ChangeType.Added)
          {
            if (record.ChangeKind == element.ctChangeType && record.ResourceName != Guid.Empty.ToString() && element.strObjectType == ActiveResolver.ResolveClassName(record.ResourceName) && record.ObjectName != Guid.Empty.ToString())
              skip = GetParentGuid(record.ObjectName, deleted) != elementPath;
            else
              skip = true;
          }
          else
            skip = false;
        }
        else
          skip = true;
      }
      else
        skip = false;

      if (skip)
        continue;


      // Elements of one object type are linked to every GP change whose GUID appears, after a
      // fixed prefix, in the element's path; only in-window records count here.
      if (gpChanges != null && IsInWindow(record))
      {
        if (string.Compare(element.strObjectType, StringTable.Get(638482295)) == 0)
        {
          foreach (GPChangeElem gpElement in gpChanges.changes)
          {

            if (!String.IsNullOrEmpty(element.strObjectPath) && element.strObjectPath.Contains(StringTable.Get(638482266) + gpElement.strGPOGuid))
            {
              AddToGPOElem(gpElement, record, user, server);
            }
          }
        }
      }


      // For modified elements, the author goes on each matching detail. The element's entry for
      // this user is overwritten with the record's time for every matching detail, without
      // comparing times.
      if (element.ctChangeType == ChangeType.Modified)
      {
        foreach (ADChangeDetails detail in element.arrDetails)
        {

          if (!record.ContainsValueMatch(detail.strPropName, HasRegistryKey()))
            continue;


          AddEventDetails(detail, record, user, server);


          element.hWhoChanged[(user)] = record.ChangeTime;
          if (element.hWhereChanged.ContainsKey(user))
          {
            List<string> servers = (List<string>)element.hWhereChanged[(user)];
            if (!servers.Contains(server))
              servers.Add(server);
          }
          else
          {
            List<string> servers = new List<string>();
            servers.Add(server);
            element.hWhereChanged.Add((user), servers);
          }


          // The out-of-window continue only skips this detail's GP link check; author and server
          // were already recorded above.
          if (gpChanges != null)
          {

            if (!(IsInWindow(record)))
              continue;


            if (string.Compare(detail.strPropName, StringTable.Get(638482210)) == 0)
            {
              string newValue = (detail.strNewVal == null) ? string.Empty : detail.strNewVal;
              string oldValue = (detail.strOldVal == null) ? string.Empty : detail.strOldVal;

              foreach (GPChangeElem gpElement in gpChanges.changes)
              {

                // Because of the XOR, a GP element is linked only when its marked GUID appears in
                // exactly one of the old and new values; presence in both or in neither links
                // nothing.
                if (EllaVanLib.AD_Utils.UnescapeString(oldValue).Contains(StringTable.Get(638482231) + gpElement.strGPOGuid + StringTable.Get(638482176)) ^ EllaVanLib.AD_Utils.UnescapeString(newValue).Contains(StringTable.Get(638482231) + gpElement.strGPOGuid + StringTable.Get(638482176)))
                {
                  AddToGPOElem(gpElement, record, user, server);
                }
              }

            }
          }
        }

      }
      else
      {

        string resolvedClass = string.Empty;

        // Non-modified elements take the record only when it is newer by HexTimestamp. For 565, an
        // equal timestamp also counts when more than one candidate was counted.
        if (element.ww_timespamp < record.HexTimestamp || (element.ww_timespamp == record.HexTimestamp && closeMatches > 1 && record.EventId == 565))
        {

          bool classMismatch = false;
          // For 565, the element's type must equal the resolved class, with one exception: one
          // fixed resolved class is accepted for one fixed element type. The assignment inside the
          // condition sets resolvedClass only for 565.
          if (record.EventId == 565 && element.strObjectType != (resolvedClass = ActiveResolver.ResolveClassName(record.ResourceName)))
            classMismatch = StringTable.Get(638470520) != resolvedClass || element.strObjectType != StringTable.Get(638481633);

          if (!classMismatch)
          {
            bool notClosest = false;
            if (record.EventId == 565)
            {
              // For 565, the element is accepted in three cases. The first is when no candidate
              // was counted and the record matches the element directly. The second is when the
              // element is the single counted candidate at the minimum. The third is when several
              // were counted and its difference equals the minimum, so ties are all updated.
              if ((closeMatches != 0 || record.Matches(element) != 0) && (closeMatches != 1 || element.EventDifferent != minDifference || changes.changes[closestIndex] != element))
                notClosest = closeMatches <= 1 || element.EventDifferent != minDifference;
            }

            if (!notClosest)
            {
              // Adds or overwrites this user's entry; authors from earlier records stay in the
              // table.
              element.hWhoChanged[(user)] = record.ChangeTime;
              element.ww_timespamp = record.HexTimestamp;
              element.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);


              if (element.hWhereChanged.ContainsKey(user))
              {
                List<string> servers = (List<string>)element.hWhereChanged[(user)];
                if (!servers.Contains(server))
                  servers.Add(server);
              }
              else
              {
                List<string> servers = new List<string>();
                servers.Add(server);
                element.hWhereChanged.Add((user), servers);
              }
            }
          }
        }

      }

      // Records other than 565 stop after the first element they were applied to.
      if (record.EventId != 565)
        break;

    }

  }

  /// <summary>
  /// Builds event-only changes from record.EventId. Each group below pairs older IDs with newer
  /// ones that are handled the same way. Details are attached to existing elements found by
  /// ObjectSid, and new elements are added only with allowNewElements. IDs not listed leave changes
  /// untouched.
  /// </summary>
  public void ApplyNewObjectChange(ADChanges changes, AdChangeRecord record, string server)
  {
    if (record.EventId < 0)
      return;

    string user = record.DomainName + StringTable.Get(638457612) + record.ServerName;
    user = EllaVanLib.AD_Utils.UnescapeString(user);
    user = sessioninterfaces.Shared_Methods.GetNetWrixCapitalizedUserName(user);

    if (record.ChangeKind == ChangeType.NoData)
      return;

    long eventId = record.EventId;

    // The first ID of each pair sets one property name and the second another; the detail is
    // attached to the first modified element with this SID.
    if (eventId == 627 || eventId == 628 || eventId == 4723 || eventId == 4724)
    {
      ADChangeDetails passwordDetail = new ADChangeDetails();
      passwordDetail.hWhoChanged[user] = record.ChangeTime;
      passwordDetail.ww_timespamp = record.HexTimestamp;
      passwordDetail.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);

      if (eventId == 627 || eventId == 4723)
        passwordDetail.strPropName = StringTable.Get(638481613);
      else if (eventId == 628 || eventId == 4724)
        passwordDetail.strPropName = StringTable.Get(638481627);

      passwordDetail.strPropName_Full = passwordDetail.strPropName;
      passwordDetail.bShowOnlyPropName = true;
      passwordDetail.bFromEvent = true;
      passwordDetail.strOmitDetail = StringTable.Get(638452748);

      bool found = false;
      foreach (ADChangeElem element in changes.changes)
      {
        if (string.Compare(element.ObjectSid, record.ObjectName) != 0 || element.ctChangeType != ChangeType.Modified)
          continue;

        found = true;
        // The server goes on the detail, not the element. The element's author is set only when it
        // has none and its timestamp is older.
        AddWhereChanged(passwordDetail.hWhereChanged, user, server);
        element.arrDetails.Add(passwordDetail);
        if (element.ww_timespamp < record.HexTimestamp && element.hWhoChanged.Count == 0)
        {
          element.hWhoChanged[user] = record.ChangeTime;
          element.ww_timespamp = record.HexTimestamp;
          element.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
        }
        break;
      }

      // Without a match and without allowNewElements, the detail is dropped. With
      // allowNewElements, a new element is created that shares the detail's author table.
      if (!found && allowNewElements)
      {
        ADChangeElem newElement = CreateElemFromEvent(record);
        newElement.hWhoChanged = passwordDetail.hWhoChanged;
        AddWhereChanged(passwordDetail.hWhereChanged, user, server);
        newElement.arrDetails.Add(passwordDetail);
        changes.changes.Add(newElement);
      }
      return;
    }

    // For these IDs, the member is resolved to a name, which is stored as the new value for the
    // first ID of each pair and the old value for the second.
    if (eventId == 632 || eventId == 633 || eventId == 636 || eventId == 637 || eventId == 650 || eventId == 651 ||
        eventId == 655 || eventId == 656 || eventId == 665 || eventId == 666 || eventId == 660 || eventId == 661 ||
        eventId == 4728 || eventId == 4729 || eventId == 4732 || eventId == 4733 || eventId == 4746 || eventId == 4747 ||
        eventId == 4751 || eventId == 4752 || eventId == 4761 || eventId == 4762 || eventId == 4756 || eventId == 4757)
    {
      if (HasRegistryKey())
      {
        Trace.TraceInformation(StringTable.Get(638481531), eventId.ToString());
        Trace.TraceInformation(StringTable.Get(638481472), record.ObjectName);
      }

      ADChangeDetails memberDetail = new ADChangeDetails();
      memberDetail.hWhoChanged[user] = record.ChangeTime;
      memberDetail.ww_timespamp = record.HexTimestamp;
      memberDetail.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
      AddWhereChanged(memberDetail.hWhereChanged, user, server);

      if (sidResolver == null)
        sidResolver = new ADChangeSecure();
      sidResolver.ServerName = server;
      sidResolver.BShowDomainsInResolvedNames = true;

      string memberName = string.Empty;
      // An AttributeName containing this marker is converted as a distinguished name, first in the
      // ObjectClass domain and then in DomainName. Any exception leaves the raw AttributeName,
      // which causes the record to be dropped below.
      if (record.AttributeName.Contains(StringTable.Get(638460886)))
      {
        try
        {
          EllaVanLib.NameTranslate.DsConvertNames converter = GetNameConverter(nameConverters, record.ObjectClass);
          memberName = converter.ConvertDistinguishedToCanonical(record.AttributeName);
          if (string.IsNullOrEmpty(memberName))
          {
            converter = GetNameConverter(nameConverters, record.DomainName);
            memberName = converter.ConvertDistinguishedToCanonical(record.AttributeName);
          }
        }
        catch
        {
          memberName = record.AttributeName;
        }
      }
      else
      {
        // Otherwise AttributeName is taken as a SID, and an unresolved SID comes back unchanged.
        // It is then removed from the resolver cache and looked up in ObjectClass when that
        // differs from DomainName. As a last resort, history changes are searched by SID and the
        // matching element's path is used.
        memberName = sidResolver.GetNameBySID(record.AttributeName, record.DomainName);
        if (string.Compare(memberName, record.AttributeName) == 0 && !record.DomainName.Equals(record.ObjectClass, StringComparison.OrdinalIgnoreCase))
        {
          sidResolver.RemoveSIDFromCash(memberName);
          memberName = sidResolver.GetNameBySID(record.AttributeName, record.ObjectClass);
        }

        if (string.Compare(memberName, record.AttributeName) == 0)
        {
          if (historyQuery == null)
          {
            historyQuery = new ChangeHistoryQuery(record.ObjectClass);
            // The history window is two minutes wider on each side than the import window: 10:00
            // to 11:00 queries 09:58 to 11:02.
            historyChanges = historyQuery.GetChanges(windowStart.AddMinutes(-2), windowEnd.AddMinutes(2));
          }

          foreach (ADChangeElem historyElement in historyChanges)
          {
            if (string.Compare(historyElement.ObjectSid, record.AttributeName) == 0)
            {
              memberName = historyElement.strObjectPath;
              break;
            }
          }
        }
      }

      // A name still equal to AttributeName, ignoring case, was not resolved, and the record is
      // dropped.
      if (memberName.Equals(record.AttributeName, StringComparison.OrdinalIgnoreCase))
        return;

      if (record.AttributeName.Contains(StringTable.Get(638460886)) && debugMode)
      {
        Trace.TraceInformation(StringTable.Get(638481453), record.AttributeName);
        Trace.TraceInformation(StringTable.Get(638481467), memberName);
        Trace.TraceInformation(StringTable.Get(638481433), EllaVanLib.AD_Utils.DNToObjectPathLikeCrackNames(record.AttributeName));
      }

      // An empty converter result for a distinguished name falls back to a path built from that
      // name.
      if (string.IsNullOrEmpty(memberName) && record.AttributeName.Contains(StringTable.Get(638460886)))
        memberName = EllaVanLib.AD_Utils.DNToObjectPathLikeCrackNames(record.AttributeName);

      // The first ID of each pair fills strNewVal and the second strOldVal. Each pair's newer
      // counterpart is handled alike and shares its property name.
      if (eventId == 632 || eventId == 4728)
        SetMemberValues(memberDetail, memberName, string.Empty, StringTable.Get(638481904));
      else if (eventId == 633 || eventId == 4729)
        SetMemberValues(memberDetail, string.Empty, memberName, StringTable.Get(638481904));
      else if (eventId == 636 || eventId == 4732)
        SetMemberValues(memberDetail, memberName, string.Empty, StringTable.Get(638481875));
      else if (eventId == 637 || eventId == 4733)
        SetMemberValues(memberDetail, string.Empty, memberName, StringTable.Get(638481875));
      else if (eventId == 650 || eventId == 4746)
        SetMemberValues(memberDetail, memberName, string.Empty, StringTable.Get(638481805));
      else if (eventId == 651 || eventId == 4747)
        SetMemberValues(memberDetail, string.Empty, memberName, StringTable.Get(638481805));
      else if (eventId == 655 || eventId == 4751)
        SetMemberValues(memberDetail, memberName, string.Empty, StringTable.Get(638481771));
      else if (eventId == 656 || eventId == 4752)
        SetMemberValues(memberDetail, string.Empty, memberName, StringTable.Get(638481771));
      else if (eventId == 660 || eventId == 4756)
        SetMemberValues(memberDetail, memberName, string.Empty, StringTable.Get(638481730));
      else if (eventId == 661 || eventId == 4757)
        SetMemberValues(memberDetail, string.Empty, memberName, StringTable.Get(638481730));
      else if (eventId == 665 || eventId == 4761)
        SetMemberValues(memberDetail, memberName, string.Empty, StringTable.Get(638481720));
      else if (eventId == 666 || eventId == 4762)
        SetMemberValues(memberDetail, string.Empty, memberName, StringTable.Get(638481720));

      memberDetail.strPropName_Full = StringTable.Get(638453238);
      memberDetail.bMulti = true;
      memberDetail.bFromEvent = true;
      memberDetail.strOmitDetail = StringTable.Get(638453238);
      // AddDetailToElem may route the detail to a modified element of the same SID or create one.
      AddDetailToElem(changes, record, memberDetail, user);
      return;
    }

    // Creation and deletion IDs for six group types; each pair maps to one type string and to
    // Added or Deleted. GetGroupTypeName uses the same six strings, so both lists must change
    // together.
    if (eventId == 631 || eventId == 634 || eventId == 635 || eventId == 638 || eventId == 648 || eventId == 652 ||
        eventId == 653 || eventId == 657 || eventId == 663 || eventId == 667 || eventId == 658 || eventId == 662 ||
        eventId == 4727 || eventId == 4730 || eventId == 4731 || eventId == 4734 || eventId == 4744 || eventId == 4748 ||
        eventId == 4749 || eventId == 4753 || eventId == 4759 || eventId == 4763 || eventId == 4754 || eventId == 4758)
    {
      if (debugMode)
      {
        Trace.TraceInformation(StringTable.Get(638481682));
        Trace.TraceInformation(StringTable.Get(638481095), eventId.ToString());
      }

      ChangeType kind = ChangeType.NoData;
      string groupType = string.Empty;
      if (eventId == 631 || eventId == 4727)
      {
        groupType = StringTable.Get(638481061);
        kind = ChangeType.Added;
      }
      else if (eventId == 634 || eventId == 4730)
      {
        groupType = StringTable.Get(638481061);
        kind = ChangeType.Deleted;
      }
      else if (eventId == 635 || eventId == 4731)
      {
        groupType = StringTable.Get(638481079);
        kind = ChangeType.Added;
      }
      else if (eventId == 638 || eventId == 4734)
      {
        groupType = StringTable.Get(638481079);
        kind = ChangeType.Deleted;
      }
      else if (eventId == 648 || eventId == 4744)
      {
        groupType = StringTable.Get(638481025);
        kind = ChangeType.Added;
      }
      else if (eventId == 652 || eventId == 4748)
      {
        groupType = StringTable.Get(638481025);
        kind = ChangeType.Deleted;
      }
      else if (eventId == 653 || eventId == 4749)
      {
        groupType = StringTable.Get(638460653);
        kind = ChangeType.Added;
      }
      else if (eventId == 657 || eventId == 4753)
      {
        groupType = StringTable.Get(638460653);
        kind = ChangeType.Deleted;
      }
      else if (eventId == 658 || eventId == 4754)
      {
        groupType = StringTable.Get(638481049);
        kind = ChangeType.Added;
      }
      else if (eventId == 662 || eventId == 4758)
      {
        groupType = StringTable.Get(638481049);
        kind = ChangeType.Deleted;
      }
      else if (eventId == 663 || eventId == 4759)
      {
        groupType = StringTable.Get(638452409);
        kind = ChangeType.Added;
      }
      else if (eventId == 667 || eventId == 4763)
      {
        groupType = StringTable.Get(638452409);
        kind = ChangeType.Deleted;
      }

      bool found = false;
      Trace.TraceInformation(StringTable.Get(638481003), record.ObjectName);
      // The first element with this SID and kind takes the type and the server; its author is set
      // only when it has none.
      foreach (ADChangeElem element in changes.changes)
      {
        if (string.Compare(element.ObjectSid, record.ObjectName) != 0 || element.ctChangeType != kind)
          continue;

        AddWhereChanged(element.hWhereChanged, user, server);
        element.strObjectTypeInSchema = NetWrixProperties.nwGroupType.ProcessGroupType(groupType);
        if (element.hWhoChanged.Count == 0)
          element.hWhoChanged[user] = record.ChangeTime;
        found = true;
        break;
      }

      // Otherwise, with allowNewElements, a copy of the first history element with this SID
      // becomes the change; when no such history element exists, nothing is added.
      if (!found && allowNewElements)
      {
        if (historyQuery == null)
        {
          historyQuery = new ChangeHistoryQuery(record.ObjectClass);
          historyChanges = historyQuery.GetChanges(windowStart.AddMinutes(-2), windowEnd.AddMinutes(2));
        }

        foreach (ADChangeElem historyElement in historyChanges)
        {
          if (historyElement.ObjectSid != record.ObjectName)
            continue;

          ADChangeElem groupElement = new ADChangeElem(historyElement);
          groupElement.strObjectTypeInSchema = NetWrixProperties.nwGroupType.ProcessGroupType(groupType);
          groupElement.ctChangeType = kind;
          if (groupElement.ww_timespamp < record.HexTimestamp)
          {
            groupElement.hWhoChanged[user] = record.ChangeTime;
            groupElement.ww_timespamp = record.HexTimestamp;
            groupElement.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
            AddWhereChanged(groupElement.hWhereChanged, user, server);
          }

          // Hashtable.Add throws if the copied element already holds either key.
          ADProp property = new ADProp(StringTable.Get(638481015), groupType);
          groupElement.htRWObjProps.Add(StringTable.Get(638481015), property);
          property = new ADProp(StringTable.Get(638480967), record.ChangeTimeText);
          groupElement.htRWObjProps.Add(StringTable.Get(638480967), property);
          changes.changes.Add(groupElement);
          break;
        }
      }
      return;
    }

    // These IDs map in pairs to Added and Deleted; SIDs are compared ignoring case here, unlike in
    // the other groups.
    if (eventId == 624 || eventId == 630 || eventId == 645 || eventId == 647 || eventId == 4720 || eventId == 4726 || eventId == 4741 || eventId == 4743)
    {
      if (debugMode)
      {
        Trace.TraceInformation(StringTable.Get(638480977));
        Trace.TraceInformation(StringTable.Get(638481095), eventId.ToString());
      }

      ChangeType kind = ChangeType.NoData;
      if (eventId == 624 || eventId == 4720)
        kind = ChangeType.Added;
      else if (eventId == 630 || eventId == 4726)
        kind = ChangeType.Deleted;
      else if (eventId == 645 || eventId == 4741)
        kind = ChangeType.Added;
      else if (eventId == 647 || eventId == 4743)
        kind = ChangeType.Deleted;

      bool found = false;
      bool recreated = false;
      ADChangeElem deletedElement = null;
      foreach (ADChangeElem element in changes.changes)
      {
        if (string.Compare(element.ObjectSid, record.ObjectName, true) != 0)
          continue;

        if (element.ctChangeType == kind)
        {
          element.hWhoChanged[user] = record.ChangeTime;
          element.ww_timespamp = record.HexTimestamp;
          element.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
          AddWhereChanged(element.hWhereChanged, user, server);
          found = true;
          break;
        }

        // When a Deleted record is older than an Added element with the same SID, a copy of that
        // element is kept so that a separate Deleted change can be added. Example: a record at
        // 10:00 against an Added element at 10:05.
        if (kind == ChangeType.Deleted && element.ctChangeType == ChangeType.Added && record.ChangeTime < element.@when)
        {
          recreated = true;
          deletedElement = new ADChangeElem(element);
        }
      }

      // History is searched only when no element of the same kind was found. This is independent
      // of the deletion copy, and both can be added.
      if (!found && allowNewElements)
      {
        if (historyQuery == null)
        {
          historyQuery = new ChangeHistoryQuery(record.ObjectClass);
          historyChanges = historyQuery.GetChanges(windowStart.AddMinutes(-2), windowEnd.AddMinutes(2));
        }

        if (historyChanges.Count != 0)
        {
          foreach (ADChangeElem historyElement in historyChanges)
          {
            if (historyElement.ObjectSid != record.ObjectName)
              continue;

            ADChangeElem accountElement = new ADChangeElem(historyElement);
            accountElement.ctChangeType = kind;
            if (accountElement.ww_timespamp < record.HexTimestamp)
            {
              accountElement.hWhoChanged[user] = record.ChangeTime;
              accountElement.ww_timespamp = record.HexTimestamp;
              accountElement.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
              AddWhereChanged(accountElement.hWhereChanged, user, server);
            }
            changes.changes.Add(accountElement);
            break;
          }
        }
      }

      // The copy gets only this record's user, server and time, replacing those it carried from
      // the Added element.
      if (recreated)
      {
        deletedElement.ctChangeType = ChangeType.Deleted;
        deletedElement.hWhoChanged.Clear();
        deletedElement.hWhoChanged[user] = record.ChangeTime;
        deletedElement.hWhereChanged.Clear();
        List<string> servers = new List<string>();
        servers.Add(server);
        deletedElement.hWhereChanged.Add(user, servers);
        deletedElement.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
        changes.changes.Add(deletedElement);
      }
      return;
    }

    // The stateDetail goes on the first modified element with this SID and is dropped when there
    // is none, even with allowNewElements.
    if (eventId == 626 || eventId == 629 || eventId == 4722 || eventId == 4725)
    {
      ADChangeDetails stateDetail = new ADChangeDetails();
      stateDetail.hWhoChanged[user] = record.ChangeTime;
      stateDetail.ww_timespamp = record.HexTimestamp;
      stateDetail.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
      AddWhereChanged(stateDetail.hWhereChanged, user, server);

      if (eventId == 626 || eventId == 4722)
        stateDetail.strPropName = StringTable.Get(638480901);
      else if (eventId == 629 || eventId == 4725)
        stateDetail.strPropName = StringTable.Get(638481384);

      stateDetail.strPropName_Full = StringTable.Get(638453181);
      stateDetail.bShowOnlyPropName = true;
      stateDetail.bFromEvent = true;
      stateDetail.strOmitDetail = StringTable.Get(638453181);

      AddToModifiedElem(changes, record, stateDetail, user);
      return;
    }

    // Works like the state IDs, except that with allowNewElements an element is created when none
    // matched. The server list stays on the lockDetail.
    if (eventId == 644 || eventId == 671 || eventId == 4740 || eventId == 4767)
    {
      ADChangeDetails lockDetail = new ADChangeDetails();
      lockDetail.hWhoChanged[user] = record.ChangeTime;
      lockDetail.ww_timespamp = record.HexTimestamp;
      lockDetail.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
      AddWhereChanged(lockDetail.hWhereChanged, user, server);

      if (eventId == 644 || eventId == 4740)
        lockDetail.strPropName = StringTable.Get(638481313);
      else if (eventId == 671 || eventId == 4767)
        lockDetail.strPropName = StringTable.Get(638481287);

      lockDetail.strPropName_Full = StringTable.Get(638481259);
      lockDetail.bShowOnlyPropName = true;
      lockDetail.bFromEvent = true;
      lockDetail.strOmitDetail = StringTable.Get(638481259);

      bool found = AddToModifiedElem(changes, record, lockDetail, user);

      if (!found && allowNewElements)
      {
        ADChangeElem newElement = CreateElemFromEvent(record);
        newElement.hWhoChanged = lockDetail.hWhoChanged;
        newElement.arrDetails.Add(lockDetail);
        changes.changes.Add(newElement);
      }
      return;
    }

    // The first element with this SID and the record's kind takes the type, and gets a groupType
    // property if it lacks one; no author is recorded. No return follows, but none of these IDs
    // matches the checks below.
    if (eventId == 639 || eventId == 4735 || eventId == 641 || eventId == 4737 || eventId == 649 || eventId == 4745 ||
        eventId == 654 || eventId == 4750 || eventId == 659 || eventId == 4755 || eventId == 664 || eventId == 4760)
    {
      foreach (ADChangeElem element in changes.changes)
      {
        if (string.Compare(element.ObjectSid, record.ObjectName) != 0 || element.ctChangeType != record.ChangeKind)
          continue;

        AddWhereChanged(element.hWhereChanged, user, server);
        string groupType = GetGroupTypeName(eventId);
        element.strObjectTypeInSchema = NetWrixProperties.nwGroupType.ProcessGroupType(groupType);
        if (!element.htRWObjProps.Contains(LDAPNames.LDAPName[UserLDAPNames.groupType]))
        {
          ADProp property = new ADProp(LDAPNames.LDAPName[UserLDAPNames.groupType], groupType);
          element.htRWObjProps.Add(LDAPNames.LDAPName[UserLDAPNames.groupType], property);
        }
        break;
      }
    }

    // AttributeName is the old value and ObjectClass the new one. When they are equal, a registry
    // setting of 1 marks the values unknown, and any other value flags the detail deleted.
    if (eventId == 685 || eventId == 4781)
    {
      ADChangeDetails nameDetail = new ADChangeDetails();
      nameDetail.hWhoChanged[user] = record.ChangeTime;
      nameDetail.ww_timespamp = record.HexTimestamp;
      nameDetail.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
      AddWhereChanged(nameDetail.hWhereChanged, user, server);

      nameDetail.strOldVal = record.AttributeName;
      nameDetail.strNewVal = record.ObjectClass;
      if (string.Compare(nameDetail.strNewVal, nameDetail.strOldVal) == 0)
      {
        if (StringFunctions.GetModifiedAndRevertedBackRegisterKeyValue() == 1)
          nameDetail.bValuesUnknown = true;
        else
          nameDetail.bDeleted = true;
      }

      nameDetail.strPropName = StringTable.Get(638481269);
      nameDetail.bFromEvent = true;
      nameDetail.strOmitDetail = StringTable.Get(638481216);
      nameDetail.strPropName_Full = nameDetail.strOmitDetail;
      AddDetailToElem(changes, record, nameDetail, user);
    }
    else if (eventId == 668 || eventId == 4764)
    {
      ADChangeDetails typeDetail = new ADChangeDetails();
      typeDetail.hWhoChanged[user] = record.ChangeTime;
      typeDetail.ww_timespamp = record.HexTimestamp;
      typeDetail.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
      AddWhereChanged(typeDetail.hWhereChanged, user, server);

      // The property name is taken from AttributeName and is shown on its own.
      typeDetail.strPropName = record.AttributeName;
      typeDetail.strPropName_Full = typeDetail.strPropName;
      typeDetail.bShowOnlyPropName = true;
      typeDetail.bFromEvent = true;
      typeDetail.strOmitDetail = StringTable.Get(638481015);
      AddDetailToElem(changes, record, typeDetail, user);
    }
  }

  /// <summary>
  /// Callers pass an empty string for the side that the event does not set.
  /// </summary>
  static void SetMemberValues(ADChangeDetails detail, string newValue, string oldValue, string propertyName)
  {
    detail.strNewVal = newValue;
    detail.strOldVal = oldValue;
    detail.strPropName = propertyName;
  }

  /// <summary>
  /// Appends the detail to the first modified element whose SID matches case-sensitively, and
  /// returns whether one was found. For one object type, part of the property name is replaced on
  /// the detail already in the list. Author, time and the record's detail text change only when the
  /// record is newer by HexTimestamp. The element's server list is left alone.
  /// </summary>
  bool AddToModifiedElem(ADChanges changes, AdChangeRecord record, ADChangeDetails detail, string user)
  {
    bool found = false;
    foreach (ADChangeElem element in changes.changes)
    {
      if (string.Compare(element.ObjectSid, record.ObjectName) != 0 || element.ctChangeType != ChangeType.Modified)
        continue;

      found = true;
      element.arrDetails.Add(detail);
      if (element.strObjectType == StringTable.Get(638481981))
        detail.strPropName = detail.strPropName.Replace(StringTable.Get(638481356), StringTable.Get(638481351));

      if (element.ww_timespamp < record.HexTimestamp)
      {
        element.hWhoChanged[user] = record.ChangeTime;
        element.ww_timespamp = record.HexTimestamp;
        element.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
        if (!string.IsNullOrEmpty(record.GetDetail()))
          element.htObjProps[StringTable.Get(638481366)] = record.GetDetail();
      }
      break;
    }
    return found;
  }

  /// <summary>
  /// Keeps one list of distinct servers per user; the first server for a user creates the list.
  /// </summary>
  static void AddWhereChanged(Hashtable whereChanged, string user, string server)
  {
    if (whereChanged.ContainsKey(user))
    {
      List<string> servers = (List<string>)whereChanged[user];
      if (!servers.Contains(server))
        servers.Add(server);
    }
    else
    {
      List<string> servers = new List<string>();
      servers.Add(server);
      whereChanged.Add(user, servers);
    }
  }

  /// <summary>
  /// Looks the object up by SID in the directory of the domain named by record.ObjectClass. If no
  /// GUID comes back, the path falls back to AttributeName and the GUID to a fixed string. A
  /// missing type gets a fixed default.
  /// </summary>
  ADChangeElem CreateElemFromEvent(AdChangeRecord record)
  {

    ADChangeElem element;
    element = new ADChangeElem();
    FillDomainSid(record.ObjectName, record.ObjectClass, element);

    if (string.IsNullOrEmpty(element.strObjectGuid))
    {

      Trace.TraceWarning(StringTable.Get(638481575));
      element.strObjectPath = record.AttributeName;
      element.strObjectGuid = StringTable.Get(638481517);
    }


    element.strObjectPath_New = element.strObjectPath;
    element.ObjectSid = record.ObjectName;
    element.ctChangeType = record.ChangeKind;
    if (string.IsNullOrEmpty(element.strObjectType))
      element.strObjectType = StringTable.Get(638464307);

    return element;

  }
  /// <summary>
  /// Maps the type change IDs to the same six strings used for creation and deletion; any other ID
  /// gives an empty string.
  /// </summary>
  string GetGroupTypeName(long eventId)
  {

    string groupType = string.Empty;


    if (eventId == 639 || eventId == 4735)
    {
      groupType = StringTable.Get(638481079);
    }
    else if (eventId == 641 || eventId == 4737)
    {
      groupType = StringTable.Get(638481061);
    }
    else if (eventId == 649 || eventId == 4745)
    {
      groupType = StringTable.Get(638481025);
    }
    else if (eventId == 654 || eventId == 4750)
    {
      groupType = StringTable.Get(638460653);
    }
    else if (eventId == 659 || eventId == 4755)
    {
      groupType = StringTable.Get(638481049);
    }
    else if (eventId == 664 || eventId == 4760)
    {
      groupType = StringTable.Get(638452409);
    }


    return groupType;
  }
  /// <summary>
  /// Finds the first element with the SID. If it is an addition or deletion, the detail goes to the
  /// first modified element with that SID, or, with allowNewElements, to a new modified copy of the
  /// found element. If it is modified, the detail goes there directly. Other kinds are passed over,
  /// and with no match the detail is not attached. Author and time change only when the record is
  /// newer by HexTimestamp.
  /// </summary>
  void AddDetailToElem(ADChanges changes, AdChangeRecord record, ADChangeDetails detail, string user)
  {

    foreach (ADChangeElem element in changes.changes)
    {

      if (string.Compare(element.ObjectSid, record.ObjectName) != 0)
        continue;

      if (element.ctChangeType == ChangeType.Added || element.ctChangeType == ChangeType.Deleted)
      {
        bool added = false;
        foreach (ADChangeElem modified in changes.changes)
        {
          if (string.Compare(modified.ObjectSid, record.ObjectName) != 0 || modified.ctChangeType != ChangeType.Modified)
            continue;

          modified.arrDetails.Add(detail);
          if (modified.ww_timespamp < record.HexTimestamp)
          {
            modified.hWhoChanged[(user)] = record.ChangeTime;
            modified.ww_timespamp = record.HexTimestamp;
            modified.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
          }
          added = true;
          break;
        }

        if (!added && allowNewElements)
        {
          ADChangeElem modifiedElement = new ADChangeElem(element);
          modifiedElement.ctChangeType = ChangeType.Modified;
          modifiedElement.arrDetails.Add(detail);
          if (modifiedElement.ww_timespamp < record.HexTimestamp)
          {
            modifiedElement.hWhoChanged[(user)] = record.ChangeTime;
            modifiedElement.ww_timespamp = record.HexTimestamp;
            modifiedElement.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
          }
          changes.changes.Add(modifiedElement);
        }
        return;
      }

      if (element.ctChangeType == ChangeType.Modified)
      {
        element.arrDetails.Add(detail);
        if (element.ww_timespamp < record.HexTimestamp)
        {
          element.hWhoChanged[(user)] = record.ChangeTime;
          element.ww_timespamp = record.HexTimestamp;
          element.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
        }
        return;
      }
    }
  }


  /// <summary>
  /// Keeps the latest change time per user, raises WhenChanged to the newest record and adds the
  /// server. Author values are read back as DateTime, so every entry in hWhoChanged must hold one.
  /// </summary>
  void AddToGPOElem(GPChangeElem gpElement, AdChangeRecord record, string user, string server)
  {

    DateTime previous = DateTime.MinValue;
    if (gpElement.hWhoChanged.Contains(user))
    {
      previous = (DateTime)gpElement.hWhoChanged[(user)];
    }
    if (previous < record.ChangeTime)
    {
      gpElement.hWhoChanged[(user)] = record.ChangeTime;
    }

    if (gpElement.WhenChanged < record.ChangeTime)
    {
      gpElement.WhenChanged = record.ChangeTime;
    }

    if (gpElement.hWhereChanged.ContainsKey(user))
    {
      List<string> servers = (List<string>)gpElement.hWhereChanged[(user)];
      if (!servers.Contains(server))
        servers.Add(server);
    }
    else
    {
      List<string> servers = new List<string>();
      servers.Add(server);
      gpElement.hWhereChanged.Add((user), servers);
    }
  }


  /// <summary>
  /// Raises this user's time on the detail only when the record is later, and adds the server only
  /// in that case. HexTimestamp and the time are advanced separately, whenever the record's
  /// timestamp is higher.
  /// </summary>
  void AddEventDetails(ADChangeDetails detail, AdChangeRecord record, string user, string server)
  {

    if (debugMode)
    {
      Trace.TraceInformation(StringTable.Get(638481197));
      Trace.TraceInformation(StringTable.Get(638481160), record.ChangeTime.ToString());
    }

    DateTime previous = DateTime.MinValue;
    if (detail.hWhoChanged.Contains(user))
    {
      previous = (DateTime)detail.hWhoChanged[(user)];

      if (debugMode)
      {
        Trace.TraceInformation(StringTable.Get(638481173), previous.ToString());
      }

    }

    if (previous < record.ChangeTime)
    {

      detail.hWhoChanged[(user)] = record.ChangeTime;

      if (debugMode)
      {
        Trace.TraceInformation(StringTable.Get(638480612), user);
      }


      if (detail.hWhereChanged.ContainsKey(user))
      {
        List<string> servers = (List<string>)detail.hWhereChanged[(user)];
        if (!servers.Contains(server))
          servers.Add(server);
      }
      else
      {
        List<string> servers = new List<string>();
        servers.Add(server);
        detail.hWhereChanged.Add((user), servers);
      }

    }


    if (detail.ww_timespamp < record.HexTimestamp)
    {
      detail.ww_timespamp = record.HexTimestamp;
      detail.@when = ADSnapshot.ParseDateTime(record.ChangeTimeText);
    }

  }

  /// <summary>
  /// Fills the element's GUID, type and path from a directory search by SID. Domain parameters are
  /// cached in the static tables. A failed domain lookup is cached with empty names and returns
  /// without touching the element, and an empty LDAP name skips the search.
  /// </summary>
  void FillDomainSid(string sid, string domain, ADChangeElem element)
  {

    string dnsName = string.Empty;
    string ldapName = string.Empty;
    string objectGuid = string.Empty;
    string objectPath = string.Empty;
    string objectClass = string.Empty;
    if (domainPaths.ContainsKey(domain))
    {
      if (domainPaths[domain] == null)
        ldapName = string.Empty;
      else
        ldapName = domainPaths[domain].ToString();


      // domainNames may lack the key; the Hashtable indexer then returns null, which is read as
      // empty.
      if (domainNames[domain] == null)
        dnsName = string.Empty;
      else
        dnsName = domainNames[domain].ToString();

    }
    else
    {

      try
      {
        EllaVanLib.AD_Utils.GetDomainParameters(domain, ref dnsName, ref ldapName);
      }
      catch (System.Exception ex)
      {
        Trace.TraceError(StringTable.Get(638480629), sid, ex.Message, ex.StackTrace);


        if (dnsName == null)
          dnsName = string.Empty;

        if (ldapName == null)
          ldapName = string.Empty;


        domainPaths[domain] = ldapName;

        // An existing entry, such as a null stored by ResolveDomainName, is kept.
        if (!domainNames.ContainsKey(domain))
          domainNames[domain] = dnsName;

        return;
      }


      domainPaths[domain] = ldapName;

      if (!domainNames.ContainsKey(domain))
        domainNames[domain] = dnsName;
    }


    if (!string.IsNullOrEmpty(ldapName))
    {

      Trace.TraceInformation(StringTable.Get(638480532), dnsName);
      try
      {

        string searchRootPath = string.Format(StringTable.Get(638457908), ldapName);
        DirectoryEntry searchRoot = new DirectoryEntry(searchRootPath);


        DirectorySearcher searcher = new DirectorySearcher(searchRoot);

        // The filter is built from the SID. Three properties are loaded, and only the first hit is
        // read.
        searcher.Filter = string.Format(StringTable.Get(638480444), sid);


        searcher.PropertiesToLoad.Add(StringTable.Get(638458506));
        searcher.PropertiesToLoad.Add(StringTable.Get(638480392));
        searcher.PropertiesToLoad.Add(StringTable.Get(638480838));


        searcher.SearchScope = SearchScope.Subtree;

        SearchResult result;
        try
        {
          result = searcher.FindOne();
        }
        finally
        {
          // Searcher and root are disposed as soon as FindOne returns or throws.
          searchRoot.Dispose();
          searcher.Dispose();
        }

        string distinguishedName = string.Empty;

        // A null result throws here and lands in the catch below, which clears the element's
        // fields.
        foreach (object value in result.Properties[StringTable.Get(638458506)])
        {

          // Each value is followed by the same StringTable entry, and the final character is cut
          // off after the loop.
          distinguishedName = distinguishedName + Convert.ToString(value) + StringTable.Get(638458072);

        }

        distinguishedName = distinguishedName.Remove(distinguishedName.Length - 1);

        objectPath = AD_Utils.DNToObjectPath(distinguishedName, dnsName);

        objectGuid = string.Empty;

        foreach (object value in result.Properties[StringTable.Get(638480392)])
        {

          byte[] bytes = (byte[])value;

          string guidText = string.Empty;
          for (int i = 0; i <= bytes.Length - 1; i++)
          {

            // Each byte is formatted with one of two format strings, chosen by whether it is above
            // 15. The text is parsed as a Guid, converted through GuidToBinaryString, stripped of
            // separators and parsed again. With several values, the last one wins.
            guidText += bytes[i] > 15 ? string.Format(StringTable.Get(638480878), bytes[i])
                                       : string.Format(StringTable.Get(638480409), bytes[i]);

          }


          Guid rawGuid = new Guid(guidText);

          guidText = rawGuid.ToString();

          string convertedText;


          convertedText = ADChangeApplier.GuidToBinaryString(guidText);
          convertedText = convertedText.Replace(StringTable.Get(638457612), string.Empty);


          Guid convertedGuid = new Guid(convertedText);

          objectGuid = convertedGuid.ToString();

        }

        if (result.Properties.Contains(StringTable.Get(638480838)))
        {

          foreach (object value in result.Properties[StringTable.Get(638480838)])
          {

            objectClass = objectClass + Convert.ToString(value) + StringTable.Get(638458072);
          }
        }
        if (!string.IsNullOrEmpty(objectClass))
        {
          objectClass = objectClass.Remove(objectClass.Length - 1);


          // Of several classes, only the last is kept: three values give the third.
          string[] classes = objectClass.Split(StringTable.Get(638458072).ToCharArray());
          objectClass = classes[classes.Length - 1];
        }


        element.strObjectGuid = objectGuid;
        element.strObjectType = objectClass;

        element.strObjectPath = AD_Utils.EscapeString(objectPath);


      }
      catch (System.Exception ex)
      {
        // Any search failure clears path, type and GUID, which makes CreateElemFromEvent fall
        // back.
        Trace.TraceError(StringTable.Get(638480866) + ex.ToString());
        element.strObjectPath = string.Empty;
        element.strObjectType = string.Empty;
        element.strObjectGuid = string.Empty;

      }


    }

  }

  /// <summary>
  /// True only at verbose trace level; it guards the extra debug traces.
  /// </summary>
  bool debugMode
  {

    get
    {
      return TraceHelper.TraceLevel == TraceLevel.Verbose;
    }
  }

  /// <summary>
  /// Reads the setting once per instance, starting from a fixed default and reading the domain's
  /// value when domainName is set. A non-empty cached value stays, so a call made before
  /// ProcessChangeFiles sets domainName can fix the default for good. Read errors are logged and
  /// the default kept. Returns true only on an exact, case-sensitive match.
  /// </summary>
  public bool HasRegistryKey()
  {

    if (string.IsNullOrEmpty(registryValue))
    {
      try
      {

        registryValue = StringTable.Get(638452344);
        if (!string.IsNullOrEmpty(domainName))
        {

          string objectName = RegistryMethods.GetEncodedManagedObjectName(domainName);


          string value = RegistryMethods.GetRegistryKey(objectName, string.Empty, RegistryKeys.hkNetWrixDomainPasswordPolicies.ToString());

          if (null != value)
          {
            registryValue = value;
          }
        }
      }
      catch (System.Exception ex)
      {
        Trace.TraceWarning(StringTable.Get(638468602), ex.ToString());
      }

    }


    return string.Compare(registryValue, StringTable.Get(638461191)) == 0;

  }



  /// <summary>
  /// Pairs a change with its path for movedEntries. Equality, which List.Contains uses, compares
  /// Path only and ignores Change.
  /// </summary>
  public sealed class PathEntry : IEquatable<PathEntry>
  {
    public ADChangeElem Change = null;
    public string Path = null;

    public PathEntry(string path)
    {
      Path = path;
    }

    public PathEntry() { }

    public bool Equals(PathEntry other)
    {
      return Path.Equals(other.Path);
    }

    public PathEntry CreateEntry(string path)
    {
      return new PathEntry();
    }


  }



}
