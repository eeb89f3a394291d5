using System;

namespace ADCRLib.EllaVanRegistry
{
	/// <summary>Settings of a domain's registry node, as text for the trace.</summary>
	public static class RegistrySettingsManager
	{
		public const string ConnectTimeoutValue = "SQLConnectTimeout";
		public const string CommandTimeoutValue = "SQLCommandTimeout";
		/// <summary>Seconds used while the node sets no timeout.</summary>
		public const int DefaultConnectTimeout = 15;
		public const int DefaultCommandTimeout = 30;

		/// <summary>The SQL timeouts a domain's run uses (the node's, else the defaults).</summary>
		public static string TraceSQLTimeouts(string domainName)
		{
			string node = RegistryMethods.GetEncodedManagedObjectName(domainName);
			return string.Format("SQL timeouts of {0}: connect {1} s, command {2} s", domainName,
				Seconds(node, ConnectTimeoutValue, DefaultConnectTimeout), Seconds(node, CommandTimeoutValue, DefaultCommandTimeout));
		}

		private static int Seconds(string node, string valueName, int defaultValue)
		{
			int value;
			return int.TryParse(RegistryMethods.GetRegistryKey(node, string.Empty, valueName), out value) && value > 0 ? value : defaultValue;
		}
	}
}
