using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.Text;

namespace EllaVanLib
{
	/// <summary>
	/// Helpers for reaching a domain's directory. A domain's controller, and the account to bind
	/// with, can be set in the program's .config (appSettings, domain name in lower case):
	/// LdapServer.&lt;domain&gt; (host:port), LdapUser.&lt;domain&gt;, LdapPassword.&lt;domain&gt;.
	/// A domain without these keys is reached by its own name with the caller's credentials.
	/// </summary>
	public static partial class AD_Utils
	{
		/// <summary>The controller set for the domain in the .config (host:port), else the domain name itself.</summary>
		public static string GetLdapServer(string domain)
		{
			string server = GetDomainSetting("LdapServer", domain);
			return string.IsNullOrEmpty(server) ? domain : server;
		}

		/// <summary>
		/// A DirectoryEntry on LDAP://server/dn, bound with the account set for the domain in the
		/// .config (none set: the caller's own credentials). A null or empty dn is the domain's
		/// own DN made from its name, so "test.local" gives "dc=test,dc=local".
		/// </summary>
		public static DirectoryEntry GetDomainEntry(string domain, string dn)
		{
			if (string.IsNullOrEmpty(dn))
				dn = GetDomainDN(domain);
			string path = "LDAP://" + GetLdapServer(domain) + (dn.Length > 0 ? "/" + dn : string.Empty);
			string user = GetDomainSetting("LdapUser", domain);
			if (string.IsNullOrEmpty(user))
				return new DirectoryEntry(path);
			return new DirectoryEntry(path, user, GetDomainSetting("LdapPassword", domain), AuthenticationTypes.None);
		}

		/// <summary>The domain's own DN made from its name ("test.local" gives "dc=test,dc=local").</summary>
		public static string GetDomainDN(string domain)
		{
			StringBuilder dn = new StringBuilder();
			foreach (string part in (domain ?? string.Empty).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (dn.Length > 0)
					dn.Append(',');
				dn.Append("dc=").Append(part);
			}
			return dn.ToString();
		}

		static string GetDomainSetting(string name, string domain)
		{
			if (string.IsNullOrEmpty(domain))
				return null;
			try
			{
				return ConfigurationManager.AppSettings[name + "." + domain.ToLowerInvariant()];
			}
			catch (ConfigurationErrorsException)
			{
				return null;
			}
		}

		/// <summary>
		/// The object path of a DN as the reports show it: the domain's DNS name, then the names
		/// of the containers down to the object, separated by '/', so
		/// "cn=Alice,ou=Users,dc=test,dc=local" with "test.local" gives "test.local/Users/Alice".
		/// An empty dnsName is made from the DN's dc= parts; a '/' inside a name is written "\/".
		/// </summary>
		public static string DNToObjectPath(string dn, string dnsName)
		{
			List<string> names = new List<string>();
			List<string> dcs = new List<string>();
			foreach (string rdn in SplitDN(dn))
			{
				int eq = rdn.IndexOf('=');
				string type = eq < 0 ? string.Empty : rdn.Substring(0, eq).Trim();
				string value = UnescapeDNValue(eq < 0 ? rdn : rdn.Substring(eq + 1).Trim());
				if (string.Equals(type, "dc", StringComparison.OrdinalIgnoreCase))
					dcs.Add(value);
				else
					names.Add(value.Replace("/", "\\/"));
			}
			if (string.IsNullOrEmpty(dnsName))
				dnsName = string.Join(".", dcs.ToArray());
			names.Reverse();
			StringBuilder path = new StringBuilder(dnsName);
			foreach (string name in names)
				path.Append('/').Append(name);
			return path.ToString();
		}

