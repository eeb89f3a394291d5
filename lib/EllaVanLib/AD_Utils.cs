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
	}
}
