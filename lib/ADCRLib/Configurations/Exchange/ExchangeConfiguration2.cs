using System;
using System.Collections.Generic;
using System.Diagnostics;
using ADCRLib.Configurations.DomainConfiguration;
using ADCRLib.Exchange2010;

namespace ADCRLib.Configurations.Exchange
{
	/// <summary>
	/// The mail servers of a domain's forest, as the management shell lists them; the list of a
	/// forest is read once and kept.
	/// </summary>
	public class ExchangeConfiguration2
	{
		private readonly Dictionary<string, List<ServerCatalog>> forests = new Dictionary<string, List<ServerCatalog>>(StringComparer.OrdinalIgnoreCase);

		public List<ServerCatalog> GetForestExchangeServers(string domainName)
		{
			string forest = sessioninterfaces.Common.Singleton<DomainConfiguration.DomainConfiguration>.Instance.InitializeForest(domainName);
			List<ServerCatalog> servers;
			lock (this.forests)
			{
				if (!this.forests.TryGetValue(forest, out servers))
				{
					servers = forest.Length == 0 ? new List<ServerCatalog>() : EcrPowerShell.GetExchangeServers(forest);
					this.forests[forest] = servers;
					Trace.TraceInformation("{0} mail servers in forest {1}", servers.Count, forest);
				}
			}
			return new List<ServerCatalog>(servers);
		}

		/// <summary>The forest's servers that filter accepts.</summary>
		public List<ServerCatalog> GetForestExchangeServers(string domainName, IServerFilter filter)
		{
			List<ServerCatalog> servers = this.GetForestExchangeServers(domainName);
			servers.RemoveAll(delegate(ServerCatalog server) { return !filter.Accept(server); });
			return servers;
		}
	}
}
