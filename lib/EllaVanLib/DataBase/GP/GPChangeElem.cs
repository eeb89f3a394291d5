using System;
using System.Collections;
using System.Collections.Generic;
using EllaVanLib.DataBase.AD;

namespace EllaVanLib.DataBase.GP
{
	/// <summary>
	/// One changed group policy object: its GUID and display name, the kind of change, the changed
	/// setting containers (arrGPChangeContainer, GPChangeContainer items) and who changed it, when
	/// and where.
	/// </summary>
	[Serializable]
	public class GPChangeElem
	{
		public string strGPOGuid = string.Empty;
		public string strGPODisplayName = string.Empty;
		public ChangeType ctChangeType = ChangeType.NoData;
		/// <summary>Changed setting containers, GPChangeContainer items.</summary>
		public ArrayList arrGPChangeContainer = new ArrayList();
		/// <summary>Account ("DOMAIN\user") to the time it made the change (DateTime).</summary>
		public Hashtable hWhoChanged = new Hashtable();
		/// <summary>Account ("DOMAIN\user") to the servers it changed it on (List&lt;string&gt;).</summary>
		public Hashtable hWhereChanged = new Hashtable();
		/// <summary>Latest time of change; DateTime.MinValue while unknown.</summary>
		public DateTime WhenChanged = DateTime.MinValue;

		public GPChangeElem()
		{
		}

		/// <summary>The accounts that changed the policy, for the HTML report (see ADChanges.GetWhoChangedString).</summary>
		public string GetWhoChangedString()
		{
			return ADChanges.GetWhoChangedString(hWhoChanged, hWhereChanged, false, true);
		}

		/// <summary>
		/// The servers the policy was changed on, for the HTML report: each server once, in
		/// alphabetical order ignoring case, separated by "&lt;br&gt;"; empty when none is known.
		/// </summary>
		public string GetWhere()
		{
			List<string> servers = new List<string>();
			if (hWhereChanged != null)
			{
				foreach (object entry in hWhereChanged.Values)
					ADChanges.CollectServers(entry, servers);
			}
			servers.Sort(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < servers.Count; i++)
				servers[i] = System.Net.WebUtility.HtmlEncode(servers[i]);
			return string.Join("<br>", servers.ToArray());
		}
	}
}
