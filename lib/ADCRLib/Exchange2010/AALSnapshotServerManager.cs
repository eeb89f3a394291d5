using System;
using System.Collections.Generic;
using ADCRLib.Configurations.Exchange;
using ADCRLib.Configurations.Exchange.ExchangeFilters;

namespace ADCRLib.Exchange2010
{
	/// <summary>The mail servers whose admin audit log a collection reads.</summary>
	public static class AALSnapshotServerManager
	{
		/// <summary>
		/// How the audit log is collected: 1 reads each server's log from its oldest entry, 2 (the
		/// default) from the last file taken; the ECR setting AALCollectionVersion chooses.
		/// </summary>
		public static int AALCollectionVersion
		{
			get
			{
				string value = sessioninterfaces.Shared_Methods.GetProviderRegistryValue(sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spECR), "AALCollectionVersion", "2");
				int version;
				return int.TryParse(value, out version) ? version : 2;
			}
		}

		/// <summary>
		/// Names of the forest's servers that keep an admin audit log (version 14 and later); a
		/// forest that cannot be read gives none and an error to errorHandler.
		/// </summary>
		public static List<string> GetAALSnapshotServers(string domainName, ADCRLib.ErrorHandlers.IErrorHandler<string> errorHandler)
		{
			List<string> names = new List<string>();
			try
			{
				foreach (ServerCatalog server in sessioninterfaces.Common.Singleton<ExchangeConfiguration2>.Instance.GetForestExchangeServers(domainName, new Exchange2010Filter()))
					names.Add(server.Name);
			}
			catch (Exception ex)
			{
				if (errorHandler != null)
					errorHandler.LogError(ex.Message);
			}
			return names;
		}
	}
}
