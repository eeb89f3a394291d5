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

		/// <summary>
		/// The distinguished name of the object a canonical name ("test.local/Users/Ann") names,
		/// found level by level in the domain's directory (an ou or cn of that name below the
		/// level before). Throws when the directory cannot be read or has no such object.
		/// </summary>
		public string ConvertCanonicalToDistinguished(string canonicalName)
		{
			List<string> parts = SplitCanonical(canonicalName);
			string domain = parts[0];
			using (System.DirectoryServices.DirectoryEntry root = AD_Utils.GetDomainEntry(domain, null))
			{
				string dn = root.Path.Substring(root.Path.LastIndexOf('/') + 1);
				for (int i = 1; i < parts.Count; i++)
				{
					string name = EscapeFilter(parts[i]);
					using (System.DirectoryServices.DirectoryEntry level = AD_Utils.GetDomainEntry(domain, dn))
					using (System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(level, "(|(ou=" + name + ")(cn=" + name + "))", new string[] { "ou", "cn" }, System.DirectoryServices.SearchScope.OneLevel))
					{
						System.DirectoryServices.SearchResult found = searcher.FindOne();
						if (found == null)
							throw new ArgumentException("No object " + canonicalName + " in the directory.");
						dn = found.Path.Substring(found.Path.LastIndexOf('/') + 1);
					}
				}
				return dn;
			}
		}

		/// <summary>
		/// The NT4 form ("TEST\ann") of the account a canonical name names: the domain's first label
		/// in upper case and the account's sAMAccountName (uid where the directory has none).
		/// Throws as ConvertCanonicalToDistinguished does.
		/// </summary>
		public string ConvertCanonicalToNT4Name(string canonicalName)
		{
			string domain = SplitCanonical(canonicalName)[0];
			string dn = ConvertCanonicalToDistinguished(canonicalName);
			using (System.DirectoryServices.DirectoryEntry entry = AD_Utils.GetDomainEntry(domain, dn))
			using (System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(entry, "(objectClass=*)", new string[] { "sAMAccountName", "uid" }, System.DirectoryServices.SearchScope.Base))
			{
				System.DirectoryServices.SearchResult found = searcher.FindOne();
				string account = string.Empty;
				foreach (string attribute in new string[] { "sAMAccountName", "uid" })
				{
					if (account.Length == 0 && found != null && found.Properties.Contains(attribute))
						account = found.Properties[attribute][0].ToString();
				}
				if (account.Length == 0)
					return string.Empty;
				return domain.Split('.')[0].ToUpperInvariant() + "\\" + account;
			}
		}

		/// <summary>The domain and the names of a canonical name, "\/" read as a '/' inside a name.</summary>
		private List<string> SplitCanonical(string canonicalName)
		{
			List<string> parts = new List<string>();
			StringBuilder current = new StringBuilder();
			for (int i = 0; i < canonicalName.Length; i++)
			{
				if (canonicalName[i] == '\\' && i + 1 < canonicalName.Length && canonicalName[i + 1] == '/')
				{
					current.Append('/');
					i++;
				}
				else if (canonicalName[i] == '/')
				{
					parts.Add(current.ToString());
					current.Length = 0;
				}
				else
					current.Append(canonicalName[i]);
			}
			parts.Add(current.ToString());
			if (parts[0].Length == 0)
				parts[0] = m_domain;
			return parts;
		}

		private static string EscapeFilter(string value)
		{
			return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
		}
	}
}
