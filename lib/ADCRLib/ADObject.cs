using System.Collections;

namespace ADCRLib
{
	/// <summary>Questions about directory objects of a report.</summary>
	public class ADObject
	{
		/// <summary>
		/// True when one of the omit tables (either may be null) holds "type.property",
		/// "type.*" or "*.property" for this object type and property (case ignored).
		/// </summary>
		public static bool OmitProperty(string objectType, string propName, Hashtable omits, Hashtable moreOmits)
		{
			string type = (objectType ?? string.Empty).ToLower();
			string prop = (propName ?? string.Empty).ToLower();
			string[] keys = new string[] { type + "." + prop, type + ".*", "*." + prop };
			foreach (Hashtable table in new Hashtable[] { omits, moreOmits })
			{
				if (table == null)
				{
					continue;
				}
				foreach (string key in keys)
				{
					if (table.ContainsKey(key))
					{
						return true;
					}
				}
			}
			return false;
		}
	

		/// <summary>Properties left out of the reports, of their stored values, and of a renamed object's changes.</summary>
		public static Hashtable m_OmitProps = new Hashtable();
		public static Hashtable m_OmitStoreProps = new Hashtable();
		public static Hashtable m_OmitOnRenameProps = new Hashtable();

		/// <summary>
		/// A property list (ADChangeBuilder.GetFilePathByExecModule: the domain's own copy, else the
		/// common one) as a table of its entries ("type.property" patterns) under their lower case text.
		/// </summary>
		public static Hashtable LoadProperties(string listName, string domainName)
		{
			Hashtable properties = new Hashtable();
			ADChangeBuilder.OmitElementsToHash(ADChangeBuilder.GetFilePathByExecModule(listName, domainName), properties);
			return properties;
		}
	}
}
