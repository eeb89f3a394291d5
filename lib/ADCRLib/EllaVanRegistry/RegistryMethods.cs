using System;
using Microsoft.Win32;

namespace ADCRLib.EllaVanRegistry
{
	/// <summary>
	/// The program's settings in the registry (Mono keeps its own registry on Linux):
	/// HKEY_CURRENT_USER\Software\&lt;product&gt;[\&lt;managed object&gt;][\&lt;subkey&gt;], one value per setting.
	/// The environment variable SECURITY_REGISTRY_KEY names another root key (for tests).
	/// </summary>
	public static class RegistryMethods
	{
		public static string RootKeyPath
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("SECURITY_REGISTRY_KEY");
				return string.IsNullOrEmpty(root) ? @"Software\" + MessageText.ProductCaption() : root;
			}
		}

		/// <summary>The key path of a managed object's (encoded domain's) subkey; empty parts are left out.</summary>
		public static string GetKeyPath(string managedObject, string subKey)
		{
			string path = RootKeyPath;
			if (!string.IsNullOrEmpty(managedObject))
				path += @"\" + managedObject;
			if (!string.IsNullOrEmpty(subKey))
				path += @"\" + subKey;
			return path;
		}

		/// <summary>Writes a setting as a string value, making the keys on the way.</summary>
		public static void SetRegistryKey(string managedObject, string subKey, string valueName, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetKeyPath(managedObject, subKey)))
			{
				key.SetValue(valueName, value ?? string.Empty);
			}
		}

		/// <summary>A setting as text; empty when the key or the value is missing.</summary>
		public static string GetRegistryKey(string managedObject, string subKey, string valueName)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetKeyPath(managedObject, subKey)))
			{
				if (key == null)
					return string.Empty;
				object value = key.GetValue(valueName);
				return value == null ? string.Empty : value.ToString();
			}
		}

		/// <summary>The registry name of a domain's node.</summary>
		public static string GetEncodedManagedObjectName(string domainName)
		{
			return sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(domainName);
		}
	}
}
