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

		/// <summary>The registry subkey (product code) of a provider's settings: its name without "sp", in upper case ("ADCR", "GPCR", "ECR", "EXCHANGE2010").</summary>
		public static string GetProviderProductCode(eSessionProvider provider)
		{
			string name = provider.ToString();
			if (name.StartsWith("sp", StringComparison.Ordinal))
				name = name.Substring(2);
			return name.ToUpperInvariant();
		}

		/// <summary>A provider setting (under the product code's registry key); defaultValue when it is not set.</summary>
		public static string GetProviderRegistryValue(string productCode, string valueName, string defaultValue)
		{
			string value = ADCRLib.EllaVanRegistry.RegistryMethods.GetRegistryKey(null, productCode, valueName);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		/// <summary>Folder the program is installed in (its lists and scripts lie beside it).</summary>
		public static string GetProviderIntallPath(eSessionProvider provider)
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>
		/// Folder of a provider's data files (lists, subscriptions, rules) under the user's local
		/// application data: Security\&lt;product code&gt;, and below it the managed object's folder for
		/// EllaVanFolders.ManagedObject. The file name is the caller's to add.
		/// </summary>
		public static string GetEllaVanFileFolder(eSessionProvider provider, EllaVanFolders folder, string managedObject, string fileName)
		{
			string root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), MessageText.ProductCaption());
			string path = System.IO.Path.Combine(root, GetProviderProductCode(provider));
			if (folder == EllaVanFolders.ManagedObject && !string.IsNullOrEmpty(managedObject))
				path = System.IO.Path.Combine(path, managedObject);
			return path;
		}

		/// <summary>File listing the report subscriptions of a provider for a managed object (encoded domain).</summary>
		public static string GetProviderSubscriptionFilePath(string encodedManagedObject, eSessionProvider provider)
		{
			return System.IO.Path.Combine(GetEllaVanFileFolder(provider, EllaVanFolders.ManagedObject, encodedManagedObject, string.Empty), "subscriptions.txt");
		}

		/// <summary>Name of the shared-memory variable a provider's exported progress is written to.</summary>
		public static string GetProviderVariable(eSessionProvider provider)
		{
			return MessageText.ProductCaption() + "_" + GetProviderProductCode(provider) + "_Progress";
		}

		/// <summary>The items that only one of the two lists holds (first's, then second's), each once.</summary>
		public static System.Collections.Generic.List<T> ListDiff<T>(System.Collections.Generic.List<T> first, System.Collections.Generic.List<T> second)
		{
			System.Collections.Generic.List<T> result = new System.Collections.Generic.List<T>();
			foreach (T item in first)
			{
				if (!second.Contains(item) && !result.Contains(item))
					result.Add(item);
			}
			foreach (T item in second)
			{
				if (!first.Contains(item) && !result.Contains(item))
					result.Add(item);
			}
			return result;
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

		/// <summary>A time as the user's regional settings write a date and time ("G").</summary>
		public static string GetDateTimeStringRegional(DateTime time)
		{
			return time.ToString("G", System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The data folder of a managed object (domain) of a provider: the domain's folder below the
		/// provider's folder; made when create is set.
		/// </summary>
		public static string GetDataFolderForManagedObject(eSessionProvider provider, EllaVanFolders folder, string domainName, bool create)
		{
			string path = System.IO.Path.Combine(GetEllaVanFileFolder(provider, folder, string.Empty, string.Empty), ConvertNormalToEncodedManObjName(domainName));
			if (create)
				System.IO.Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>Moves a database's settings from one provider folder (connect name) to another.</summary>
		public static void MoveSQLSettings(string dbName, string oldFolder, string newFolder)
		{
			EllaVanLib.DB_Utils.MoveSettings(dbName, oldFolder, newFolder);
		}
	}
}
