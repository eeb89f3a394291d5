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
	}
}
