using System;
using System.Collections;

namespace EllaVanLib.DataBase.AD
{
	/// <summary>
	/// One changed object: its path, class and kind of change, the changed properties
	/// (arrDetails, ADChangeDetails items) and who changed it, when and where.
	/// </summary>
	[Serializable]
	public class ADChangeElem : ICloneable
	{
		/// <summary>Naming contexts of the snapshot the change was found in.</summary>
		[Serializable]
		public class RepHeader
		{
			public string configurationDN = string.Empty;
			public string schemaDN = string.Empty;

			public RepHeader()
			{
			}

			public RepHeader(RepHeader source)
			{
				configurationDN = source.configurationDN;
				schemaDN = source.schemaDN;
			}
		}

		/// <summary>Path of the object (its old path when it moved).</summary>
		public string strObjectPath = string.Empty;
		/// <summary>Path of the object after a move or rename.</summary>
		public string strObjectPath_New = string.Empty;
		/// <summary>Object class as reported.</summary>
		public string strObjectType = string.Empty;
		/// <summary>Object class as the schema names it (a group's kind for groups).</summary>
		public string strObjectTypeInSchema = string.Empty;
		public string strObjectGuid = string.Empty;
		public string ObjectSid = string.Empty;
		/// <summary>whenChanged text of the object.</summary>
		public string WhenChanged = string.Empty;
		/// <summary>Marks where the change came from (e.g. the mail server's audit log).</summary>
		public string objectstring = string.Empty;
		public ChangeType ctChangeType = ChangeType.NoData;

		/// <summary>Changed properties, ADChangeDetails items.</summary>
		public ArrayList arrDetails = new ArrayList();
		/// <summary>Account ("DOMAIN\user") to the time it made the change (DateTime).</summary>
		public Hashtable hWhoChanged = new Hashtable();
		/// <summary>Account ("DOMAIN\user") to the servers it changed it on (List&lt;string&gt;).</summary>
		public Hashtable hWhereChanged = new Hashtable();
		/// <summary>Extra facts about the object for rules and reports (name to value).</summary>
		public Hashtable htObjProps = new Hashtable();
		/// <summary>Properties of the object as read from its snapshot (LDAP name to ADProp).</summary>
		public Hashtable htRWObjProps = new Hashtable();
		public RepHeader m_RepHeader = new RepHeader();

		/// <summary>Time of the change; DateTime.MinValue while unknown.</summary>
		public DateTime when = DateTime.MinValue;
		/// <summary>Timestamp of the event that gave the author; a later event replaces it.</summary>
		public int ww_timespamp;
		/// <summary>Distance, in whole seconds, between the event being matched and WhenChanged.</summary>
		public int EventDifferent;
		/// <summary>The element was split off for a path change and is not split again.</summary>
		public bool bObjectPath;
		/// <summary>The change comes from the mail server's admin audit log.</summary>
		public bool bIsExchangeAAL;
		/// <summary>An audit-log event has been attached to this change.</summary>
		public bool bIsReferencedToAAL;

		public ADChangeElem()
		{
		}

		/// <summary>
		/// Copies source with its own lists and tables: each detail is copied, so the copy's details
		/// can be removed or changed while source keeps its own.
		/// </summary>
		public ADChangeElem(ADChangeElem source)
		{
			strObjectPath = source.strObjectPath;
			strObjectPath_New = source.strObjectPath_New;
			strObjectType = source.strObjectType;
			strObjectTypeInSchema = source.strObjectTypeInSchema;
			strObjectGuid = source.strObjectGuid;
			ObjectSid = source.ObjectSid;
			WhenChanged = source.WhenChanged;
			objectstring = source.objectstring;
			ctChangeType = source.ctChangeType;
			arrDetails = new ArrayList();
			if (source.arrDetails != null)
			{
				foreach (object detail in source.arrDetails)
				{
					ADChangeDetails adDetail = detail as ADChangeDetails;
					arrDetails.Add(adDetail != null ? new ADChangeDetails(adDetail) : detail);
				}
			}
			hWhoChanged = source.hWhoChanged == null ? new Hashtable() : (Hashtable)source.hWhoChanged.Clone();
			hWhereChanged = ADChangeDetails.CopyWhereTable(source.hWhereChanged);
			htObjProps = source.htObjProps == null ? new Hashtable() : (Hashtable)source.htObjProps.Clone();
			htRWObjProps = source.htRWObjProps == null ? new Hashtable() : (Hashtable)source.htRWObjProps.Clone();
			m_RepHeader = source.m_RepHeader == null ? new RepHeader() : new RepHeader(source.m_RepHeader);
			when = source.when;
			ww_timespamp = source.ww_timespamp;
			EventDifferent = source.EventDifferent;
			bObjectPath = source.bObjectPath;
			bIsExchangeAAL = source.bIsExchangeAAL;
			bIsReferencedToAAL = source.bIsReferencedToAAL;
		}

		public object Clone()
		{
			return new ADChangeElem(this);
		}
	}
}
