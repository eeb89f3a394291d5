using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Security.Principal;
using ADCRLib.Filter;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;

namespace ADCRLib
{
	/// <summary>
	/// Compares two directory snapshots (SnapshotFile) into ADChanges: objects added, deleted,
	/// moved or renamed, and modified, each modified one with a detail per changed attribute
	/// holding the old and new values. Objects are matched by their GUID (by DN where a snapshot
	/// has none). Also the list files that the reports filter and name things with: omit lists,
	/// property-name maps, the monitored groups.
	/// </summary>
	public class ADChangeBuilder
	{
		/// <summary>Values longer than this are shortened for display (not in the restore wizard).</summary>
		public const int MaxShownValueLength = 1024;
		/// <summary>List file of the monitored groups (one name a line) beside the program.</summary>
		public const string MemberOfListName = "MemberOf.txt";

		/// <summary>
		/// Object key (GUID, else DN, in lower case) to its parent's object path, from the last
		/// snapshot loaded by FillParentGUIDs or Compare2; null until one is loaded.
		/// </summary>
		public static Hashtable m_ParentsGUIDs;

		readonly CTaskInfo taskInfo;
		readonly Hashtable omitObjectTypes = new Hashtable();
		readonly Hashtable omitObjects = new Hashtable();
		readonly Hashtable omitProperties = new Hashtable();
		bool noDirectory;

