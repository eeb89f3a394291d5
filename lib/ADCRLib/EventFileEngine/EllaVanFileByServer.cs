using System;

namespace ADCRLib.EventFileEngine
{
	/// <summary>The newest file of one server that a pass has taken in, and the time it reaches to.</summary>
	[Serializable]
	public class EllaVanFileByServer
	{
		public string ServerName = string.Empty;
		public string FileName = string.Empty;
		public DateTime LastTime = DateTime.MinValue;

		public EllaVanFileByServer()
		{
		}

		public EllaVanFileByServer(string serverName, string fileName, DateTime lastTime)
		{
			this.ServerName = serverName;
			this.FileName = fileName;
			this.LastTime = lastTime;
		}
	}
}
