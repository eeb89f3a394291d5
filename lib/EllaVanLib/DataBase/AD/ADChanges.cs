using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace EllaVanLib.DataBase.AD
{
	/// <summary>
	/// The directory changes of one comparison: the changed objects (changes, ADChangeElem items)
	/// and how many were added, modified and removed.
	/// </summary>
	[Serializable]
	public class ADChanges
	{
		/// <summary>Changed objects, ADChangeElem items.</summary>
		public ArrayList changes = new ArrayList();
		public long added;
		public long modified;
		public long removed;

		public ADChanges()
		{
		}

		/// <summary>
		/// Counts the changes again by their kind: Added as added, Deleted as removed, every other
		/// kind except NoData (modified, moved, renamed) as modified.
		/// </summary>
		public void Refresh()
		{
			added = modified = removed = 0;
			if (changes == null)
				return;
			foreach (object item in changes)
			{
				ADChangeElem change = item as ADChangeElem;
				if (change == null)
					continue;
				switch (change.ctChangeType)
				{
					case ChangeType.Added:
						added++;
						break;
					case ChangeType.Deleted:
						removed++;
						break;
					case ChangeType.NoData:
						break;
					default:
						modified++;
						break;
				}
			}
		}

		/// <summary>
		/// A new list holding a copy of every change (see ADChangeElem(ADChangeElem)), so sorting
		/// or trimming the list leaves this one as it is.
		/// </summary>
		public ArrayList CloneElements()
		{
			ArrayList copies = new ArrayList();
			if (changes == null)
				return copies;
			foreach (object item in changes)
			{
				ADChangeElem change = item as ADChangeElem;
				copies.Add(change != null ? change.Clone() : item);
			}
			return copies;
		}

		/// <summary>
		/// The accounts of an author table as one text (see the overload), without servers.
		/// </summary>
		public static string GetWhoChangedString(Hashtable hWhoChanged, bool bHtml)
		{
			return GetWhoChangedString(hWhoChanged, null, false, bHtml);
		}

		/// <summary>
		/// The accounts of an author table as one text: each account once, in alphabetical order
		/// ignoring case, so two tables with the same accounts give the same text. With bWithWhere
		/// each account is followed by its servers from hWhereChanged in brackets. Plain text
		/// separates the accounts with ", "; bHtml encodes them and separates them with "&lt;br&gt;".
		/// An empty or missing table gives an empty text.
		/// </summary>
		public static string GetWhoChangedString(Hashtable hWhoChanged, Hashtable hWhereChanged, bool bWithWhere, bool bHtml)
		{
			if (hWhoChanged == null || hWhoChanged.Count == 0)
				return string.Empty;

			List<string> accounts = new List<string>();
			foreach (object key in hWhoChanged.Keys)
			{
				string account = key == null ? string.Empty : key.ToString();
				if (account.Length > 0 && !accounts.Exists(a => string.Equals(a, account, StringComparison.OrdinalIgnoreCase)))
					accounts.Add(account);
			}
			accounts.Sort(StringComparer.OrdinalIgnoreCase);

			StringBuilder text = new StringBuilder();
			foreach (string account in accounts)
			{
				string entry = account;
				if (bWithWhere && hWhereChanged != null)
				{
					string servers = JoinServers(hWhereChanged[account], ", ");
					if (servers.Length > 0)
						entry += " (" + servers + ")";
				}
				if (text.Length > 0)
					text.Append(bHtml ? "<br>" : ", ");
				text.Append(bHtml ? WebUtility.HtmlEncode(entry) : entry);
			}
			return text.ToString();
		}

		/// <summary>Distinct server names of one server entry (a list or a single name), joined.</summary>
		internal static string JoinServers(object servers, string separator)
		{
			List<string> names = new List<string>();
			CollectServers(servers, names);
			return string.Join(separator, names.ToArray());
		}

		internal static void CollectServers(object servers, List<string> names)
		{
			if (servers == null)
				return;
			string single = servers as string;
			IEnumerable many = servers as IEnumerable;
			if (single == null && many != null)
			{
				foreach (object server in many)
					CollectServers(server, names);
				return;
			}
			string name = servers.ToString();
			if (name.Length > 0 && !names.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
				names.Add(name);
		}
	}
}
