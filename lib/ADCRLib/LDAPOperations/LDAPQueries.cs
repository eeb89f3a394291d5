using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;

namespace ADCRLib.LDAPOperations
{
	/// <summary>Searches of the directory that give object GUIDs.</summary>
	public static class LDAPQueries
	{
		/// <summary>
		/// GUIDs (as text) of the objects below the LDAP path searchRoot whose attributes equal all
		/// the given values; values are escaped for the filter. Objects without objectGUID are left out.
		/// </summary>
		public static List<string> GetGuidsBySearchParameres(string searchRoot, Dictionary<string, string> parameters)
		{
			StringBuilder filter = new StringBuilder("(&");
			foreach (KeyValuePair<string, string> p in parameters)
				filter.Append('(').Append(p.Key).Append('=').Append(EscapeFilterValue(p.Value)).Append(')');
			filter.Append(')');

			List<string> guids = new List<string>();
			using (DirectoryEntry root = new DirectoryEntry(searchRoot))
			using (DirectorySearcher searcher = new DirectorySearcher(root, filter.ToString(), new[] { "objectGUID" }, SearchScope.Subtree))
			using (SearchResultCollection results = searcher.FindAll())
			{
				foreach (SearchResult result in results)
				{
					foreach (object value in result.Properties["objectGUID"])
					{
						byte[] bytes = value as byte[];
						if (bytes != null && bytes.Length == 16)
							guids.Add(new Guid(bytes).ToString());
					}
				}
			}
			return guids;
		}

		internal static string EscapeFilterValue(string value)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in value)
			{
				if (c == '*' || c == '(' || c == ')' || c == '\\' || c == '\0')
					result.Append('\\').Append(((int)c).ToString("x2"));
				else
					result.Append(c);
			}
			return result.ToString();
		}
	}
}
