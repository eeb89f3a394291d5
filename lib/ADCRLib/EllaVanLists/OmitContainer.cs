using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace ADCRLib.EllaVanLists
{
	/// <summary>
	/// A list of entries to leave out of a report: each entry of the list file is a text or a
	/// wildcard pattern ('*' any run of characters, '?' one character). A missing or unreadable list
	/// file gives an empty list.
	/// </summary>
	public class OmitContainer
	{
		private readonly List<Regex> patterns = new List<Regex>();

		public OmitContainer()
		{
		}

		public OmitContainer(TxtFileReader reader, bool caseSensitive)
		{
			try
			{
				foreach (string entry in reader.GetData(false).Keys)
				{
					this.Add(entry, caseSensitive);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceInformation("Omit list {0} not read: {1}", reader.FileName, ex.Message);
			}
		}

		public void Add(string entry, bool caseSensitive)
		{
			string pattern = "^" + Regex.Escape(entry).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			this.patterns.Add(new Regex(pattern, RegexOptions.Singleline | (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase)));
		}

		/// <summary>True when the whole text matches an entry of the list.</summary>
		public bool IsOmit(string text)
		{
			if (text == null)
			{
				return false;
			}
			foreach (Regex pattern in this.patterns)
			{
				if (pattern.IsMatch(text))
				{
					return true;
				}
			}
			return false;
		}
	}
}