		/// <summary>Decides which objects and attributes are compared; null compares everything.</summary>
		public IPropertiesFilter PropertiesFilter;
		/// <summary>Values are kept whole for restoring them, not shortened for display.</summary>
		public bool isRestoreWizard;
		/// <summary>Enabled user accounts in the newer snapshot of the last Compare2.</summary>
		public int Enabled_Accounts_Count;
		/// <summary>Progress window the comparison reports to (one step per object); may be null.</summary>
		public ProgressBarF pbar;
		/// <summary>The monitored groups: name (as listed) to itself.</summary>
		public Hashtable MemberOftxt = new Hashtable(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// A builder for the task's domain, with the domain's lists (object types, objects and
		/// properties never reported; monitored groups) read from beside the program.
		/// </summary>
		public ADChangeBuilder(CTaskInfo taskInfo)
		{
			this.taskInfo = taskInfo;
			string domain = taskInfo != null ? taskInfo.strDomainName : null;
			OmitElementsToHash(GetFilePathByExecModule(StringTable.bzt(638513707), domain), omitObjectTypes);
			OmitElementsToHash(GetFilePathByExecModule(StringTable.bzt(638513678), domain), omitObjects);
			OmitElementsToHash(GetFilePathByExecModule(StringTable.bzt(638514167), domain), omitProperties);
			string memberOf = GetFilePathByExecModule(MemberOfListName, domain);
			if (File.Exists(memberOf))
			{
				foreach (string line in File.ReadAllLines(memberOf))
				{
					string group = line.Trim();
					if (group.Length > 0 && !group.StartsWith("#"))
						MemberOftxt[group] = group;
				}
			}
		}

		#region Comparing snapshots

		/// <summary>The changes from snapshot file oldSnapshot to newSnapshot (see the class).</summary>
		public ADChanges Compare(string oldSnapshot, string newSnapshot)
		{
			return Compare(SnapshotFile.Load(oldSnapshot), SnapshotFile.Load(newSnapshot));
		}

		/// <summary>
		/// Compare, and besides: counts the enabled user accounts of the newer snapshot
		/// (Enabled_Accounts_Count) and keeps every object's parent path (m_ParentsGUIDs), the
		/// deleted ones' from the older snapshot.
		/// </summary>
		public ADChanges Compare2(string oldSnapshot, string newSnapshot)
		{
			SnapshotFile older = SnapshotFile.Load(oldSnapshot);
			SnapshotFile newer = SnapshotFile.Load(newSnapshot);
			ADChanges changes = Compare(older, newer);
			Enabled_Accounts_Count = CountEnabledAccounts(newer);
			Hashtable parents = new Hashtable();
			AddParents(parents, older);
			AddParents(parents, newer);
			m_ParentsGUIDs = parents;
			return changes;
		}

		ADChanges Compare(SnapshotFile older, SnapshotFile newer)
		{
			ADChanges changes = new ADChanges();
			ADChangeElem.RepHeader header = new ADChangeElem.RepHeader();
			header.configurationDN = newer.ConfigurationDN;
			header.schemaDN = newer.SchemaDN;
			string domain = newer.Domain.Length > 0 ? newer.Domain : older.Domain;
			int done = 0;
			if (pbar != null)
			{
				pbar.min = 0;
				pbar.max = Math.Max(1, older.Objects.Count + newer.Objects.Count);
				pbar.ShowProgress(0, string.Empty);
			}

			foreach (SnapshotObject oldObject in older.Objects.Values)
			{
				if (Step(ref done))
					return changes;
				SnapshotObject newObject;
				newer.Objects.TryGetValue(oldObject.Key, out newObject);
				if (!IsCompared(oldObject) && (newObject == null || !IsCompared(newObject)))
					continue;
				ADChangeElem change = newObject == null
					? MakeWhole(oldObject, domain, ChangeType.Deleted)
					: MakeModified(oldObject, newObject, domain);
				if (change == null)
					continue;
				change.m_RepHeader = new ADChangeElem.RepHeader(header);
				changes.changes.Add(change);
			}
			foreach (SnapshotObject newObject in newer.Objects.Values)
			{
				if (Step(ref done))
					return changes;
				if (older.Objects.ContainsKey(newObject.Key) || !IsCompared(newObject))
					continue;
				ADChangeElem change = MakeWhole(newObject, domain, ChangeType.Added);
				change.m_RepHeader = new ADChangeElem.RepHeader(header);
				changes.changes.Add(change);
			}
			changes.Refresh();
			Trace.TraceInformation("Snapshots compared: {0} added, {1} modified, {2} removed", changes.added, changes.modified, changes.removed);
			return changes;
		}

		/// <summary>
		/// Counts one object on the progress window. True when the window was cancelled: the
		/// comparison then stops, and its caller, seeing the cancel, drops the partial result.
		/// </summary>
		bool Step(ref int done)
		{
			done++;
			if (pbar == null)
				return false;
			if (pbar.doCancel)
				return true;
			if (done % 100 == 0 || done == pbar.max)
				pbar.ShowProgress(done, string.Empty);
			return false;
		}

		bool IsCompared(SnapshotObject item)
		{
			return PropertiesFilter == null || PropertiesFilter.IsObjectCompared(item.ObjectClass, item.DN);
		}

		bool IsPropertyCompared(string name)
		{
			return PropertiesFilter == null || PropertiesFilter.IsPropertyCompared(name);
		}

		ADChangeElem NewElement(SnapshotObject item, string domain)
		{
			ADChangeElem change = new ADChangeElem();
			change.strObjectPath = AD_Utils.DNToObjectPath(item.DN, domain);
			change.strObjectPath_New = change.strObjectPath;
			change.strObjectType = item.ObjectClass;
			change.strObjectTypeInSchema = item.ObjectClass.ToLowerInvariant();
			change.strObjectGuid = item.Guid;
			change.ObjectSid = SidText(item.GetValue("objectsid"));
			change.WhenChanged = WhenChangedOf(item);
			return change;
		}

		/// <summary>An added or deleted object, with a detail per attribute it has (new or old side).</summary>
		ADChangeElem MakeWhole(SnapshotObject item, string domain, ChangeType kind)
		{
			ADChangeElem change = NewElement(item, domain);
			change.ctChangeType = kind;
			// A deletion's time is not the object's last change.
			if (kind == ChangeType.Deleted)
				change.WhenChanged = string.Empty;
			List<string> none = new List<string>();
			foreach (KeyValuePair<string, List<string>> property in item.Properties)
			{
				if (!IsPropertyCompared(property.Key))
					continue;
				ADChangeDetails detail = kind == ChangeType.Added
					? MakeDetail(property.Key, none, property.Value)
					: MakeDetail(property.Key, property.Value, none);
				detail.WhenChanged = change.WhenChanged;
				change.arrDetails.Add(detail);
			}
			return change;
		}

		/// <summary>
		/// A changed object, or null when nothing compared changed. A new DN makes it a move
		/// (other parent), a rename (other name) or both, with a "distinguishedName" detail
		/// carrying the old and new DN.
		/// </summary>
		ADChangeElem MakeModified(SnapshotObject oldObject, SnapshotObject newObject, string domain)
		{
			ADChangeElem change = NewElement(newObject, domain);
			change.strObjectPath = AD_Utils.DNToObjectPath(oldObject.DN, domain);
			change.ctChangeType = ChangeType.Modified;
			List<string> none = new List<string>();
			SortedDictionary<string, bool> names = new SortedDictionary<string, bool>(StringComparer.Ordinal);
			foreach (string name in oldObject.Properties.Keys)
				names[name] = true;
			foreach (string name in newObject.Properties.Keys)
				names[name] = true;
			foreach (string name in names.Keys)
			{
				if (!IsPropertyCompared(name))
					continue;
				List<string> oldValues, newValues;
				if (!oldObject.Properties.TryGetValue(name, out oldValues))
					oldValues = none;
				if (!newObject.Properties.TryGetValue(name, out newValues))
					newValues = none;
				if (SameValues(oldValues, newValues))
					continue;
				ADChangeDetails detail = MakeDetail(name, oldValues, newValues);
				detail.WhenChanged = change.WhenChanged;
				change.arrDetails.Add(detail);
			}
			if (!string.Equals(oldObject.DN, newObject.DN, StringComparison.OrdinalIgnoreCase))
			{
				bool moved = !string.Equals(SnapshotFile.ParentOf(oldObject.DN), SnapshotFile.ParentOf(newObject.DN), StringComparison.OrdinalIgnoreCase);
				bool renamed = !string.Equals(SnapshotFile.RdnOf(oldObject.DN), SnapshotFile.RdnOf(newObject.DN), StringComparison.OrdinalIgnoreCase);
				change.ctChangeType = moved && renamed ? ChangeType.ctMovedAndRenamed : (moved ? ChangeType.ctMove : ChangeType.ctRename);
				ADChangeDetails path = MakeDetail("distinguishedName", new List<string> { oldObject.DN }, new List<string> { newObject.DN });
				path.intObjectPath = 1;
				path.WhenChanged = change.WhenChanged;
				change.arrDetails.Insert(0, path);
			}
			return change.arrDetails.Count == 0 ? null : change;
		}

		static bool SameValues(List<string> oldValues, List<string> newValues)
		{
			if (oldValues.Count != newValues.Count)
				return false;
			List<string> a = new List<string>(oldValues);
			List<string> b = new List<string>(newValues);
			a.Sort(StringComparer.Ordinal);
			b.Sort(StringComparer.Ordinal);
			for (int i = 0; i < a.Count; i++)
			{
				if (!string.Equals(a[i], b[i], StringComparison.Ordinal))
					return false;
			}
			return true;
		}

		/// <summary>
		/// A detail for one attribute. With at most one value on each side the old and new values
		/// are those values; otherwise (bMulti) the old value lists the values removed and the new
		/// one the values added, joined by EllaVanCommon.Common.C_STR_NWValSep.
		/// </summary>
		ADChangeDetails MakeDetail(string name, List<string> oldValues, List<string> newValues)
		{
			ADChangeDetails detail = new ADChangeDetails();
			detail.strPropName = name;
			detail.strPropName_Full = name;
			string oldText, newText;
			if (oldValues.Count <= 1 && newValues.Count <= 1)
			{
				oldText = oldValues.Count == 1 ? oldValues[0] : string.Empty;
				newText = newValues.Count == 1 ? newValues[0] : string.Empty;
			}
			else
			{
				detail.bMulti = true;
				List<string> removed = oldValues.FindAll(v => !newValues.Contains(v));
				List<string> added = newValues.FindAll(v => !oldValues.Contains(v));
				oldText = string.Join(EllaVanCommon.Common.C_STR_NWValSep, removed.ToArray());
				newText = string.Join(EllaVanCommon.Common.C_STR_NWValSep, added.ToArray());
			}
			detail.bOldEmpty = oldValues.Count == 0;
			detail.bNewEmpty = newValues.Count == 0;
			detail.bNovalue = detail.bOldEmpty && detail.bNewEmpty;
			detail.strOldVal_Full = detail.strOldValOrigin = oldText;
			detail.strNewValOrigin = newText;
			detail.strOldVal = Shown(oldText);
			detail.strNewVal = Shown(newText);
			return detail;
		}

		string Shown(string value)
		{
			if (isRestoreWizard || value.Length <= MaxShownValueLength)
				return value;
			return value.Substring(0, MaxShownValueLength) + "...";
		}

		/// <summary>The object's whenChanged, or the directory's modifyTimestamp where it has none.</summary>
		static string WhenChangedOf(SnapshotObject item)
		{
			string when = item.GetValue("whenchanged");
			return when.Length > 0 ? when : item.GetValue("modifytimestamp");
		}

		/// <summary>objectSid as the snapshot keeps it (base64 of the binary SID) as S-1-… text; a value that is no SID is returned as it is.</summary>
		internal static string SidText(string base64)
		{
			if (string.IsNullOrEmpty(base64))
				return string.Empty;
			try
			{
				return new SecurityIdentifier(Convert.FromBase64String(base64), 0).Value;
			}
			catch (Exception)
			{
				return base64;
			}
		}

		/// <summary>
		/// Enabled user accounts of a snapshot: objects of a user or person class (not computers)
		/// whose userAccountControl, where they have one, has the disabled flag (2) clear.
		/// </summary>
		static int CountEnabledAccounts(SnapshotFile snapshot)
		{
			int count = 0;
			foreach (SnapshotObject item in snapshot.Objects.Values)
			{
				List<string> classes;
				if (!item.Properties.TryGetValue("objectclass", out classes))
					continue;
				bool account = false, computer = false;
				foreach (string c in classes)
				{
					if (string.Equals(c, "computer", StringComparison.OrdinalIgnoreCase))
						computer = true;
					else if (string.Equals(c, "user", StringComparison.OrdinalIgnoreCase) || string.Equals(c, "person", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(c, "inetOrgPerson", StringComparison.OrdinalIgnoreCase))
						account = true;
				}
				if (!account || computer)
					continue;
				string control = item.GetValue("useraccountcontrol");
				int flags;
				if (control.Length > 0 && int.TryParse(control, out flags) && (flags & 2) != 0)
					continue;
				count++;
			}
			return count;
		}

		static void AddParents(Hashtable parents, SnapshotFile snapshot)
		{
			foreach (SnapshotObject item in snapshot.Objects.Values)
			{
				string parent = item.ParentDN;
				parents[item.Key] = parent.Length > 0 ? AD_Utils.DNToObjectPath(parent, snapshot.Domain) : string.Empty;
			}
		}

		/// <summary>Keeps the parent path of every object of a snapshot file in m_ParentsGUIDs (see there).</summary>
		public void FillParentGUIDs(string snapshotPath)
		{
			Hashtable parents = new Hashtable();
			AddParents(parents, SnapshotFile.Load(snapshotPath));
			m_ParentsGUIDs = parents;
		}

		#endregion

		#region After the comparison

		/// <summary>
		/// Readies the details for the reports: the LDAP name is kept in strPropName_Full, details
		/// of properties in the domain's never-report list are marked omitted
		/// (strOmitDetail, which ChangeListUtil.MarkOmittedDetailsDeleted acts on), and an object
		/// without a class gets it from its own objectClass detail or, unless FakeADDumper was
		/// called, from the directory.
		/// </summary>
		public void ProcessPropNames(ADChanges changes)
		{
			if (changes == null || changes.changes == null)
				return;
			foreach (ADChangeElem change in changes.changes)
			{
				if (string.IsNullOrEmpty(change.strObjectType))
					change.strObjectType = ClassOf(change);
				foreach (ADChangeDetails detail in change.arrDetails)
				{
					if (string.IsNullOrEmpty(detail.strPropName_Full))
						detail.strPropName_Full = detail.strPropName;
					if (OmitElement(detail.strPropName_Full, omitProperties))
						detail.strOmitDetail = StringTable.bzt(638523861);
				}
			}
		}

		string ClassOf(ADChangeElem change)
		{
			foreach (ADChangeDetails detail in change.arrDetails)
			{
				if (string.Equals(detail.strPropName_Full, "objectclass", StringComparison.OrdinalIgnoreCase))
				{
					string values = detail.strNewValOrigin.Length > 0 ? detail.strNewValOrigin : detail.strOldValOrigin;
					string[] classes = values.Split(new string[] { EllaVanCommon.Common.C_STR_NWValSep }, StringSplitOptions.RemoveEmptyEntries);
					if (classes.Length > 0)
						return classes[classes.Length - 1];
				}
			}
			if (noDirectory || taskInfo == null || string.IsNullOrEmpty(change.strObjectPath_New))
				return string.Empty;
			try
			{
				// The path's last name is searched for, and the object whose path matches is taken.
				string path = change.strObjectPath_New;
				int slash = path.LastIndexOf('/');
				string name = LDAPOperations.LDAPQueries.EscapeFilterValue(path.Substring(slash + 1).Replace("\\/", "/"));
				using (DirectoryEntry root = AD_Utils.GetDomainEntry(taskInfo.strDomainName, null))
				using (DirectorySearcher searcher = new DirectorySearcher(root, "(|(cn=" + name + ")(ou=" + name + ")(name=" + name + ")(dc=" + name + "))"))
				{
					searcher.PropertiesToLoad.Add("objectClass");
					foreach (SearchResult result in searcher.FindAll())
					{
						if (!string.Equals(AD_Utils.DNToObjectPath(ADSnapshot.DNOfPath(result.Path), taskInfo.strDomainName), path, StringComparison.OrdinalIgnoreCase))
							continue;
						ResultPropertyValueCollection classes = result.Properties["objectClass"];
						return classes.Count > 0 ? classes[classes.Count - 1].ToString() : string.Empty;
					}
				}
				return string.Empty;
			}
			catch (Exception e)
			{
				Trace.TraceWarning("Class of {0} not read: {1}", change.strObjectPath_New, e.Message);
				return string.Empty;
			}
		}

		/// <summary>ProcessPropNames then works from the changes alone and never reads the directory.</summary>
		public void FakeADDumper()
		{
			noDirectory = true;
		}

		/// <summary>
		/// For the restore wizard: a detail's values become the whole values read from the
		/// snapshots, not the shortened or resolved ones shown in reports, so they can be written
		/// back.
		/// </summary>
		public void MapPropertyValuesForRestoreWizard(ADChangeDetails detail)
		{
			if (!string.IsNullOrEmpty(detail.strOldVal_Full))
				detail.strOldVal = detail.strOldVal_Full;
			else if (!string.IsNullOrEmpty(detail.strOldValOrigin))
				detail.strOldVal = detail.strOldValOrigin;
			if (!string.IsNullOrEmpty(detail.strNewValOrigin))
				detail.strNewVal = detail.strNewValOrigin;
		}

		/// <summary>
		/// Drops from each list (ADChangeElem items) the changes of object types and objects in
		/// the domain's never-report lists, and the details of never-reported properties.
		/// </summary>
		public void OmitChanges(ArrayList changes, ArrayList configurationChanges, ArrayList schemaChanges)
		{
			foreach (ArrayList list in new ArrayList[] { changes, configurationChanges, schemaChanges })
			{
				if (list == null)
					continue;
				for (int i = list.Count - 1; i >= 0; i--)
				{
					ADChangeElem change = list[i] as ADChangeElem;
					if (change == null)
						continue;
					if (OmitElement(change.strObjectType, omitObjectTypes) || OmitElement(change.strObjectPath, omitObjects))
					{
						list.RemoveAt(i);
						continue;
					}
					for (int j = change.arrDetails.Count - 1; j >= 0; j--)
					{
						ADChangeDetails detail = (ADChangeDetails)change.arrDetails[j];
						if (OmitElement(detail.strPropName_Full, omitProperties) || OmitElement(detail.strPropName, omitProperties))
							change.arrDetails.RemoveAt(j);
					}
				}
			}
		}

		/// <summary>
		/// Removes the details marked bDeleted, then the modified (or moved, renamed) objects
		/// left without details, and counts the changes again.
		/// </summary>
		public static void Applay_bDeleted(ADChanges changes)
		{
			if (changes == null || changes.changes == null)
				return;
			for (int i = changes.changes.Count - 1; i >= 0; i--)
			{
				ADChangeElem change = changes.changes[i] as ADChangeElem;
				if (change == null || change.arrDetails == null)
					continue;
				int before = change.arrDetails.Count;
				for (int j = before - 1; j >= 0; j--)
				{
					ADChangeDetails detail = change.arrDetails[j] as ADChangeDetails;
					if (detail != null && detail.bDeleted)
						change.arrDetails.RemoveAt(j);
				}
				if (before > 0 && change.arrDetails.Count == 0 && change.ctChangeType != ChangeType.Added && change.ctChangeType != ChangeType.Deleted)
					changes.changes.RemoveAt(i);
			}
			changes.Refresh();
		}

		/// <summary>
		/// Where an audit event gave a detail for a property that the snapshot comparison already
		/// reports on the same object, the snapshot's detail stays (it has the real values) and
		/// takes the event's authors, times and servers when it has none; the event's detail goes.
		/// </summary>
		public static void FilterEventBasedChanges(ADChanges changes)
		{
			if (changes == null || changes.changes == null)
				return;
			foreach (ADChangeElem change in changes.changes)
			{
				foreach (ADChangeDetails fromEvent in change.arrDetails)
				{
					if (!fromEvent.bFromEvent || fromEvent.bDeleted)
						continue;
					foreach (ADChangeDetails fromSnapshot in change.arrDetails)
					{
						if (fromSnapshot.bFromEvent || fromSnapshot.bDeleted
							|| !string.Equals(fromSnapshot.strPropName_Full, fromEvent.strPropName_Full, StringComparison.OrdinalIgnoreCase))
							continue;
						if (fromSnapshot.hWhoChanged.Count == 0)
						{
							fromSnapshot.hWhoChanged = (Hashtable)fromEvent.hWhoChanged.Clone();
							fromSnapshot.hWhereChanged = (Hashtable)fromEvent.hWhereChanged.Clone();
							if (fromSnapshot.when == DateTime.MinValue)
								fromSnapshot.when = fromEvent.when;
						}
						fromEvent.bDeleted = true;
						break;
					}
				}
			}
			Applay_bDeleted(changes);
		}

		#endregion

		#region List files

		/// <summary>
		/// Path of a list file beside the program: the domain's own copy in a folder named after
		/// the domain when there is one, else the common one (which need not exist).
		/// </summary>
		public static string GetFilePathByExecModule(string fileName, string domainName)
		{
			string folder = Path.GetDirectoryName(typeof(ADChangeBuilder).Assembly.Location);
			if (!string.IsNullOrEmpty(domainName))
			{
				string own = Path.Combine(Path.Combine(folder, domainName), fileName);
				if (File.Exists(own))
					return own;
			}
			return Path.Combine(folder, fileName);
		}

		/// <summary>
		/// Reads a property-name list into the two tables: each line "name = shown name" or
		/// "name = shown name | value type" puts the shown name in propsmap and the value type in
		/// propnames, under the name in lower case. Blank lines and lines starting with '#' or ';'
		/// are skipped; a missing file adds nothing.
		/// </summary>
		public static void PropnamesToHash(string filePath, Hashtable propsmap, Hashtable propnames)
		{
			foreach (string line in ReadListLines(filePath))
			{
				int eq = line.IndexOf('=');
				if (eq <= 0)
					continue;
				string name = line.Substring(0, eq).Trim().ToLowerInvariant();
				string rest = line.Substring(eq + 1);
				int bar = rest.IndexOf('|');
				string shown = (bar < 0 ? rest : rest.Substring(0, bar)).Trim();
				if (propsmap != null && shown.Length > 0)
					propsmap[name] = shown;
				if (propnames != null && bar >= 0 && rest.Substring(bar + 1).Trim().Length > 0)
					propnames[name] = rest.Substring(bar + 1).Trim();
			}
		}

		/// <summary>
		/// Reads an omit list into the table: each line is a name or pattern ('*' any text, '?'
		/// one character), kept under its lower case text. Blank lines and lines starting with '#'
		/// or ';' are skipped; a missing file adds nothing.
		/// </summary>
		public static void OmitElementsToHash(string filePath, Hashtable omits)
		{
			if (omits == null)
				return;
			foreach (string line in ReadListLines(filePath))
				omits[line.ToLowerInvariant()] = line;
		}

		static List<string> ReadListLines(string filePath)
		{
			List<string> lines = new List<string>();
			if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
				return lines;
			foreach (string raw in File.ReadAllLines(filePath))
			{
				string line = raw.Trim();
				if (line.Length > 0 && line[0] != '#' && line[0] != ';')
					lines.Add(line);
			}
			return lines;
		}

		/// <summary>Whether the text matches a name or pattern of the omit table, ignoring case.</summary>
		public static bool OmitElement(string text, Hashtable omits)
		{
			if (string.IsNullOrEmpty(text) || omits == null || omits.Count == 0)
				return false;
			string lower = text.ToLowerInvariant();
			if (omits.ContainsKey(lower))
				return true;
			foreach (object key in omits.Keys)
			{
				if (AD_Utils.IsInWildcards(lower, key.ToString()))
					return true;
			}
			return false;
		}

		/// <summary>The name a map gives a property or class (any case), or the name itself when it has none.</summary>
		public static string MapPropertyName(string name, Hashtable map)
		{
			if (name == null || map == null)
				return name;
			object mapped = map[name.ToLowerInvariant()];
			return mapped != null ? mapped.ToString() : name;
		}

		#endregion
	}
}
