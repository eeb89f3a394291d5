using System;
using System.Collections.Generic;
using System.IO;
using ADCRLib.EventFileEngine.EllaVanFileConverters;

namespace ADCRLib.EventFileEngine
{
	/// <summary>Picks the files a pass has not taken in yet, server by server.</summary>
	public class LatestFileFilter
	{
		/// <summary>
		/// The files whose span ends after the last file recorded in servers for their server
		/// (every file of a server not recorded yet); servers is then updated to the newest file of
		/// each server. Names the converter cannot read are left out.
		/// </summary>
		public List<string> FilterFilesForRealTime(List<string> files, IFileConverter converter, ref List<EllaVanFileByServer> servers)
		{
			if (servers == null)
			{
				servers = new List<EllaVanFileByServer>();
			}
			List<string> result = new List<string>();
			List<EllaVanFileByServer> newest = new List<EllaVanFileByServer>(servers);
			foreach (string file in files)
			{
				DateTime start = DateTime.MinValue;
				DateTime stop = DateTime.MinValue;
				string server = string.Empty;
				if (!converter.ParseName(Path.GetFileNameWithoutExtension(file), ref start, ref stop, ref server))
				{
					continue;
				}
				EllaVanFileByServer last = servers.Find(delegate(EllaVanFileByServer s) { return string.Compare(s.ServerName, server, true) == 0; });
				if (last != null && stop <= last.LastTime)
				{
					continue;
				}
				result.Add(file);
				int index = newest.FindIndex(delegate(EllaVanFileByServer s) { return string.Compare(s.ServerName, server, true) == 0; });
				if (index < 0)
				{
					newest.Add(new EllaVanFileByServer(server, file, stop));
				}
				else if (stop > newest[index].LastTime)
				{
					newest[index] = new EllaVanFileByServer(server, file, stop);
				}
			}
			servers = newest;
			return result;
		}
	}
}
