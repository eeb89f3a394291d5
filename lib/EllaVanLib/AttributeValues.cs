using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;

namespace EllaVanLib
{
	/// <summary>
	/// The values of one attribute of a directory object as the directory holds them now, read with
	/// a search on the object itself (not from the entry's cache, which may hold uncommitted values).
	/// A large multi-valued attribute comes in ranges; each range is one collection.
	/// </summary>
	public sealed class AttributeValues : IEnumerable
	{
		private readonly List<ResultPropertyValueCollection> ranges = new List<ResultPropertyValueCollection>();

		public void ReadAttribute(DirectoryEntry entry, string attribute)
		{
			ranges.Clear();
			int low = 0;
			while (true)
			{
				string ranged = low == 0 ? attribute : string.Format("{0};range={1}-*", attribute, low);
				using (DirectorySearcher searcher = new DirectorySearcher(entry, "(objectClass=*)", new string[] { ranged }, SearchScope.Base))
				{
					SearchResult result = searcher.FindOne();
					if (result == null)
						return;
					string rangeName = null;
					foreach (string name in result.Properties.PropertyNames)
						if (name.StartsWith(attribute + ";range=", StringComparison.OrdinalIgnoreCase))
							rangeName = name;
					if (rangeName == null)
					{
						if (result.Properties.Contains(attribute))
							ranges.Add(result.Properties[attribute]);
						return;
					}
					ranges.Add(result.Properties[rangeName]);
					// "member;range=0-1499" is followed by 1500-*; the last range ends with "*".
					string end = rangeName.Substring(rangeName.LastIndexOf('-') + 1);
					if (end == "*")
						return;
					low = int.Parse(end) + 1;
				}
			}
		}

		/// <summary>Whether any value equals the text, ignoring case as the directory does.</summary>
		public bool ContainsValue(string value)
		{
			foreach (ResultPropertyValueCollection range in ranges)
				foreach (object existing in range)
					if (string.Compare(Convert.ToString(existing), value, StringComparison.OrdinalIgnoreCase) == 0)
						return true;
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			return ranges.GetEnumerator();
		}
	}
}
