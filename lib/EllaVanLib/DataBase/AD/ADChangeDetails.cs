using System;
using System.Collections;
using System.Collections.Generic;

namespace EllaVanLib.DataBase.AD
{
	/// <summary>
	/// One changed property of an object: its name, old and new values, and who changed it, when
	/// and on which servers.
	/// </summary>
	[Serializable]
	public class ADChangeDetails : ICloneable
	{
		/// <summary>Property name as shown in reports.</summary>
		public string strPropName = string.Empty;
		/// <summary>Property name as the directory spells it (LDAP name or pseudo-attribute).</summary>
		public string strPropName_Full = string.Empty;
		/// <summary>Old and new values as shown (escaped, resolved).</summary>
		public string strOldVal = string.Empty;
		public string strNewVal = string.Empty;
		/// <summary>Old value in full, before shortening for display.</summary>
		public string strOldVal_Full = string.Empty;
		/// <summary>Values as first read, before any resolving.</summary>
		public string strOldValOrigin = string.Empty;
		public string strNewValOrigin = string.Empty;
		/// <summary>Name under which omit lists and rules find this detail.</summary>
		public string strOmitDetail = string.Empty;
		/// <summary>whenChanged text of the object at the time the detail was read.</summary>
		public string WhenChanged = string.Empty;

		/// <summary>Account ("DOMAIN\user") to the time it made the change (DateTime).</summary>
		public Hashtable hWhoChanged = new Hashtable();
		/// <summary>Account ("DOMAIN\user") to the servers it changed it on (List&lt;string&gt;).</summary>
		public Hashtable hWhereChanged = new Hashtable();
		/// <summary>Time of the change; DateTime.MinValue while unknown.</summary>
		public DateTime when = DateTime.MinValue;
		/// <summary>Timestamp of the event that gave the author; a later event replaces it.</summary>
		public int ww_timespamp;
		/// <summary>1 when the detail carries the object's path (its rename), else 0.</summary>
		public int intObjectPath;

		/// <summary>Set for a detail that is filtered out; Applay_bDeleted removes such details.</summary>
		public bool bDeleted;
		/// <summary>The detail was made from an audit event, not read from the directory.</summary>
		public bool bFromEvent;
		/// <summary>Multi-valued property: the values hold the added and removed entries.</summary>
		public bool bMulti;
		/// <summary>The property had no value before / has none after.</summary>
		public bool bOldEmpty;
		public bool bNewEmpty;
		/// <summary>The property has no value to show at all.</summary>
		public bool bNovalue;
		/// <summary>Only the name of the property is reported (passwords, states).</summary>
		public bool bShowOnlyPropName;
		/// <summary>The property is known to have changed, its values are not.</summary>
		public bool bValuesUnknown;
		/// <summary>The detail comes from the mail server's admin audit log.</summary>
		public bool bIsExchangeAAL;
		/// <summary>The detail is a cmdlet parameter from the mail server's admin audit log.</summary>
		public bool bIsExchangeParameterAAL;

		public ADChangeDetails()
		{
		}

		/// <summary>
		/// Copies every field of source. The author and server tables are copied too, so changing
		/// the copy leaves source as it was.
		/// </summary>
		public ADChangeDetails(ADChangeDetails source)
		{
			strPropName = source.strPropName;
			strPropName_Full = source.strPropName_Full;
			strOldVal = source.strOldVal;
			strNewVal = source.strNewVal;
			strOldVal_Full = source.strOldVal_Full;
			strOldValOrigin = source.strOldValOrigin;
			strNewValOrigin = source.strNewValOrigin;
			strOmitDetail = source.strOmitDetail;
			WhenChanged = source.WhenChanged;
			hWhoChanged = source.hWhoChanged == null ? new Hashtable() : (Hashtable)source.hWhoChanged.Clone();
			hWhereChanged = CopyWhereTable(source.hWhereChanged);
			when = source.when;
			ww_timespamp = source.ww_timespamp;
			intObjectPath = source.intObjectPath;
			bDeleted = source.bDeleted;
			bFromEvent = source.bFromEvent;
			bMulti = source.bMulti;
			bOldEmpty = source.bOldEmpty;
			bNewEmpty = source.bNewEmpty;
			bNovalue = source.bNovalue;
			bShowOnlyPropName = source.bShowOnlyPropName;
			bValuesUnknown = source.bValuesUnknown;
			bIsExchangeAAL = source.bIsExchangeAAL;
			bIsExchangeParameterAAL = source.bIsExchangeParameterAAL;
		}

		public object Clone()
		{
			return new ADChangeDetails(this);
		}

		/// <summary>
		/// Brings both author tables back to the form the report reads, in place (a table shared
		/// with the element stays shared): a missing table is made empty, entries without an
		/// account are dropped, each time becomes a DateTime (a placeholder author's 0 or an
		/// unreadable value becomes DateTime.MinValue), and each server entry becomes a
		/// List&lt;string&gt;.
		/// </summary>
		public void RepairWhoHastables()
		{
			if (hWhoChanged == null)
				hWhoChanged = new Hashtable();
			if (hWhereChanged == null)
				hWhereChanged = new Hashtable();
			RepairTable(hWhoChanged, true);
			RepairTable(hWhereChanged, false);
		}

		static void RepairTable(Hashtable table, bool times)
		{
			ArrayList keys = new ArrayList(table.Keys);
			foreach (object key in keys)
			{
				object value = table[key];
				table.Remove(key);
				if (key.ToString().Length == 0)
					continue;
				if (times)
					table[key.ToString()] = ToTime(value);
				else
					table[key.ToString()] = ToServerList(value);
			}
		}

		internal static Hashtable CopyWhereTable(Hashtable where)
		{
			Hashtable copy = new Hashtable();
			if (where == null)
				return copy;
			foreach (DictionaryEntry entry in where)
			{
				List<string> servers = entry.Value as List<string>;
				copy[entry.Key] = servers != null ? new List<string>(servers) : entry.Value;
			}
			return copy;
		}

		static DateTime ToTime(object value)
		{
			if (value is DateTime)
				return (DateTime)value;
			DateTime parsed;
			string text = value as string;
			if (text != null && DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
				return parsed;
			return DateTime.MinValue;
		}

		static List<string> ToServerList(object value)
		{
			List<string> servers = new List<string>();
			ADChanges.CollectServers(value, servers);
			return servers;
		}
	}
}
