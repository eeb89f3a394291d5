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
	

		/// <summary>The entry's file as an event file, as the traces list the files of each server.</summary>
		public System.Collections.Generic.List<EllaVanEventFile> files
		{
			get { return new System.Collections.Generic.List<EllaVanEventFile> { new EllaVanEventFile(FileName) }; }
		}
	}
}

namespace ADCRLib.EventFileEngine
{
	/// <summary>One collected file, by its full path.</summary>
	[Serializable]
	public class EllaVanEventFile
	{
		public string FullPath = string.Empty;

		public EllaVanEventFile()
		{
		}

		public EllaVanEventFile(string fullPath)
		{
			FullPath = fullPath ?? string.Empty;
		}
	}
}
