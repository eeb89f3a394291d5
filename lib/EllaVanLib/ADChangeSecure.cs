using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;
using ADCRLib.LDAPOperations;

namespace EllaVanLib
{
	/// <summary>The part of a security descriptor a security change is for.</summary>
	public enum ChangeSecurityFor
	{
		/// <summary>Not known: every part (owner, group, permissions, auditing) is rendered.</summary>
		Unknown
	}

	/// <summary>
	/// Reads what the reports need to know about a domain's security: the root domain's names and
	/// RootDSE values, account names of SIDs, the groups of a user, and security descriptors (SDDL)
	/// as readable entries. Controllers are reached as "LDAP://" + the domain's controller as the
	/// .config maps it (AD_Utils.GetLdapServer), or the server set in ServerName.
	/// </summary>
	public class ADChangeSecure
	{
		/// <summary>Controller that SIDs are resolved on; empty uses the domain given with each call.</summary>
		public string ServerName { get; set; }
		/// <summary>Resolved names are given as "DOMAIN\name" instead of "name".</summary>
		public bool BShowDomainsInResolvedNames { get; set; }

		// SID to resolved name; a SID that could not be resolved is kept as itself.
		private readonly Dictionary<string, string> sidCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public ADChangeSecure()
		{
			ServerName = string.Empty;
		}

		#region Root domain and RootDSE

		/// <summary>
		/// A RootDSE attribute of the domain's controller as text (the first value), or an empty
		/// text when the controller or the attribute cannot be read.
		/// </summary>
		public static string GetRootDSEPropertyStringValue(string domainName, string propertyName)
		{
			object[] values = ReadRootDSE(domainName, propertyName);
			return values.Length > 0 && values[0] != null ? values[0].ToString() : string.Empty;
		}

		/// <summary>The forest root domain's distinguished name as its RootDSE states it; empty when not stated.</summary>
		public static string GetRootDomainDNameFromProperty(string domainName)
		{
			return GetRootDSEPropertyStringValue(domainName, "rootDomainNamingContext");
		}

		/// <summary>
		/// The forest root domain's distinguished name: from RootDSE (rootDomainNamingContext, else
		/// defaultNamingContext, else the first naming context), else made from the DNS name, so
		/// "test.local" gives "dc=test,dc=local".
		/// </summary>
		public static string GetRootDomainDName(string domainName)
		{
			string dn = GetRootDomainDNameFromProperty(domainName);
			if (dn.Length == 0)
				dn = GetRootDSEPropertyStringValue(domainName, "defaultNamingContext");
			if (dn.Length == 0)
				dn = GetRootDSEPropertyStringValue(domainName, "namingContexts");
			if (dn.Length == 0)
				dn = AD_Utils.GetDomainDN(domainName);
			return dn;
		}

		/// <summary>The forest root domain's DNS (canonical) name, so "DC=test,DC=local" gives "test.local".</summary>
		public static string GetRootDomainCName(string domainName)
		{
			return ADCRLib.DirectoryDumper.DomainOfDN(GetRootDomainDName(domainName));
		}

