/*
 * Compares two group policy snapshot folders, each holding one subfolder per GPO, into a GPChanges
 * list with counts of added, deleted and modified GPOs. Compare takes the union of GPO folder
 * names and hands each to CompareGpo. CompareGpo reads gpt.ini for the display name, links.txt for
 * the links and GpoStore settings for each scope, and AddContainers turns every differing value
 * into a detail. A GPO that throws is recorded in errors and skipped, so one bad folder does not
 * stop the rest; UpdateErrorString reports them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.GP;
using Stubs.GroupPolicy;

namespace ADCRLib
{
	/// <summary>
	/// Compares two group policy snapshots (GPSnapshot) into GPChanges: each GPO added, deleted or
	/// modified, with its changed settings grouped by where they stand ("Computer Configuration\
	/// &lt;section&gt;", "User Configuration\&lt;section&gt;", "General", "Links").
	/// </summary>
	public class GPChangeBuilder
	{
		public const string ComputerPart = "Computer Configuration";
		public const string UserPart = "User Configuration";
		public const string GeneralPart = "General";
		public const string LinksPart = "Links";

		readonly CTaskInfo taskInfo;
		/// <summary>
		/// Errors pile up over every Compare on this instance and are never cleared, so
		/// UpdateErrorString shows all of them.
		/// </summary>
		readonly List<string> errors = new List<string>();
		/// <summary>Shows the progress of the comparison when set.</summary>
		public ProgressBarF pbar;

		public GPChangeBuilder(CTaskInfo taskInfo)
		{
			this.taskInfo = taskInfo;
		}

		/// <summary>A snapshot's folder: a full path as given, a name inside the task's data folder.</summary>
		public string ResolveSnapshot(string snapshot)
		{
			// A null or empty name comes back unchanged, and Compare then throws; without task
			// info a relative name stays relative to the working folder.
			if (string.IsNullOrEmpty(snapshot) || Path.IsPathRooted(snapshot) || taskInfo == null)
				return snapshot;
			return Path.Combine(ADSnapshot.GetDataPath(taskInfo.StrCurrentSavePath, taskInfo.strDomainName), snapshot);
		}

		/// <summary>Changes from the old snapshot (the base) to the new one.</summary>
		public GPChanges Compare(string oldSnapshot, string newSnapshot)
		{
			string oldFolder = ResolveSnapshot(oldSnapshot);
			string newFolder = ResolveSnapshot(newSnapshot);
			// Both folders must exist; a missing base is an error rather than every GPO being
			// reported as added.
			if (string.IsNullOrEmpty(oldFolder) || !Directory.Exists(oldFolder))
				throw new DirectoryNotFoundException("No earlier group policy snapshot to compare with: " + oldSnapshot);
			if (string.IsNullOrEmpty(newFolder) || !Directory.Exists(newFolder))
				throw new DirectoryNotFoundException("The group policy snapshot is missing: " + newSnapshot);

			GPChanges changes = new GPChanges();
			// The union of GPO folder names, sorted without case, so a GPO in only one snapshot is
			// still visited and the order is the same on every run.
			SortedDictionary<string, bool> ids = new SortedDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			foreach (string dir in Directory.GetDirectories(oldFolder))
				ids[Path.GetFileName(dir)] = true;
			foreach (string dir in Directory.GetDirectories(newFolder))
				ids[Path.GetFileName(dir)] = true;

			int done = 0;
			foreach (string id in ids.Keys)
			{
				try
				{
					GPChangeElem change = CompareGpo(id, Path.Combine(oldFolder, id), Path.Combine(newFolder, id));
					if (change != null)
					{
						changes.changes.Add(change);
						if (change.ctChangeType == ChangeType.Added)
							changes.added++;
						else if (change.ctChangeType == ChangeType.Deleted)
							changes.removed++;
						else
							changes.modified++;
					}
				}
				catch (Exception ex)
				{
					errors.Add(id + ": " + ex.Message);
				}
				done++;
				// Integer progress scaled into the bar's range: with min 0, max 100 and 4 GPOs,
				// the first one done gives 0 + 100 * 1 / 4 = 25, whereas done / Count alone would
				// stay 0 until the end.
				if (pbar != null)
					pbar.current = pbar.min + (pbar.max - pbar.min) * done / ids.Count;
			}
			return changes;
		}

		/// <summary>The errors met by the comparisons so far, one a line; empty when none.</summary>
		public string UpdateErrorString()
		{
			StringBuilder text = new StringBuilder();
			foreach (string error in errors)
				text.AppendLine(error);
			return text.ToString();
		}

		/// <summary>The change of one GPO, or null when it did not change.</summary>
		GPChangeElem CompareGpo(string id, string oldGpo, string newGpo)
		{
			bool inOld = Directory.Exists(oldGpo);
			bool inNew = Directory.Exists(newGpo);
			GPChangeElem change = new GPChangeElem();
			// The stored GUID has no braces: a folder "{A1}" gives "A1".
			change.strGPOGuid = id.Trim('{', '}');
			change.strGPODisplayName = DisplayName(inNew ? newGpo : oldGpo, id);
			// Found only in the new snapshot means added, only in the old means deleted, in both
			// means modified.
			change.ctChangeType = !inOld ? ChangeType.Added : !inNew ? ChangeType.Deleted : ChangeType.Modified;

			// The missing side is passed as null and reads as empty values, so every value of an
			// added GPO becomes an added detail and every value of a deleted GPO a deleted one.
			AddContainers(change, GeneralPart, General(inOld ? oldGpo : null), General(inNew ? newGpo : null));
			AddContainers(change, LinksPart, Links(inOld ? oldGpo : null), Links(inNew ? newGpo : null));
			AddSettings(change, ComputerPart, inOld ? oldGpo : null, inNew ? newGpo : null, GpoStore.MachineScope);
			AddSettings(change, UserPart, inOld ? oldGpo : null, inNew ? newGpo : null, GpoStore.UserScope);

			// A GPO in both snapshots with no differing value is left out; added and deleted GPOs
			// are returned even without containers.
			if (change.ctChangeType == ChangeType.Modified && change.arrGPChangeContainer.Count == 0)
				return null;
			return change;
		}

		static string DisplayName(string gpo, string id)
		{
			Dictionary<string, string> general = General(gpo);
			string name;
			return general.TryGetValue("displayName", out name) ? name : id;
		}

		/// <summary>The GPO's name (its version is left out: it changes with every edit).</summary>
		static Dictionary<string, string> General(string gpo)
		{
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (gpo == null || !File.Exists(Path.Combine(gpo, "gpt.ini")))
				return values;
			foreach (string line in File.ReadAllLines(Path.Combine(gpo, "gpt.ini")))
			{
				int eq = line.IndexOf('=');
				// eq > 0 skips lines without '=' or with an empty key; a later displayName line
				// overrides an earlier one.
				if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), "displayName", StringComparison.OrdinalIgnoreCase))
					values["displayName"] = line.Substring(eq + 1).Trim();
			}
			return values;
		}

		/// <summary>The GPO's links: location to its link options.</summary>
		static Dictionary<string, string> Links(string gpo)
		{
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (gpo == null || !File.Exists(Path.Combine(gpo, "links.txt")))
				return values;
			foreach (string line in File.ReadAllLines(Path.Combine(gpo, "links.txt")))
			{
				// The last ';' splits location from options, so a location holding ';' stays
				// whole: "OU=A;B;1" gives "OU=A;B" with options "1"; a line without ';' gets
				// options "0".
				int sep = line.LastIndexOf(';');
				if (line.Trim().Length == 0)
					continue;
				if (sep < 0)
					values[line.Trim()] = "0";
				else
					values[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
			}
			return values;
		}

		void AddSettings(GPChangeElem change, string part, string oldGpo, string newGpo, string scope)
		{
			// Settings are grouped by their section: "Section\name" -> container "part\Section", detail "name".
			Dictionary<string, Dictionary<string, string>> oldSections = Sections(oldGpo, scope);
			Dictionary<string, Dictionary<string, string>> newSections = Sections(newGpo, scope);
			SortedDictionary<string, bool> names = new SortedDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			foreach (string section in oldSections.Keys)
				names[section] = true;
			foreach (string section in newSections.Keys)
				names[section] = true;
			foreach (string section in names.Keys)
			{
				Dictionary<string, string> oldValues, newValues;
				if (!oldSections.TryGetValue(section, out oldValues))
					oldValues = new Dictionary<string, string>();
				if (!newSections.TryGetValue(section, out newValues))
					newValues = new Dictionary<string, string>();
				AddContainers(change, part + "\\" + section, oldValues, newValues);
			}
		}

		static Dictionary<string, Dictionary<string, string>> Sections(string gpo, string scope)
		{
			Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
			if (gpo == null)
				return sections;
			foreach (KeyValuePair<string, string> setting in GpoStore.ReadSettings(gpo, scope))
			{
				// Each key must hold a backslash: "Admin\Network\Proxy" gives section
				// "Admin\Network" and setting "Proxy".
				int sep = setting.Key.LastIndexOf('\\');
				string section = setting.Key.Substring(0, sep);
				Dictionary<string, string> values;
				if (!sections.TryGetValue(section, out values))
					sections[section] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				// A repeated setting name within a section keeps the last value read.
				values[setting.Key.Substring(sep + 1)] = setting.Value;
			}
			return sections;
		}

		/// <summary>Adds a container with a detail per value added, deleted or changed; none when nothing changed.</summary>
		static void AddContainers(GPChangeElem change, string path, Dictionary<string, string> oldValues, Dictionary<string, string> newValues)
		{
			// With no old values the container is added, with no new values deleted; when both are
			// empty it gets no details and is not kept.
			GPChangeContainer container = new GPChangeContainer(path, oldValues.Count == 0 ? ChangeType.Added : newValues.Count == 0 ? ChangeType.Deleted : ChangeType.Modified);
			container.Headers.Add("Setting");
			container.Headers.Add("Value");
			SortedDictionary<string, bool> names = new SortedDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			foreach (string name in oldValues.Keys)
				names[name] = true;
			foreach (string name in newValues.Keys)
				names[name] = true;
			foreach (string name in names.Keys)
			{
				string oldValue, newValue;
				bool hadIt = oldValues.TryGetValue(name, out oldValue);
				bool hasIt = newValues.TryGetValue(name, out newValue);
				// Values compare by exact, case-sensitive text, so a change of case alone is
				// reported.
				if (hadIt && hasIt && oldValue == newValue)
					continue;
				// An added setting carries a null old value and a deleted one a null new value,
				// the default TryGetValue leaves.
				ChangeType type = !hadIt ? ChangeType.Added : !hasIt ? ChangeType.Deleted : ChangeType.Modified;
				container.arrGPChangeDetails.Add(new GPChangeDetails(name, type, oldValue, newValue));
			}
			if (container.arrGPChangeDetails.Count > 0)
				change.arrGPChangeContainer.Add(container);
		}
	}

	/// <summary>Orders GPO changes by display name, then GUID.</summary>
	public class GPChangeCompare : IComparer, IComparer<GPChangeElem>
	{
		public int Compare(object x, object y)
		{
			return Compare(x as GPChangeElem, y as GPChangeElem);
		}

		public int Compare(GPChangeElem x, GPChangeElem y)
		{
			if (x == null || y == null)
				return x == null ? (y == null ? 0 : -1) : 1;
			int byName = string.Compare(x.strGPODisplayName, y.strGPODisplayName, StringComparison.OrdinalIgnoreCase);
			// Equal names fall back to the GUID, so GPOs with the same name get a fixed order.
			return byName != 0 ? byName : string.Compare(x.strGPOGuid, y.strGPOGuid, StringComparison.OrdinalIgnoreCase);
		}
	}
}
