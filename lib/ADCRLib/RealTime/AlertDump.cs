using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;

namespace ADCRLib.RealTime.AlertDump
{
	/// <summary>
	/// The last known attribute values of the objects the real-time passes saw (DN, lower case, to
	/// attribute to value), kept in the alert dump file. A provisional change (new values only)
	/// gets its old values from here, or from the last full snapshot for an object not seen yet.
	/// </summary>
	public class AlertDump
	{
		private readonly string dumpFile;

		public AlertDump(string dumpFile)
		{
			this.dumpFile = dumpFile;
		}

		public Dictionary<string, Dictionary<string, string>> Load()
		{
			if (string.IsNullOrEmpty(dumpFile) || !File.Exists(dumpFile) || new FileInfo(dumpFile).Length == 0)
				return new Dictionary<string, Dictionary<string, string>>();
			using (FileStream stream = File.OpenRead(dumpFile))
			{
				return (Dictionary<string, Dictionary<string, string>>)new BinaryFormatter().Deserialize(stream);
			}
		}

		private void Save(Dictionary<string, Dictionary<string, string>> values)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dumpFile)));
			using (FileStream stream = File.Create(dumpFile))
			{
				new BinaryFormatter().Serialize(stream, values);
			}
		}

		/// <summary>
		/// Completes the provisional changes with old values and adds the real ones to changes: a
		/// detail whose value did not change is dropped (unless container keeps it as an object
		/// property), a modification left without details is dropped. The dump then holds the new
		/// values; a deleted object leaves it.
		/// </summary>
		public void ProcessChangesThruAlertDump(ArrayList provisional, string snapshotFile, CTaskInfo taskInfo, ADChanges changes, ObjPropsToContainer container)
		{
			Dictionary<string, Dictionary<string, string>> known = Load();
			SnapshotFile snapshot = null;
			bool snapshotRead = false;
			foreach (ADChangeElem item in provisional)
			{
				string key = (item.strObjectPath ?? string.Empty).ToLowerInvariant();
				Dictionary<string, string> values;
				if (!known.TryGetValue(key, out values))
				{
					values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					if (!snapshotRead)
					{
						snapshotRead = true;
						if (!string.IsNullOrEmpty(snapshotFile) && File.Exists(snapshotFile))
							snapshot = SnapshotFile.Load(snapshotFile);
					}
					SnapshotObject old = snapshot == null ? null : snapshot.FindByDN(item.strObjectPath);
					if (old != null)
					{
						foreach (KeyValuePair<string, List<string>> property in old.Properties)
							values[property.Key] = string.Join(";", property.Value.ToArray());
					}
					else if (snapshot != null && item.ctChangeType == ChangeType.Modified)
					{
						item.ctChangeType = ChangeType.Added;
					}
				}
				ADChangeElem change = new ADChangeElem(item);
				change.arrDetails.Clear();
				foreach (ADChangeDetails detail in item.arrDetails)
				{
					string oldValue;
					values.TryGetValue(detail.strPropName_Full, out oldValue);
					ADChangeDetails completed = new ADChangeDetails(detail);
					completed.strOldVal = oldValue ?? string.Empty;
					completed.bOldEmpty = string.IsNullOrEmpty(oldValue);
					bool keep = container != null && container.IsObjectProperty(detail.strPropName_Full);
					if (completed.strOldVal != completed.strNewVal || keep || change.ctChangeType != ChangeType.Modified)
						change.arrDetails.Add(completed);
					values[detail.strPropName_Full] = detail.strNewVal;
				}
				if (change.ctChangeType == ChangeType.Deleted)
					known.Remove(key);
				else
					known[key] = values;
				if (change.ctChangeType != ChangeType.Modified || HasRealChange(change))
					changes.changes.Add(change);
			}
			changes.Refresh();
			Save(known);
		}

		private static bool HasRealChange(ADChangeElem change)
		{
			foreach (ADChangeDetails detail in change.arrDetails)
			{
				if (detail.strOldVal != detail.strNewVal)
					return true;
			}
			return false;
		}
	}
}

namespace ADCRLib
{
	/// <summary>
	/// Object properties (name, account name, display name, SID) carried through the real-time
	/// processing as details of the provisional changes and moved into htObjProps afterwards.
	/// </summary>
	public class ObjPropsToContainer
	{
		public static readonly string[] ObjectPropertyNames = { "name", "sAMAccountName", "displayName", "objectSid" };
		private readonly Dictionary<string, Hashtable> properties = new Dictionary<string, Hashtable>(StringComparer.OrdinalIgnoreCase);

		public bool IsObjectProperty(string name)
		{
			return Array.Exists(ObjectPropertyNames, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Notes, for each provisional change, the values of its object-property details.</summary>
		public void AddFakeDetails(ArrayList provisional)
		{
			foreach (ADChangeElem change in provisional)
			{
				Hashtable values;
				if (!properties.TryGetValue(change.strObjectPath ?? string.Empty, out values))
					properties[change.strObjectPath ?? string.Empty] = values = new Hashtable(StringComparer.OrdinalIgnoreCase);
				foreach (ADChangeDetails detail in change.arrDetails)
				{
					if (IsObjectProperty(detail.strPropName_Full))
						values[detail.strPropName_Full] = detail.strNewVal;
				}
			}
		}

		/// <summary>
		/// Puts the noted values into the changes' htObjProps (keeping values already there) and
		/// removes the object-property details whose value did not change.
		/// </summary>
		public void FillObjPropsAndDeleteFakeDetails(ADChanges changes)
		{
			foreach (ADChangeElem change in changes.changes)
			{
				Hashtable values;
				if (properties.TryGetValue(change.strObjectPath ?? string.Empty, out values))
				{
					foreach (DictionaryEntry value in values)
					{
						if (!change.htObjProps.ContainsKey(value.Key))
							change.htObjProps[value.Key] = value.Value;
					}
				}
				for (int i = change.arrDetails.Count - 1; i >= 0; i--)
				{
					ADChangeDetails detail = (ADChangeDetails)change.arrDetails[i];
					if (IsObjectProperty(detail.strPropName_Full) && detail.strOldVal == detail.strNewVal)
						change.arrDetails.RemoveAt(i);
				}
			}
		}
	}

	public static class AsqToObjProps
	{
		/// <summary>Gives each change the properties read with it (htRWObjProps) as object properties it lacks.</summary>
		public static void FillObjProps(ADChanges changes)
		{
			foreach (ADChangeElem change in changes.changes)
			{
				foreach (DictionaryEntry entry in change.htRWObjProps)
				{
					EllaVanLib.DataBase.AD.ADProp property = entry.Value as EllaVanLib.DataBase.AD.ADProp;
					if (property != null && !change.htObjProps.ContainsKey(entry.Key))
						change.htObjProps[entry.Key] = property.m_value;
				}
			}
		}
	}
}
