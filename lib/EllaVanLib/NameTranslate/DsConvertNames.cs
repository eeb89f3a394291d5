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
			List<string> parts = AD_Utils.SplitDN(distinguishedName);
			if (parts.Count == 0 || parts.Exists(part => part.IndexOf('=') <= 0))
				throw new ArgumentException("Not a distinguished name: " + distinguishedName);
			string path = AD_Utils.DNToObjectPath(distinguishedName, null);
			return path.StartsWith("/") ? m_domain + path : path;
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
					string name = ADCRLib.LDAPOperations.LDAPQueries.EscapeFilterValue(parts[i]);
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
	}
}
