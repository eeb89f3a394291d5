using System;

namespace ADCRLib.Configurations.Exchange
{
	/// <summary>
	/// One mail server of a forest as its configuration names it: NetBIOS name, DNS name, the
	/// domain it belongs to and its product version ("major.minor").
	/// </summary>
	[Serializable]
	public class ServerCatalog
	{
		public string Name = string.Empty;
		public string NetBiosName = string.Empty;
		public string ServerFQDN = string.Empty;
		public string Domain = string.Empty;
		public string Version = string.Empty;
		/// <summary>The mail organisation the server belongs to.</summary>
		public string Organization = string.Empty;

		/// <summary>The major product version, 0 when Version does not start with a number.</summary>
		public int MajorVersion
		{
			get
			{
				string major = this.Version.Split('.')[0];
				int value;
				return int.TryParse(major, out value) ? value : 0;
			}
		}
	}

	/// <summary>Chooses the servers of a forest that a collection handles.</summary>
	public interface IServerFilter
	{
		bool Accept(ServerCatalog server);
	}
}
