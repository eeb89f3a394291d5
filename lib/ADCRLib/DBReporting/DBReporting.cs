/*
 * Turns directory and group policy changes and snapshots into rows of the store that SqlStore
 * keeps in a database folder. BulkCopyManager is the centre: it appends session rows (product,
 * domain, id, UTC start) to Sessions, baseline rows to Snapshot and change rows to Changes, each
 * row prefixed by a "product/domain" key and the session id. ChangesToDB flattens ADChanges into
 * one row per changed value, SnapshotProcessor and SnapshotProcessorGPO flatten snapshots, and
 * DatabaseSaver opens a manager and starts a new change session for every save. productId comes
 * from the last IfZeroSessionExists or DeleteZeroSession call, so one of them must come before a
 * session starts, or the session rows carry product 0. ChangesToDatabaseIssues keeps a static
 * group table per domain and rewrites change details before they are stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using EllaVanLib;
using EllaVanLib.Database;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.GP;
using sessioninterfaces.SRSConfigurationReporting;

namespace ADCRLib.DBReporting
{
	/// <summary>One changed value as the Changes table keeps it.</summary>
	public class ConfRepChange : IConfRepChanges
	{
		public string ObjectPath { get; set; }
		public string ObjectType { get; set; }
		public string ChangeType { get; set; }
		public string PropertyName { get; set; }
		public string OldValue { get; set; }
		public string NewValue { get; set; }
		public string Who { get; set; }
		public string Where { get; set; }
		public DateTime When { get; set; }
	}

	/// <summary>Directory changes as rows of the reporting database.</summary>
	public class ChangesToDB
	{
		/// <summary>
		/// Time given to changes and details whose own time is unknown (DateTime.MinValue).
		/// </summary>
		private readonly DateTime sessionTime;

		public ChangesToDB(DateTime sessionTime, CTaskInfo taskInfo)
		{
			this.sessionTime = sessionTime;
		}

		/// <summary>One row per changed value (a change without details is one row); an unknown time is the session's.</summary>
		public List<IConfRepChanges> GetChangesList(ADChanges changes)
		{
			List<IConfRepChanges> rows = new List<IConfRepChanges>();
			foreach (ADChangeElem change in changes.changes)
			{
				// Who and where are worked out once per change and repeated on each of its detail
				// rows.
				string who = ADChanges.GetWhoChangedString(change.hWhoChanged, false);
				string where = CommonMethods.GetWhere(change.hWhereChanged);
				DateTime when = change.when == DateTime.MinValue ? sessionTime : change.when;
				// A change without details still gives one row, with empty property, old and new
				// values, so it is kept in the table.
				if (change.arrDetails.Count == 0)
					rows.Add(Row(change, who, where, when, string.Empty, string.Empty, string.Empty));
				// A detail's time falls back to its change's time, which has already fallen back
				// to the session time.
				foreach (ADChangeDetails detail in change.arrDetails)
					rows.Add(Row(change, who, where, detail.when == DateTime.MinValue ? when : detail.when, detail.strPropName, detail.strOldVal, detail.strNewVal));
			}
			return rows;
		}

		private static ConfRepChange Row(ADChangeElem change, string who, string where, DateTime when, string property, string oldValue, string newValue)
		{
			// ChangeType is stored as the enum member's name.
			return new ConfRepChange { ObjectPath = change.strObjectPath, ObjectType = change.strObjectType, ChangeType = change.ctChangeType.ToString(), PropertyName = property, OldValue = oldValue, NewValue = newValue, Who = who, Where = where, When = when };
		}
	}

	/// <summary>
	/// Writes a domain's data into the reporting database: a zero session (the baseline snapshot,
	/// session id 0) and change sessions (numbered on), in the Sessions, Snapshot and Changes tables.
	/// </summary>
	public class BulkCopyManager
	{
		protected readonly string folder;
		protected readonly string domainName;
		/// <summary>
		/// Set only by IfZeroSessionExists and DeleteZeroSession; StartSession writes whatever it
		/// holds.
		/// </summary>
		protected int productId;
		/// <summary>
		/// Empty until a session starts; the save methods test it to start one on first use.
		/// </summary>
		protected string sessionId = string.Empty;

		public BulkCopyManager(string connectString, string domainName, bool keepConnection)
		{
			folder = SqlStore.GetDatabaseFolder(connectString);
			this.domainName = domainName;
		}

		/// <summary>The database's folder in the store.</summary>
		public string DatabaseFolder
		{
			get { return folder; }
		}

		private bool IsZeroSession(string[] row, int product)
		{
			// Session rows are product, domain, id, start time; id "0" marks the baseline. The
			// domain is compared ignoring case, product and id as exact text.
			return row.Length >= 4 && row[0] == product.ToString() && string.Equals(row[1], domainName, StringComparison.OrdinalIgnoreCase) && row[2] == "0";
		}

		private List<string[]> ZeroSessions(int product)
		{
			return SqlStore.Read(folder, "Sessions").FindAll(row => IsZeroSession(row, product));
		}

		public bool IfZeroSessionExists(int product)
		{
			productId = product;
			return ZeroSessions(product).Count > 0;
		}

		public DateTime GetZeroSessionFullDateTime(int product)
		{
			List<string[]> rows = ZeroSessions(product);
			// Takes the last matching row, the baseline appended most recently; RoundtripKind
			// keeps the UTC kind of the "o" text StartSession wrote.
			return rows.Count == 0 ? DateTime.MinValue : DateTime.Parse(rows[rows.Count - 1][3], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		/// <summary>Removes the baseline of the domain for the product: its session and its snapshot rows.</summary>
		public void DeleteZeroSession(int product)
		{
			productId = product;
			List<string[]> sessions = SqlStore.Read(folder, "Sessions");
			int removed = sessions.RemoveAll(row => IsZeroSession(row, product));
			// The Sessions file is rewritten only when a baseline row was removed: it is deleted
			// and the remaining rows are appended to a new one.
			if (removed > 0)
			{
				File.Delete(Path.Combine(folder, "Sessions.tsv"));
				SqlStore.Append(folder, "Sessions", sessions);
			}
			// Column 0 and the "product/domain" key are the ones SaveSnapshotRows writes in front
			// of each baseline row.
			SqlStore.Delete(folder, "Snapshot", 0, product + "/" + domainName);
		}

		/// <summary>Starts the baseline session (id 0) of the domain for the product last asked about.</summary>
		public void InitializeDatabaseStoringSession()
		{
			StartSession("0");
		}

		/// <summary>Starts a change session with the next id.</summary>
		public void InitializeChangesStoringSession()
		{
			// Ids run across every product and domain in Sessions: with ids 0, 3 and 5 the next is
			// 6; with none, or only 0, it is 1. Rows of fewer than three columns or with a
			// non-number id are passed over.
			int next = 1;
			foreach (string[] row in SqlStore.Read(folder, "Sessions"))
			{
				int id;
				if (row.Length >= 3 && int.TryParse(row[2], out id) && id >= next)
					next = id + 1;
			}
			StartSession(next.ToString());
		}

		private void StartSession(string id)
		{
			sessionId = id;
			// The start time is UTC in round-trip ("o") text, which GetZeroSessionFullDateTime
			// parses back.
			SqlStore.Append(folder, "Sessions", new List<string[]> { new string[] { productId.ToString(), domainName, id, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) } });
		}

		public void SaveChangesToDatabase(List<IConfRepChanges> changes)
		{
			// Without an earlier Initialize call the first save starts a change session; later
			// saves reuse its id.
			if (sessionId.Length == 0)
				InitializeChangesStoringSession();
			List<string[]> rows = new List<string[]>();
			foreach (IConfRepChanges change in changes)
				rows.Add(new string[] { productId + "/" + domainName, sessionId, change.When.ToString("o", CultureInfo.InvariantCulture), change.ChangeType, change.ObjectType, change.ObjectPath, change.PropertyName, change.OldValue, change.NewValue, change.Who, change.Where });
			SqlStore.Append(folder, "Changes", rows);
		}

		/// <summary>Adds baseline rows (object, property, value) of the session.</summary>
		public void SaveSnapshotRows(List<string[]> rows)
		{
			// Starts the baseline session 0 only when none is open; after a change session has
			// started, baseline rows go under that session's id.
			if (sessionId.Length == 0)
				InitializeDatabaseStoringSession();
			List<string[]> keyed = new List<string[]>();
			foreach (string[] row in rows)
			{
				// Each row is copied behind the key and session id, so the caller's arrays stay as
				// they were.
				string[] full = new string[row.Length + 2];
				full[0] = productId + "/" + domainName;
				full[1] = sessionId;
				Array.Copy(row, 0, full, 2, row.Length);
				keyed.Add(full);
			}
			SqlStore.Append(folder, "Snapshot", keyed);
		}
	}

	/// <summary>Writes a directory snapshot as the baseline.</summary>
	public class SnapshotProcessor
	{
		private readonly BulkCopyManager manager;

		public SnapshotProcessor(CTaskInfo taskInfo, BulkCopyManager manager)
		{
			this.manager = manager;
		}

		public void SnapshotToDatabase(string snapshotFile)
		{
			SnapshotFile snapshot = SnapshotFile.Load(snapshotFile);
			List<string[]> rows = new List<string[]>();
			foreach (SnapshotObject item in snapshot.Objects.Values)
			{
				foreach (KeyValuePair<string, List<string>> property in item.Properties)
					rows.Add(new string[] { item.ObjectClass, item.DN, property.Key, string.Join(";", property.Value.ToArray()) });
			}
			manager.SaveSnapshotRows(rows);
		}
	}

	public static class ChangesToDatabaseIssues
	{
		/// <summary>Groups of each domain (DN to GUID or DN) as the last run read them.</summary>
		public static readonly Dictionary<string, Dictionary<string, string>> GroupIds = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		private static Dictionary<string, string> Groups(string domainName)
		{
			Dictionary<string, string> groups;
			// The domain's table is made on first use, so later calls for that domain, in any
			// case, share it.
			if (!GroupIds.TryGetValue(domainName, out groups))
				GroupIds[domainName] = groups = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			return groups;
		}

		/// <summary>Reads the domain's groups from its directory.</summary>
		public static void SaveGroupsId(string domainName)
		{
			Dictionary<string, string> groups = Groups(domainName);
			using (DirectoryEntry root = AD_Utils.GetDomainEntry(domainName, null))
			using (DirectorySearcher searcher = new DirectorySearcher(root, "(|(objectClass=group)(objectClass=groupOfNames)(objectClass=groupOfUniqueNames))", new string[] { "distinguishedName" }))
			using (SearchResultCollection results = searcher.FindAll())
			{
				foreach (SearchResult result in results)
				{
					// Falls back to the ADsPath when distinguishedName is not returned. Entries
					// are only added or overwritten here, so groups read by earlier calls stay in
					// the table.
					string dn = result.Properties.Contains("distinguishedName") ? Convert.ToString(result.Properties["distinguishedName"][0]) : result.Path;
					groups[dn] = dn;
				}
			}
		}

		/// <summary>Adds the groups among the changes (a removed group leaves the list).</summary>
		public static void SaveGroupsId(ADChanges changes, string domainName)
		{
			Dictionary<string, string> groups = Groups(domainName);
			foreach (ADChangeElem change in changes.changes)
			{
				// Any object type that contains "group" in any case counts.
				if ((change.strObjectType ?? string.Empty).IndexOf("group", StringComparison.OrdinalIgnoreCase) < 0)
					continue;
				// A deleted group is removed by its object path; any other change maps the path to
				// the GUID, or to the path itself when the GUID is empty.
				if (change.ctChangeType == ChangeType.Deleted)
					groups.Remove(change.strObjectPath);
				else
					groups[change.strObjectPath] = string.IsNullOrEmpty(change.strObjectGuid) ? change.strObjectPath : change.strObjectGuid;
			}
		}

		/// <summary>Shows accountExpires values (100-ns ticks since 1601, UTC) as dates; 0 and the largest value are "Never".</summary>
		public static void ProcessAccountExpires(ref ADChanges changes)
		{
			if (changes == null)
				return;
			foreach (ADChangeElem change in changes.changes)
			{
				foreach (ADChangeDetails detail in change.arrDetails)
				{
					// Matched on the full property name ignoring case; the old and the new value
					// are both converted.
					if (!string.Equals(detail.strPropName_Full, "accountExpires", StringComparison.OrdinalIgnoreCase))
						continue;
					detail.strOldVal = AccountExpiresText(detail.strOldVal);
					detail.strNewVal = AccountExpiresText(detail.strNewVal);
				}
			}
		}

		public static string AccountExpiresText(string value)
		{
			long ticks;
			// Text that is not a whole number, an empty value among it, is returned unchanged.
			if (!long.TryParse(value, out ticks))
				return value;
			if (ticks == 0 || ticks == long.MaxValue)
				return "Never";
			// FromFileTimeUtc throws for a negative tick count or one beyond DateTime's range.
			return DateTime.FromFileTimeUtc(ticks).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>Leaves out the details marked deleted, before the changes are stored.</summary>
		public static void PrepareChanges(ADChanges changes, CTaskInfo taskInfo)
		{
			if (changes == null)
				return;
			foreach (ADChangeElem change in changes.changes)
			{
				// Walks backwards so that RemoveAt does not shift details not yet visited.
				for (int i = change.arrDetails.Count - 1; i >= 0; i--)
				{
					if (((ADChangeDetails)change.arrDetails[i]).bDeleted)
						change.arrDetails.RemoveAt(i);
				}
			}
			// Refresh brings the change counts in line with the details removed.
			changes.Refresh();
		}
	}
}

namespace ADCRLib.DBReporting.DBSaverEngine
{
	/// <summary>Stores the changes of a report session in the report's database.</summary>
	public class DatabaseSaver
	{
		private BulkCopyManager Open(int productId, string connectName, string domainName)
		{
			BulkCopyManager manager = new BulkCopyManager(DB_Utils.GetDBConnectString(StringTable.bzt(638467965), connectName), domainName, true);
			// Called to set productId; its result is not used. The change session started next
			// means every SaveToDB call adds its own session row, even for an empty change list.
			manager.IfZeroSessionExists(productId);
			manager.InitializeChangesStoringSession();
			return manager;
		}

		public void SaveToDB(ADChanges changes, DateTime sessionTime, int productId, string connectName, string domainName)
		{
			Open(productId, connectName, domainName).SaveChangesToDatabase(new ChangesToDB(sessionTime, null).GetChangesList(changes));
		}

		/// <summary>One row per changed policy.</summary>
		public void SaveToDB(GPChanges changes, DateTime sessionTime, int productId, string connectName, string domainName)
		{
			List<IConfRepChanges> rows = new List<IConfRepChanges>();
			foreach (GPChangeElem change in changes.changes)
				rows.Add(new ConfRepChange { ObjectPath = change.strGPOGuid, ObjectType = "groupPolicyContainer", ChangeType = change.ctChangeType.ToString(), PropertyName = change.strGPODisplayName, OldValue = string.Empty, NewValue = string.Empty, Who = change.GetWhoChangedString(), Where = change.GetWhere(), When = change.WhenChanged == DateTime.MinValue ? sessionTime : change.WhenChanged });
			Open(productId, connectName, domainName).SaveChangesToDatabase(rows);
		}
	}
}

namespace ADCRLib.DBReportingGPO
{
	/// <summary>The group policy report's database sessions (as BulkCopyManager's).</summary>
	public class BulkCopyManagerGPO : ADCRLib.DBReporting.BulkCopyManager
	{
		public BulkCopyManagerGPO(string connectString, string domainName, bool keepConnection)
			: base(connectString, domainName, keepConnection)
		{
		}
	}

	/// <summary>
	/// Writes a group policy snapshot (a folder per policy, named by its GUID) as baseline rows:
	/// each file of a policy with its size and time; limited to the given policies when named.
	/// </summary>
	public class SnapshotProcessorGPO
	{
		private readonly BulkCopyManagerGPO manager;
		private readonly List<string> policies;

		public SnapshotProcessorGPO(CTaskInfo taskInfo, BulkCopyManagerGPO manager)
			: this(taskInfo, manager, null)
		{
		}

		public SnapshotProcessorGPO(CTaskInfo taskInfo, BulkCopyManagerGPO manager, List<string> policies)
		{
			this.manager = manager;
			this.policies = policies;
		}

		private bool IsIncluded(string guid)
		{
			// A null list includes every policy.
			return policies == null || policies.Exists(p => string.Equals(p, guid, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Removes the baseline rows of the policies.</summary>
		public void RemoveGPOs(List<string> guids)
		{
			string folder = manager.DatabaseFolder;
			foreach (string guid in guids)
				SqlStore.Delete(folder, "GPOSnapshot", 0, guid);
		}

		public void SnapshotToDatabase(string gpSnapshotFolder)
		{
			List<string[]> rows = new List<string[]>();
			if (Directory.Exists(gpSnapshotFolder))
			{
				foreach (string policy in Directory.GetDirectories(gpSnapshotFolder))
				{
					// The folder name is taken as the policy GUID and matched ignoring case.
					string guid = Path.GetFileName(policy);
					if (!IsIncluded(guid))
						continue;
					// Rows hold GUID, path relative to the policy folder, size in bytes and last
					// write time in UTC "o" text: a file policy\Machine\a.pol gives
					// "Machine\a.pol".
					foreach (string file in Directory.GetFiles(policy, "*", SearchOption.AllDirectories))
						rows.Add(new string[] { guid, file.Substring(policy.Length).TrimStart(Path.DirectorySeparatorChar), new FileInfo(file).Length.ToString(), File.GetLastWriteTimeUtc(file).ToString("o", CultureInfo.InvariantCulture) });
				}
			}
			// Runs even when the folder is missing or no policy matched, so an empty list still
			// starts session 0 when none is open.
			manager.SaveSnapshotRows(rows);
		}
	}
}