		/// <summary>The RDNs of a DN, split at the commas that are not escaped.</summary>
		internal static List<string> SplitDN(string dn)
		{
			List<string> parts = new List<string>();
			if (string.IsNullOrEmpty(dn))
				return parts;
			int start = 0;
			for (int i = 0; i < dn.Length; i++)
			{
				if (dn[i] == '\\')
					i++;
				else if (dn[i] == ',')
				{
					parts.Add(dn.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			parts.Add(dn.Substring(start).Trim());
			return parts;
		}

		/// <summary>An RDN value with its DN escapes ("\,", "\2C") undone.</summary>
		internal static string UnescapeDNValue(string value)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] != '\\' || i + 1 >= value.Length)
				{
					text.Append(value[i]);
					continue;
				}
				int code;
				if (i + 2 < value.Length && int.TryParse(value.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out code))
				{
					text.Append((char)code);
					i += 2;
				}
				else
				{
					text.Append(value[i + 1]);
					i++;
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// Checks that path is a full path without characters the file system refuses (with
		/// bIsFileName, also in its last part). On a fault errorText tells it and, with bShowMessage,
		/// a message box shows it under caption (the program's title when empty).
		/// </summary>
		public static bool ChechForInvalidPathChars(string path, bool bShowMessage, bool bIsFileName, string caption, ref string errorText)
		{
			errorText = string.Empty;
			path = path ?? string.Empty;
			int bad = path.IndexOfAny(System.IO.Path.GetInvalidPathChars());
			if (bad < 0 && bIsFileName)
			{
				string name = System.IO.Path.GetFileName(path);
				int nameBad = name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars());
				if (nameBad >= 0)
					bad = path.Length - name.Length + nameBad;
			}
			if (bad >= 0)
				errorText = string.Format(MessageText.GetStr_InvalidPathChars(), path[bad]);
			else if (!System.IO.Path.IsPathRooted(path))
				errorText = string.Format(MessageText.GetStr_PathNotFull(), path);
			if (errorText.Length == 0)
				return true;
			if (bShowMessage)
				System.Windows.Forms.MessageBox.Show(errorText, string.IsNullOrEmpty(caption) ? MessageText.GetStr_Mes_Title() : caption,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			return false;
		}

		/// <summary>Whether the licence of the named product allows its full edition (licence stand-in: never).</summary>
		public static bool IsFullVersion(string productName)
		{
			return new LicenseHelper(productName).IsValid;
		}

		/// <summary>
		/// The object path of a canonical name: object paths are canonical names with the domain
		/// part lower-cased and the spaces around each '/' removed, so "TEST.LOCAL/Users/ Ann" gives
		/// "test.local/Users/Ann". Text that is not a canonical name comes back unchanged.
		/// </summary>
		public static string CNToObjectPath(string canonicalName)
		{
			if (!ADCRLib.ADUtils.ADsPathDetector.IsCanonicalName(canonicalName))
				return canonicalName;
			string[] parts = canonicalName.Split('/');
			parts[0] = parts[0].Trim().ToLower();
			for (int i = 1; i < parts.Length; i++)
				parts[i] = parts[i].Trim();
			return string.Join("/", parts);
		}

		/// <summary>
		/// Escapes a name for an object path: "\" becomes "\\" and "/" becomes "\/", so a '/'
		/// inside a name is not read as a path separator. UnescapeString undoes it.
		/// </summary>
		public static string EscapeString(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			return text.Replace("\\", "\\\\").Replace("/", "\\/");
		}

		/// <summary>
		/// Undoes EscapeString and the escapes of a DN: a backslash before one of , + " \ &lt; &gt; ; = / #
		/// or a space stands for that character ("\/" is "/", "\," is ","). Any other backslash stays,
		/// so "DOMAIN\user" is left as it is.
		/// </summary>
		public static string UnescapeString(string text)
		{
			if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0)
				return text;
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length && ",+\"\\<>;=/# ".IndexOf(text[i + 1]) >= 0)
					i++;
				result.Append(text[i]);
			}
			return result.ToString();
		}

		/// <summary>
		/// The DNS name ("test.local") and the DN ("dc=test,dc=local") of a domain named by its DNS
		/// name or its DN, checked by reading the domain's root object through its directory
		/// (GetDomainEntry). A domain that does not answer throws.
		/// </summary>
		public static void GetDomainParameters(string domain, ref string dnsName, ref string ldapName)
		{
			if (string.IsNullOrEmpty(domain) || domain.Trim().Length == 0)
				throw new ArgumentException("No domain name given.", "domain");
			string dn = domain.IndexOf('=') >= 0 ? domain.Trim() : GetDomainDN(domain.Trim());
			string dns = ADCRLib.DirectoryDumper.DomainOfDN(dn).ToLowerInvariant();
			using (DirectoryEntry root = GetDomainEntry(dns, dn))
			using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=*)", new string[] { "objectClass" }, SearchScope.Base))
			{
				if (searcher.FindOne() == null)
					throw new InvalidOperationException("Domain not found: " + domain);
			}
			dnsName = dns;
			ldapName = dn;
		}

		/// <summary>
		/// The canonical path of a DN as name cracking gives it: the dc= parts as DNS name, then the
		/// other names from the top down ("cn=Ann,ou=Sales,dc=test,dc=local" gives
		/// "test.local/Sales/Ann").
		/// </summary>
		public static string DNToObjectPathLikeCrackNames(string dn)
		{
			return new NameTranslate.DsConvertNames("-").ConvertDistinguishedToCanonical(dn);
		}

		/// <summary>True when two author tables hold the same accounts (keys, case ignored); the times are not compared.</summary>
		public static bool HastableCompare(System.Collections.Hashtable first, System.Collections.Hashtable second)
		{
			if (first == null || second == null)
				return first == second;
			if (first.Count != second.Count)
				return false;
			foreach (object key in first.Keys)
			{
				bool found = false;
				foreach (object other in second.Keys)
				{
					if (string.Equals(Convert.ToString(key), Convert.ToString(other), StringComparison.OrdinalIgnoreCase))
					{
						found = true;
						break;
					}
				}
				if (!found)
					return false;
			}
			return true;
		}
	}
}
