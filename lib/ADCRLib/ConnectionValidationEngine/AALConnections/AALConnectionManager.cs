using System.Collections.Generic;
using ADCRLib.Configurations.Exchange;
using ADCRLib.Configurations.Exchange.ExchangeFilters;

namespace ADCRLib.ConnectionValidationEngine.AALConnections
{
	/// <summary>The servers of a forest whose admin audit log can be collected.</summary>
	public static class AALConnectionManager
	{
		public static List<ServerCatalog> ServerCatalogs(string forestName)
		{
			return sessioninterfaces.Common.Singleton<ExchangeConfiguration2>.Instance.GetForestExchangeServers(forestName, new Exchange2010Filter());
		}
	}
}
