using System;
using System.Configuration;
using System.DirectoryServices;
using System.IO;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>
	/// Directory helpers. A domain's directory is reached through the program's .config:
	/// appSettings LdapServer.&lt;domain&gt; (host:port), LdapUser.&lt;domain&gt; and LdapPassword.&lt;domain&gt;,
	/// the domain in lower case; an unmapped domain is reached by its own name.
	/// </summary>
	public static class AD_Utils
	{
		/// <summary>The server (host or host:port) that answers for the domain.</summary>
		public static string GetLdapServer(string domain)
		{
			string server = ConfigurationManager.AppSettings["LdapServer." + (domain ?? string.Empty).Trim().ToLowerInvariant()];
			return string.IsNullOrEmpty(server) ? (domain ?? string.Empty).Trim() : server;
		}

		/// <summary>The domain's own DN: dc= parts of its name (test.local gives dc=test,dc=local).</summary>
		public static string GetDomainDN(string domain)
		{
			string[] parts = (domain ?? string.Empty).Trim().Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++)
				parts[i] = "dc=" + parts[i];
			return string.Join(",", parts);
		}

		/// <summary>
		/// An entry on LDAP://server/dn of the domain, bound with the mapped account (anonymous
		/// when none is mapped); dn null or empty means the domain's own DN.
		/// </summary>
		public static DirectoryEntry GetDomainEntry(string domain, string dn)
		{
			string key = (domain ?? string.Empty).Trim().ToLowerInvariant();
			string path = "LDAP://" + GetLdapServer(domain) + "/" + (string.IsNullOrEmpty(dn) ? GetDomainDN(domain) : dn);
			string user = ConfigurationManager.AppSettings["LdapUser." + key];
			if (string.IsNullOrEmpty(user))
				return new DirectoryEntry(path);
			return new DirectoryEntry(path, user, ConfigurationManager.AppSettings["LdapPassword." + key], AuthenticationTypes.None);
		}

		/// <summary>
		/// Checks that path is a full path without characters the file system refuses (with
		/// bIsFileName, also in its last part). On a fault errorText tells it and, with bShowMessage,
		/// a message box shows it under caption (the program's title when empty).
		/// </summary>
		public static bool ChechForInvalidPathChars(string path, bool bShowMessage, bool bIsFileName, string caption, ref string errorText)
		{
			errorText = string.Empty;
			int bad = (path ?? string.Empty).IndexOfAny(Path.GetInvalidPathChars());
			if (bad < 0 && bIsFileName)
			{
				int nameBad = Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars());
				if (nameBad >= 0)
					bad = path.Length - Path.GetFileName(path).Length + nameBad;
			}
			if (bad >= 0)
				errorText = string.Format(MessageText.GetStr_InvalidPathChars(), path[bad]);
			else if (!Path.IsPathRooted(path ?? string.Empty))
				errorText = string.Format(MessageText.GetStr_PathNotFull(), path);
			if (errorText.Length == 0)
				return true;
			if (bShowMessage)
				MessageBox.Show(errorText, string.IsNullOrEmpty(caption) ? MessageText.GetStr_Mes_Title() : caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		/// <summary>Whether the licence of the named product allows its full edition (licence stand-in: never).</summary>
		public static bool IsFullVersion(string productName)
		{
			return new LicenseHelper(productName).IsValid;
		}
	}
}
