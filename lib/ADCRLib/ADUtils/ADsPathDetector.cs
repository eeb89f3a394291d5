using System;

namespace ADCRLib.ADUtils
{
	/// <summary>
	/// Tells the forms a directory object name comes in apart.
	/// </summary>
	public static class ADsPathDetector
	{
		/// <summary>
		/// A canonical name starts with a DNS domain name followed by '/', as in
		/// "test.local/Users/John"; a bare DNS domain name ("test.local") is the canonical name of
		/// the domain itself. Distinguished names (with '=') and ADsPaths ("LDAP://...") are not.
		/// </summary>
		public static bool IsCanonicalName(string name)
		{
			if (string.IsNullOrEmpty(name) || name.IndexOf("://", StringComparison.Ordinal) >= 0)
			{
				return false;
			}
			int slash = name.IndexOf('/');
			string domain = slash == -1 ? name : name.Substring(0, slash);
			if (domain.Length == 0 || domain.IndexOf('.') <= 0 || domain.EndsWith(".") || domain.IndexOf('=') >= 0)
			{
				return false;
			}
			foreach (char c in domain)
			{
				if (!(char.IsLetterOrDigit(c) || c == '-' || c == '.'))
				{
					return false;
				}
			}
			return true;
		}
	}
}