		/// <summary>
		/// Values of one RootDSE attribute. RootDSE is bound by name first; where that binding is
		/// not supported (Mono), a base search on the server's root reads it instead.
		/// </summary>
		static object[] ReadRootDSE(string host, string propertyName)
		{
			host = AD_Utils.GetLdapServer(host);
			string server = string.IsNullOrEmpty(host) ? string.Empty : host + "/";
			try
			{
				using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + server + "RootDSE"))
				{
					PropertyValueCollection values = rootDse.Properties[propertyName];
					object[] result = new object[values.Count];
					values.CopyTo(result, 0);
					return result;
				}
			}
			catch (Exception e)
			{
				Trace.TraceInformation("RootDSE of {0} not bound by name: {1}", host, e.Message);
			}
			if (string.IsNullOrEmpty(host))
				return new object[0];
			try
			{
				using (DirectoryEntry root = new DirectoryEntry("LDAP://" + host))
				using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=*)"))
				{
					searcher.SearchScope = SearchScope.Base;
					searcher.PropertiesToLoad.Add(propertyName);
					SearchResult result = searcher.FindOne();
					if (result != null && result.Properties.Contains(propertyName))
					{
						ResultPropertyValueCollection values = result.Properties[propertyName];
						object[] copy = new object[values.Count];
						values.CopyTo(copy, 0);
						return copy;
					}
				}
			}
			catch (Exception e)
			{
				Trace.TraceWarning("RootDSE of {0} could not be read: {1}", host, e.Message);
			}
			return new object[0];
		}

		/// <summary>The domain's naming context as an LDAP path on host.</summary>
		static string DomainPath(string host, string domainName)
		{
			string dn = GetRootDSEPropertyStringValue(host, "defaultNamingContext");
			if (dn.Length == 0)
				dn = GetRootDSEPropertyStringValue(host, "namingContexts");
			if (dn.Length == 0)
				dn = AD_Utils.GetDomainDN(domainName);
			return "LDAP://" + host + (dn.Length > 0 ? "/" + dn : string.Empty);
		}

		#endregion

		#region Accounts and groups

		/// <summary>
		/// Names of the groups userName of domainName belongs to, directly or through other groups,
		/// as their common names. The user is found by sAMAccountName or uid; the groups by the
		/// user's memberOf and by groups listing it as member or uniqueMember. An unknown user has
		/// no groups.
		/// </summary>
		public List<string> GetUserGroupMembership(string domainName, string userName)
		{
			List<string> groups = new List<string>();
			string host = HostFor(domainName);
			using (DirectoryEntry root = new DirectoryEntry(DomainPath(host, domainName)))
			{
				string filter = "(|(sAMAccountName=" + LDAPQueries.EscapeFilterValue(userName) + ")(uid=" + LDAPQueries.EscapeFilterValue(userName) + "))";
				SearchResult user;
				using (DirectorySearcher searcher = new DirectorySearcher(root, filter))
				{
					searcher.PropertiesToLoad.Add("distinguishedName");
					searcher.PropertiesToLoad.Add("memberOf");
					user = searcher.FindOne();
				}
				if (user == null)
					return groups;

				List<string> seen = new List<string>();
				Queue<string> pending = new Queue<string>();
				pending.Enqueue(EntryDN(user));
				if (user.Properties.Contains("memberOf"))
				{
					foreach (object groupDN in user.Properties["memberOf"])
						pending.Enqueue(groupDN.ToString());
				}
				bool first = true;
				while (pending.Count > 0)
				{
					string dn = pending.Dequeue();
					if (dn.Length == 0 || seen.Exists(s => string.Equals(s, dn, StringComparison.OrdinalIgnoreCase)))
						continue;
					seen.Add(dn);
					if (!first)
					{
						string name = CommonName(dn);
						if (!groups.Exists(g => string.Equals(g, name, StringComparison.OrdinalIgnoreCase)))
							groups.Add(name);
					}
					first = false;
					string memberFilter = "(|(member=" + LDAPQueries.EscapeFilterValue(dn) + ")(uniqueMember=" + LDAPQueries.EscapeFilterValue(dn) + "))";
					using (DirectorySearcher searcher = new DirectorySearcher(root, memberFilter))
					{
						searcher.PropertiesToLoad.Add("distinguishedName");
						foreach (SearchResult group in searcher.FindAll())
							pending.Enqueue(EntryDN(group));
					}
				}
			}
			return groups;
		}

		/// <summary>
		/// The account name of a SID ("DOMAIN\name" with BShowDomainsInResolvedNames, else "name"):
		/// well-known SIDs by the system, others by their objectSid in the directory of ServerName or
		/// domainName. A SID that cannot be resolved is returned as it was given. Answers, failures
		/// included, are kept until RemoveSIDFromCash.
		/// </summary>
		public string GetNameBySID(string sid, string domainName)
		{
			if (string.IsNullOrEmpty(sid))
				return sid;
			string name;
			if (!sidCache.TryGetValue(sid, out name))
			{
				name = TranslateWellKnown(sid);
				if (name == null)
					name = FindInDirectory(sid, domainName);
				if (name == null)
					name = sid;
				sidCache[sid] = name;
			}
			return ShownName(name);
		}

		/// <summary>An account name as shown: without its domain part unless BShowDomainsInResolvedNames.</summary>
		string ShownName(string account)
		{
			int slash = account.IndexOf('\\');
			return BShowDomainsInResolvedNames || slash < 0 ? account : account.Substring(slash + 1);
		}

		/// <summary>
		/// Forgets a cached answer so the next GetNameBySID asks again: the entry of the SID given,
		/// or every entry that answered with the name given (an unresolved SID answers with itself).
		/// </summary>
		public void RemoveSIDFromCash(string sidOrName)
		{
			if (string.IsNullOrEmpty(sidOrName))
				return;
			if (sidCache.Remove(sidOrName))
				return;
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, string> entry in sidCache)
			{
				if (string.Equals(entry.Value, sidOrName, StringComparison.OrdinalIgnoreCase))
					keys.Add(entry.Key);
			}
			foreach (string key in keys)
				sidCache.Remove(key);
		}

		static string TranslateWellKnown(string sid)
		{
			try
			{
				SecurityIdentifier identifier = new SecurityIdentifier(sid);
				if (identifier.AccountDomainSid != null)
					return null;
				return identifier.Translate(typeof(NTAccount)).Value;
			}
			catch (Exception)
			{
				return null;
			}
		}

		string FindInDirectory(string sid, string domainName)
		{
			string host = HostFor(domainName);
			try
			{
				using (DirectoryEntry root = new DirectoryEntry(DomainPath(host, domainName)))
				using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectSid=" + LDAPQueries.EscapeFilterValue(sid) + ")"))
				{
					searcher.PropertiesToLoad.Add("sAMAccountName");
					searcher.PropertiesToLoad.Add("distinguishedName");
					SearchResult found = searcher.FindOne();
					if (found == null)
						return null;
					string dn = EntryDN(found);
					string account = found.Properties.Contains("sAMAccountName") ? found.Properties["sAMAccountName"][0].ToString() : CommonName(dn);
					string domain = ADCRLib.DirectoryDumper.DomainOfDN(dn);
					string netbios = domain.Split('.')[0].ToUpperInvariant();
					return netbios.Length > 0 ? netbios + "\\" + account : account;
				}
			}
			catch (Exception e)
			{
				Trace.TraceWarning("SID {0} not resolved on {1}: {2}", sid, host, e.Message);
				return null;
			}
		}

		string HostFor(string domainName)
		{
			return string.IsNullOrEmpty(ServerName) ? AD_Utils.GetLdapServer(domainName) : ServerName;
		}

		static string EntryDN(SearchResult result)
		{
			if (result.Properties.Contains("distinguishedName"))
				return result.Properties["distinguishedName"][0].ToString();
			string path = result.Path;
			int slash = path.IndexOf('/', path.IndexOf("//", StringComparison.Ordinal) + 2);
			return slash >= 0 ? path.Substring(slash + 1) : path;
		}

		/// <summary>The value of the first part of a distinguished name: "CN=Admins,OU=x" gives "Admins".</summary>
		static string CommonName(string dn)
		{
			List<string> parts = AD_Utils.SplitDN(dn);
			string first = parts.Count > 0 ? parts[0] : string.Empty;
			int equals = first.IndexOf('=');
			return AD_Utils.UnescapeDNValue(equals >= 0 ? first.Substring(equals + 1).Trim() : first);
		}

		#endregion

		#region Security descriptors

		/// <summary>
		/// A security descriptor (SDDL) as readable entries, joined with the program's list
		/// separator: "Owner: name", "Group: name", then one entry per access rule, such as
		/// "Allow DOMAIN\name: Read property, Write property". Accounts are resolved on
		/// domainController (null uses ServerName or domainName). Inherited rules are left out
		/// unless bIncludeInherited. Text that is not SDDL gives an empty readable text.
		/// </summary>
		public void ReturnSecurityChangesObject(string domainController, string domainName, string sddl, ref string readable, ChangeSecurityFor changeFor, bool bIncludeInherited)
		{
			List<string> entries = ReadableEntries(domainController, domainName, sddl, bIncludeInherited);
			readable = entries == null ? string.Empty : string.Join(ListSeparator, entries.ToArray());
		}

		/// <summary>
		/// What changed between two values: oldVal gets the entries only the old value has (taken
		/// away) and newVal those only the new value has (added), each joined with the program's
		/// list separator. Security descriptors are compared as readable entries (see the other
		/// overload); other values, such as member lists, as lists split on that separator.
		/// </summary>
		public void ReturnSecurityChangesObject(string domainController, string domainName, string oldValue, string newValue, ref string oldVal, ref string newVal, ChangeSecurityFor changeFor, bool bIncludeInherited)
		{
			List<string> oldEntries = ReadableEntries(domainController, domainName, oldValue, bIncludeInherited);
			List<string> newEntries = ReadableEntries(domainController, domainName, newValue, bIncludeInherited);
			if (oldEntries == null)
				oldEntries = SplitList(oldValue);
			if (newEntries == null)
				newEntries = SplitList(newValue);

			List<string> removed = oldEntries.FindAll(e => !newEntries.Contains(e));
			List<string> added = newEntries.FindAll(e => !oldEntries.Contains(e));
			oldVal = string.Join(ListSeparator, removed.ToArray());
			newVal = string.Join(ListSeparator, added.ToArray());
		}

		static string ListSeparator
		{
			get { return StringTable.bzt(638458072); }
		}

		static List<string> SplitList(string value)
		{
			List<string> items = new List<string>();
			if (string.IsNullOrEmpty(value))
				return items;
			foreach (string item in value.Split(new string[] { ListSeparator }, StringSplitOptions.RemoveEmptyEntries))
			{
				string trimmed = item.Trim();
				if (trimmed.Length > 0 && !items.Contains(trimmed))
					items.Add(trimmed);
			}
			return items;
		}

		/// <summary>The readable entries of an SDDL text, or null when the text is not SDDL.</summary>
		List<string> ReadableEntries(string domainController, string domainName, string sddl, bool bIncludeInherited)
		{
			if (string.IsNullOrEmpty(sddl))
				return new List<string>();
			string text = sddl.Trim();
			if (!(text.StartsWith("O:") || text.StartsWith("G:") || text.StartsWith("D:") || text.StartsWith("S:")))
				return null;

			string savedServer = ServerName;
			if (!string.IsNullOrEmpty(domainController))
				ServerName = domainController;
			try
			{
				List<string> entries = new List<string>();
				int pos = 0;
				while (pos < text.Length)
				{
					if (pos + 1 >= text.Length || text[pos + 1] != ':')
						return null;
					char part = text[pos];
					int end = NextPart(text, pos + 2);
					string body = text.Substring(pos + 2, end - pos - 2);
					switch (part)
					{
						case 'O':
							entries.Add("Owner: " + AccountName(body, domainName));
							break;
						case 'G':
							entries.Add("Group: " + AccountName(body, domainName));
							break;
						case 'D':
						case 'S':
							if (!AddAces(entries, body, domainName, bIncludeInherited))
								return null;
							break;
						default:
							return null;
					}
					pos = end;
				}
				return entries;
			}
			finally
			{
				ServerName = savedServer;
			}
		}

		/// <summary>Start of the next "X:" part after start, ignoring text inside parentheses.</summary>
		static int NextPart(string text, int start)
		{
			int depth = 0;
			for (int i = start; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '(')
					depth++;
				else if (c == ')')
					depth--;
				else if (depth == 0 && i + 1 < text.Length && text[i + 1] == ':' && "OGDS".IndexOf(c) >= 0)
					return i;
			}
			return text.Length;
		}

		bool AddAces(List<string> entries, string acl, string domainName, bool bIncludeInherited)
		{
			int pos = acl.IndexOf('(');
			while (pos >= 0)
			{
				int end = acl.IndexOf(')', pos);
				if (end < 0)
					return false;
				string[] fields = acl.Substring(pos + 1, end - pos - 1).Split(';');
				if (fields.Length < 6)
					return false;
				string type = fields[0].ToUpperInvariant();
				string flags = fields[1].ToUpperInvariant();
				bool inherited = flags.Contains("ID");
				if (bIncludeInherited || !inherited)
				{
					StringBuilder entry = new StringBuilder();
					switch (type)
					{
						case "A":
						case "OA":
							entry.Append("Allow");
							break;
						case "D":
						case "OD":
							entry.Append("Deny");
							break;
						case "AU":
						case "OU":
							entry.Append("Audit");
							if (flags.Contains("SA"))
								entry.Append(" success");
							if (flags.Contains("FA"))
								entry.Append(" failure");
							break;
						default:
							entry.Append(type);
							break;
					}
					entry.Append(' ').Append(AccountName(fields[5], domainName)).Append(": ").Append(RightsText(fields[2]));
					if (fields[3].Length > 0)
						entry.Append(" (").Append(fields[3]).Append(')');
					if (inherited)
						entry.Append(" [inherited]");
					entries.Add(entry.ToString());
				}
				pos = acl.IndexOf('(', end);
			}
			return true;
		}

		static readonly Dictionary<string, string> SidAliases = new Dictionary<string, string>
		{
			{ "AO", "BUILTIN\\Account Operators" }, { "BA", "BUILTIN\\Administrators" }, { "BG", "BUILTIN\\Guests" },
			{ "BO", "BUILTIN\\Backup Operators" }, { "BU", "BUILTIN\\Users" }, { "PO", "BUILTIN\\Print Operators" },
			{ "PU", "BUILTIN\\Power Users" }, { "RU", "BUILTIN\\Pre-Windows 2000 Compatible Access" }, { "SO", "BUILTIN\\Server Operators" },
			{ "RE", "BUILTIN\\Replicator" }, { "AU", "NT AUTHORITY\\Authenticated Users" }, { "AN", "NT AUTHORITY\\ANONYMOUS LOGON" },
			{ "SY", "NT AUTHORITY\\SYSTEM" }, { "LS", "NT AUTHORITY\\LOCAL SERVICE" }, { "NS", "NT AUTHORITY\\NETWORK SERVICE" },
			{ "PS", "NT AUTHORITY\\SELF" }, { "ED", "NT AUTHORITY\\ENTERPRISE DOMAIN CONTROLLERS" }, { "IU", "NT AUTHORITY\\INTERACTIVE" },
			{ "NU", "NT AUTHORITY\\NETWORK" }, { "SU", "NT AUTHORITY\\SERVICE" }, { "RC", "NT AUTHORITY\\RESTRICTED" },
			{ "WD", "Everyone" }, { "CO", "CREATOR OWNER" }, { "CG", "CREATOR GROUP" },
			{ "DA", "Domain Admins" }, { "DU", "Domain Users" }, { "DG", "Domain Guests" }, { "DC", "Domain Computers" },
			{ "DD", "Domain Controllers" }, { "CA", "Cert Publishers" }, { "EA", "Enterprise Admins" }, { "SA", "Schema Admins" },
			{ "PA", "Group Policy Creator Owners" }, { "RS", "RAS and IAS Servers" }, { "RO", "Enterprise Read-only Domain Controllers" }
		};

		static readonly List<string> DomainRelativeAliases = new List<string> { "DA", "DU", "DG", "DC", "DD", "CA", "EA", "SA", "PA", "RS", "RO" };

		/// <summary>
		/// The account of an SDDL trustee: a two-letter alias by its well-known name (domain groups
		/// under the domain's NetBIOS-style name), a SID through GetNameBySID.
		/// </summary>
		string AccountName(string sidText, string domainName)
		{
			string code = sidText.Trim().ToUpperInvariant();
			string alias;
			if (!SidAliases.TryGetValue(code, out alias))
				return GetNameBySID(sidText.Trim(), domainName);
			if (DomainRelativeAliases.Contains(code))
			{
				string netbios = ADCRLib.DirectoryDumper.DomainOfDN(AD_Utils.GetDomainDN(domainName)).Split('.')[0].ToUpperInvariant();
				if (netbios.Length > 0)
					alias = netbios + "\\" + alias;
			}
			return ShownName(alias);
		}

		static readonly string[][] RightCodes = new string[][]
		{
			new string[] { "GA", "Full control" }, new string[] { "GR", "Read" }, new string[] { "GW", "Write" }, new string[] { "GX", "Execute" },
			new string[] { "RC", "Read permissions" }, new string[] { "SD", "Delete" }, new string[] { "WD", "Change permissions" }, new string[] { "WO", "Take ownership" },
			new string[] { "RP", "Read property" }, new string[] { "WP", "Write property" }, new string[] { "CC", "Create child" }, new string[] { "DC", "Delete child" },
			new string[] { "LC", "List contents" }, new string[] { "SW", "Validated write" }, new string[] { "LO", "List object" }, new string[] { "DT", "Delete tree" },
			new string[] { "CR", "Extended right" }, new string[] { "FA", "File all access" }, new string[] { "FR", "File read" }, new string[] { "FW", "File write" },
			new string[] { "FX", "File execute" }, new string[] { "KA", "Key all access" }, new string[] { "KR", "Key read" }, new string[] { "KW", "Key write" },
			new string[] { "KX", "Key execute" }
		};

		static readonly KeyValuePair<int, string>[] RightBits = new KeyValuePair<int, string>[]
		{
			new KeyValuePair<int, string>(0x10000000, "Full control"), new KeyValuePair<int, string>(unchecked((int)0x80000000), "Read"),
			new KeyValuePair<int, string>(0x40000000, "Write"), new KeyValuePair<int, string>(0x20000000, "Execute"),
			new KeyValuePair<int, string>(0x00020000, "Read permissions"), new KeyValuePair<int, string>(0x00010000, "Delete"),
			new KeyValuePair<int, string>(0x00040000, "Change permissions"), new KeyValuePair<int, string>(0x00080000, "Take ownership"),
			new KeyValuePair<int, string>(0x00000010, "Read property"), new KeyValuePair<int, string>(0x00000020, "Write property"),
			new KeyValuePair<int, string>(0x00000001, "Create child"), new KeyValuePair<int, string>(0x00000002, "Delete child"),
			new KeyValuePair<int, string>(0x00000004, "List contents"), new KeyValuePair<int, string>(0x00000008, "Validated write"),
			new KeyValuePair<int, string>(0x00000080, "List object"), new KeyValuePair<int, string>(0x00000040, "Delete tree"),
			new KeyValuePair<int, string>(0x00000100, "Extended right")
		};

		/// <summary>The rights of an ACE as names: two-letter codes ("RPWP") or a number ("0x30").</summary>
		static string RightsText(string rights)
		{
			List<string> names = new List<string>();
			string text = rights.Trim();
			int mask;
			if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && int.TryParse(text.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out mask))
			{
				foreach (KeyValuePair<int, string> bit in RightBits)
				{
					if ((mask & bit.Key) == bit.Key)
					{
						names.Add(bit.Value);
						mask &= ~bit.Key;
					}
				}
				if (mask != 0)
					names.Add("0x" + mask.ToString("x"));
				return string.Join(", ", names.ToArray());
			}
			for (int i = 0; i + 1 < text.Length; i += 2)
			{
				string code = text.Substring(i, 2).ToUpperInvariant();
				string name = code;
				foreach (string[] pair in RightCodes)
				{
					if (pair[0] == code)
					{
						name = pair[1];
						break;
					}
				}
				names.Add(name);
			}
			return string.Join(", ", names.ToArray());
		}

		#endregion
	}
}
