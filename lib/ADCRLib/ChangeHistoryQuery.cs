using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using EllaVanLib.NameTranslate;

namespace ADCRLib
{
	/// <summary>
	/// The objects that a domain's snapshots saw in a period: looks up objects that are gone from
	/// the directory now (deleted, or named only by SID in an event) through the snapshots of the
	/// current task's save folder (Program.CurrentTaskInfo).
	/// </summary>
	public class ChangeHistoryQuery
	{
		private readonly string m_domain;

		public ChangeHistoryQuery(string domain)
		{
			m_domain = domain;
		}

		/// <summary>
		/// One change element (ChangeType.NoData, to be given its kind by the caller) for each object
		/// in the snapshots taken from the last one before from up to to: its canonical path, GUID,
		/// SID (objectSid as S-1-…, empty for objects without one), class and whenChanged. An object
		/// in several snapshots comes once, as the newest of them saw it. A snapshot that cannot be
		/// read is traced and skipped.
		/// </summary>
		public ArrayList GetChanges(DateTime from, DateTime to)
		{
			ArrayList result = new ArrayList();
			string savePath = Program.CurrentTaskInfo == null ? string.Empty : Program.CurrentTaskInfo.strSavePath;
			List<DateTime> times = ADSnapshot.GetAvailableSnapshots(savePath, m_domain);
			List<DateTime> chosen = new List<DateTime>();
			for (int i = times.Count - 1; i >= 0; i--)
			{
				if (times[i] > to)
					continue;
				chosen.Add(times[i]);
				if (times[i] < from)
					break;
			}

			DsConvertNames names = new DsConvertNames(m_domain);
			Dictionary<string, bool> seen = new Dictionary<string, bool>();
			foreach (DateTime time in chosen)
			{
				SnapshotFile snapshot;
				try
				{
					snapshot = SnapshotFile.Load(System.IO.Path.Combine(ADSnapshot.GetDataPath(savePath, m_domain), ADSnapshot.ConstructFileName(time)));
				}
				catch (Exception ex)
				{
					Trace.TraceWarning("ChangeHistoryQuery: snapshot {0} not read: {1}", time, ex.Message);
					continue;
				}
				foreach (SnapshotObject item in snapshot.Objects.Values)
				{
					if (seen.ContainsKey(item.Key))
						continue;
					seen[item.Key] = true;
					result.Add(NewElement(item, names, ChangeType.NoData));
				}
			}
			return result;
		}

		/// <summary>
		/// The objects deleted in a period, for restoring them: each object that the domain's
		/// snapshots from the last one before from up to to saw and that the directory holds no more,
		/// as a ChangeType.Deleted element with the attributes it was last seen with in htRWObjProps
		/// (an ADProp by attribute name, values joined by ';', distinguishedName among them). The
		/// snapshots are those of the domain's stored task.
		/// </summary>
		public ArrayList GetDeletedObjectChanges(DateTime from, DateTime to)
		{
			ArrayList result = new ArrayList();
			string savePath = Program.GetSnapshotSettings(m_domain).strSavePath;
			Dictionary<string, bool> present = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			using (System.DirectoryServices.DirectoryEntry root = EllaVanLib.AD_Utils.GetDomainEntry(m_domain, null))
			using (System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(root, "(objectClass=*)", new string[] { "objectClass" }))
			using (System.DirectoryServices.SearchResultCollection found = searcher.FindAll())
			{
				foreach (System.DirectoryServices.SearchResult item in found)
					present[ADSnapshot.DNOfPath(item.Path)] = true;
			}
			List<DateTime> times = ADSnapshot.GetAvailableSnapshots(savePath, m_domain);
			DsConvertNames names = new DsConvertNames(m_domain);
			Dictionary<string, bool> seen = new Dictionary<string, bool>();
			for (int i = times.Count - 1; i >= 0; i--)
			{
				if (times[i] > to)
					continue;
				SnapshotFile snapshot;
				try
				{
					snapshot = SnapshotFile.Load(System.IO.Path.Combine(ADSnapshot.GetDataPath(savePath, m_domain), ADSnapshot.ConstructFileName(times[i])));
				}
				catch (Exception ex)
				{
					Trace.TraceWarning("ChangeHistoryQuery: snapshot {0} not read: {1}", times[i], ex.Message);
					continue;
				}
				foreach (SnapshotObject item in snapshot.Objects.Values)
				{
					if (seen.ContainsKey(item.Key))
						continue;
					seen[item.Key] = true;
					if (present.ContainsKey(item.DN))
						continue;
					ADChangeElem element = NewElement(item, names, ChangeType.Deleted);
					element.m_RepHeader.configurationDN = snapshot.ConfigurationDN;
					element.m_RepHeader.schemaDN = snapshot.SchemaDN;
					element.htRWObjProps["distinguishedName"] = new ADProp("distinguishedName", item.DN);
					foreach (KeyValuePair<string, List<string>> property in item.Properties)
						element.htRWObjProps[property.Key] = new ADProp(property.Key, string.Join(";", property.Value.ToArray()));
					result.Add(element);
				}
				if (times[i] < from)
					break;
			}
			return result;
		}

		/// <summary>A change element of the given kind for a snapshot object: its canonical path, GUID, class, SID and whenChanged.</summary>
		private static ADChangeElem NewElement(SnapshotObject item, DsConvertNames names, ChangeType kind)
		{
			ADChangeElem element = new ADChangeElem();
			element.strObjectPath = names.ConvertDistinguishedToCanonical(item.DN);
			element.strObjectPath_New = element.strObjectPath;
			element.strObjectGuid = item.Guid;
			element.strObjectType = item.ObjectClass;
			element.ObjectSid = ADChangeBuilder.SidText(item.GetValue("objectsid"));
			element.WhenChanged = item.GetValue("whenchanged");
			element.ctChangeType = kind;
			return element;
		}
	}
}
