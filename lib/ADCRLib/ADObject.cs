using System.Collections;

namespace ADCRLib
{
	/// <summary>Questions about directory objects of a report.</summary>
	public static class ADObject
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
	}
}
