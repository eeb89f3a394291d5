using System;
using System.Collections.Generic;
using System.Text;

namespace EllaVanLib.NameTranslate
{
	/// <summary>
	/// Converts object names of a domain between their forms, as the directory's name cracking
	/// does for distinguished and canonical names.
	/// </summary>
	public class DsConvertNames
	{
		private readonly string m_domain;

		public DsConvertNames(string domain)
		{
			if (string.IsNullOrEmpty(domain))
				throw new ArgumentException("A domain is needed to convert names.", "domain");
			m_domain = domain;
		}

		/// <summary>
		/// "CN=Ann,OU=Sales,DC=test,DC=local" gives "test.local/Sales/Ann": the DC parts joined by
		/// dots, then the other parts from the top down, escapes removed and "/" in a name escaped
		/// as "\/". A name without DC parts takes this converter's domain. Throws ArgumentException
		/// when a part is not attribute=value.
		/// </summary>
		public string ConvertDistinguishedToCanonical(string distinguishedName)
		{
			List<string> dcs = new List<string>();
			List<string> names = new List<string>();
			foreach (string part in SplitParts(distinguishedName))
			{
				int eq = part.IndexOf('=');
				if (eq <= 0)
					throw new ArgumentException("Not a distinguished name: " + distinguishedName);
				string type = part.Substring(0, eq).Trim();
				string value = Unescape(part.Substring(eq + 1).Trim());
				if (type.Equals("DC", StringComparison.OrdinalIgnoreCase))
					dcs.Add(value);
				else
					names.Add(value.Replace("/", "\\/"));
			}
			StringBuilder result = new StringBuilder(dcs.Count > 0 ? string.Join(".", dcs.ToArray()) : m_domain);
			for (int i = names.Count - 1; i >= 0; i--)
				result.Append('/').Append(names[i]);
			return result.ToString();
		}

		private static List<string> SplitParts(string dn)
		{
			List<string> parts = new List<string>();
			StringBuilder current = new StringBuilder();
			for (int i = 0; i < dn.Length; i++)
			{
				char c = dn[i];
				if (c == '\\' && i + 1 < dn.Length)
				{
					current.Append(c).Append(dn[++i]);
					continue;
				}
				if (c == ',')
				{
					parts.Add(current.ToString());
					current.Length = 0;
					continue;
				}
				current.Append(c);
			}
			parts.Add(current.ToString());
			return parts;
		}

		private static string Unescape(string value)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '\\' && i + 1 < value.Length)
					i++;
				result.Append(value[i]);
			}
			return result.ToString();
		}
	}
}
