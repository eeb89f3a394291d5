using System;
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
				dn = DomainNameToDN(domain);
			string path = "LDAP://" + GetLdapServer(domain) + (dn.Length > 0 ? "/" + dn : string.Empty);
			string user = GetDomainSetting("LdapUser", domain);
			if (string.IsNullOrEmpty(user))
				return new DirectoryEntry(path);
			return new DirectoryEntry(path, user, GetDomainSetting("LdapPassword", domain), AuthenticationTypes.None);
		}

		static string DomainNameToDN(string domain)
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
	}
}
