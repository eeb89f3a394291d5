using System;

namespace sessioninterfaces
{
	/// <summary>Helpers shared by the program's parts: names of managed objects (domains) and their folders.</summary>
	public static class Shared_Methods
	{
		/// <summary>
		/// A domain name as it is used in file, folder, registry and task names: lower case, every
		/// character other than letters, digits and . - _ ~ escaped as %XX. Reversible.
		/// </summary>
		public static string ConvertNormalToEncodedManObjName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return string.Empty;
			return Uri.EscapeDataString(name.Trim().ToLowerInvariant());
		}

		/// <summary>The domain name that ConvertNormalToEncodedManObjName encoded.</summary>
		public static string ConvertEncodedToNormalManObjName(string encoded)
		{
			if (string.IsNullOrEmpty(encoded))
				return string.Empty;
			return Uri.UnescapeDataString(encoded);
		}

		/// <summary>
		/// An account written "domain\name" in one spelling whatever case the events use: the
		/// domain in upper case, the name with a capital first letter and the rest in lower case
		/// ("test\aLICE" gives "TEST\Alice"). Text without a backslash is taken as the name.
		/// </summary>
		public static string GetNetWrixCapitalizedUserName(string userName)
		{
			if (string.IsNullOrEmpty(userName))
				return userName;
			int slash = userName.LastIndexOf('\\');
			string domain = slash < 0 ? string.Empty : userName.Substring(0, slash + 1).ToUpperInvariant();
			string name = userName.Substring(slash + 1);
			if (name.Length > 0)
				name = name.Substring(0, 1).ToUpperInvariant() + name.Substring(1).ToLowerInvariant();
			return domain + name;
		}
	}
}
