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
	}
}
