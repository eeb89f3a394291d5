// Licence texts and counts for the reports, read from the licence store stand-in (stubs/License),
// which holds no key: every report tells that no valid licence is installed.
using System;
using ADCRLib.EllaVanRegistry;

namespace EllaVanLib
{
	/// <summary>The licence state as HTML for the report mails.</summary>
	public class UserFriendlyLicense
	{
		/// <summary>What a licence counts.</summary>
		public enum TypeOfCountedItems
		{
			EnabledAccounts
		}

		/// <summary>The licence fault for a product as HTML; empty when the licence is valid.</summary>
		public string LicenseErrorHTML(LicenseHelper license, string productCode)
		{
			if (license.IsValid)
				return string.Empty;
			return string.Format("<p class=\"license-error\">{0}</p>", System.Net.WebUtility.HtmlEncode(string.Format(MessageText.GetStr_NoLicense(), productCode)));
		}

		/// <summary>
		/// A warning when the counted items pass the number the licence covers, as HTML; empty
		/// while they fit or when there is no valid licence (LicenseErrorHTML tells that).
		/// </summary>
		public string LicenseWarningHTML(LicenseHelper license, TypeOfCountedItems type, int count, string productCode)
		{
			if (!license.IsValid || count <= license.LicensedItemsCount)
				return string.Empty;
			return string.Format("<p class=\"license-warning\">{0}</p>", System.Net.WebUtility.HtmlEncode(string.Format(MessageText.GetStr_LicenseCountExceeded(), productCode, count, license.LicensedItemsCount)));
		}
	}

	/// <summary>The counted items (enabled accounts) of each domain, kept in the registry per product.</summary>
	public static class LicEnforcementHelper
	{
		private const string CountsKey = "LicensedItems";

		/// <summary>Records the number of enabled accounts of a domain (encoded name) for a product.</summary>
		public static void UpdateActualItemsCount(string productCode, string managedObject, int count)
		{
			RegistryMethods.SetRegistryKey(null, productCode + @"\" + CountsKey, managedObject, count.ToString());
		}

		/// <summary>The enabled accounts of all the product's domains together.</summary>
		public static int GetActualItemsForDomainsOrOus(string productCode)
		{
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryMethods.GetKeyPath(null, productCode + @"\" + CountsKey)))
			{
				if (key == null)
					return 0;
				int total = 0;
				foreach (string name in key.GetValueNames())
				{
					int count;
					if (int.TryParse(Convert.ToString(key.GetValue(name)), out count))
						total += count;
				}
				return total;
			}
		}
	}
}
