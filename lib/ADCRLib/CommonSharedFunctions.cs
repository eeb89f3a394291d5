using System.IO;
using ADCRLib.Configurations.DomainConfiguration;

namespace ADCRLib
{
	/// <summary>Helpers shared by the collection, the real-time passes and the restore.</summary>
	public static class CommonSharedFunctions
	{
		/// <summary>
		/// The folder the mail servers' audit logs of a domain's forest are kept in below the save
		/// folder: the forest's name with the audit folder suffix, as the audit-log collection
		/// (ExchangeSnapshotManager) names it.
		/// </summary>
		public static string GetExchangeAuditingPath(string savePath, string domainName)
		{
			string forest = sessioninterfaces.Common.Singleton<DomainConfiguration>.Instance.InitializeForest(domainName);
			return ADSnapshot.GetDataPath(savePath, forest + StringTable.GetString(638487891));
		}

		/// <summary>Full path of a file or folder kept beside the program.</summary>
		public static string get_path(string name)
		{
			return Path.Combine(Path.GetDirectoryName(typeof(CommonSharedFunctions).Assembly.Location), name);
		}

		/// <summary>
		/// The computer name of a host as its account is named, without domain: the part before
		/// the first dot, in upper case ("dc1.test.local" gives "DC1"). Empty for an empty name.
		/// </summary>
		public static string GetComputerName(string hostName)
		{
			if (string.IsNullOrEmpty(hostName))
				return string.Empty;
			int dot = hostName.IndexOf('.');
			return (dot < 0 ? hostName : hostName.Substring(0, dot)).Trim().ToUpperInvariant();
		}

		/// <summary>Lifetime (days) of deleted objects when the forest does not set tombstoneLifetime.</summary>
		public const int DefaultTombStoneLifeTime = 60;

		/// <summary>
		/// The days deleted objects are kept in the domain's forest: tombstoneLifetime of the
		/// directory service object in the configuration, DefaultTombStoneLifeTime when it is not
		/// set. Throws when that object cannot be read.
		/// </summary>
		public static int GetTombStoneLifeTime(string domainName)
		{
			using (System.DirectoryServices.DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(domainName, DirectoryServiceDN(domainName)))
			{
				object value = entry.Properties["tombstoneLifetime"].Value;
				return value == null ? DefaultTombStoneLifeTime : System.Convert.ToInt32(value);
			}
		}

		/// <summary>Sets tombstoneLifetime (days) of the domain's forest; throws when it cannot be written.</summary>
		public static void SetTombStoneLifeTime(int days, string domainName)
		{
			using (System.DirectoryServices.DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(domainName, DirectoryServiceDN(domainName)))
			{
				entry.Properties["tombstoneLifetime"].Value = days;
				entry.CommitChanges();
			}
		}

		static string DirectoryServiceDN(string domainName)
		{
			string domainDN = EllaVanLib.AD_Utils.GetDomainDN(domainName);
			return "CN=Directory Service,CN=Windows NT,CN=Services,CN=Configuration" + (domainDN.Length > 0 ? "," + domainDN : string.Empty);
		}
	}
}
