using System;
using System.IO;
using ADCRLib.EllaVanLists;

namespace ADCRLib.Configurations.Exchange.ExchangeFilters
{
	/// <summary>Servers of the older generation (major version 6 up to, not including, 14), which answer management queries.</summary>
	public class Exchange2003Filter : IServerFilter
	{
		public virtual bool Accept(ServerCatalog server)
		{
			return server.MajorVersion >= 6 && server.MajorVersion < 14;
		}
	}

	/// <summary>
	/// Servers of the older generation that the server omit list (OmitExchangeServers.txt
	/// of the domain, one name or pattern a line) does not name.
	/// </summary>
	public class Exchange2003FilterWithOmitList : Exchange2003Filter
	{
		private readonly OmitContainer omitList;

		public Exchange2003FilterWithOmitList(string domainName)
		{
			string file = ADChangeBuilder.GetFilePathByExecModule("OmitExchangeServers.txt", domainName);
			this.omitList = new OmitContainer(new TxtFileReader(file), false);
		}

		public override bool Accept(ServerCatalog server)
		{
			return base.Accept(server) && !this.omitList.IsOmit(server.Name) && !this.omitList.IsOmit(server.ServerFQDN);
		}
	}

	/// <summary>Servers of the newer generation (major version 14 and later), which keep an admin audit log.</summary>
	public class Exchange2010Filter : IServerFilter
	{
		public bool Accept(ServerCatalog server)
		{
			return server.MajorVersion >= 14;
		}
	}
}
