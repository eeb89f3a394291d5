using System;
using System.DirectoryServices;

namespace ADCRLib.Configurations.Exchange
{
	/// <summary>The mail servers that the domain's configuration partition lists.</summary>
	public class ExchangeConfiguration
	{
		/// <summary>Server objects' version text begins so from the 2010 generation on ("Version 14.x").</summary>
		public const int FirstVersion = 14;

		/// <summary>
		/// The name of a mail server of the 2010 generation or later in the domain's forest; empty
		/// when there is none. Throws when the directory cannot be searched.
		/// </summary>
		public string Exchange2010InstalledServerName(string domain)
		{
			string configurationDN = ADCRLib.RealTime.StringFunctions.MakeConfigurationSearchString(EllaVanLib.AD_Utils.GetDomainDN(domain));
			using (DirectoryEntry root = EllaVanLib.AD_Utils.GetDomainEntry(domain, configurationDN))
			using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=msExchExchangeServer)", new string[] { "name", "serialNumber" }, SearchScope.Subtree))
			{
				foreach (SearchResult result in searcher.FindAll())
				{
					if (result.Properties["serialNumber"].Count == 0 || result.Properties["name"].Count == 0)
						continue;
					if (GetMajorVersion(result.Properties["serialNumber"][0].ToString()) >= FirstVersion)
						return result.Properties["name"][0].ToString();
				}
			}
			return string.Empty;
		}

		/// <summary>The major version in a server's version text ("Version 14.3 (Build 123.4)" gives 14); 0 when there is none.</summary>
		public static int GetMajorVersion(string serialNumber)
		{
			string text = (serialNumber ?? string.Empty).Trim();
			if (text.StartsWith("Version ", StringComparison.OrdinalIgnoreCase))
				text = text.Substring(8);
			int end = 0;
			while (end < text.Length && char.IsDigit(text[end]))
				end++;
			int version;
			return int.TryParse(text.Substring(0, end), out version) ? version : 0;
		}
	}
}
