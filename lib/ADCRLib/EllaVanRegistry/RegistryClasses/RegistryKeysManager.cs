using System;

namespace ADCRLib.EllaVanRegistry.RegistryClasses
{
	/// <summary>The database settings of a managed object (domain) for the directory report.</summary>
	public class DatabaseSettingsKeys
	{
		private readonly string dbName;
		private readonly string connectName;

		public DatabaseSettingsKeys(string dbName, string connectName)
		{
			this.dbName = dbName;
			this.connectName = connectName;
		}

		/// <summary>The changes are exported to the database.</summary>
		public bool Ar_enabled
		{
			get { return EllaVanLib.DB_Utils.GetAREnabled(dbName, connectName); }
		}
	}

	/// <summary>The settings groups of a managed object's registry node.</summary>
	public class ManagementObjectKeys
	{
		/// <summary>A DatabaseSettingsKeys.</summary>
		public object DatabaseSettings;
	}

	/// <summary>The registry node of the managed object (domain) a run works on.</summary>
	public class RegistryKeysManager
	{
		private ManagementObjectKeys managementObjectKeys;

		/// <summary>The settings of the node InitializeMORegistryNode opened; throws before that.</summary>
		public ManagementObjectKeys ManagementObjectKeys
		{
			get
			{
				if (managementObjectKeys == null)
					throw new InvalidOperationException("No managed object's registry node is open.");
				return managementObjectKeys;
			}
		}

		/// <summary>Opens (and makes, when missing) the domain's registry node and reads its settings groups.</summary>
		public void InitializeMORegistryNode(string domainName)
		{
			string node = RegistryMethods.GetEncodedManagedObjectName(domainName);
			using (Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryMethods.GetKeyPath(node, null)))
			{
			}
			ManagementObjectKeys keys = new ManagementObjectKeys();
			keys.DatabaseSettings = new DatabaseSettingsKeys(StringTable.bzt(638467965), Program.DirectoryProductName + StringTable.bzt(638457612) + node);
			managementObjectKeys = keys;
		}
	}
}
