using System;
using System.Collections.Generic;
using ADCRLib.EventFileEngine;

namespace ADCRLib.RealTime
{
	/// <summary>Files of a domain's real-time passes.</summary>
	public static class FileFunctions
	{
		/// <summary>
		/// Times of the domain's newest snapshot (latest) and of the one before it (previous);
		/// DateTime.MinValue where there is no such snapshot.
		/// </summary>
		public static void GetSnapshotsDateTime(string savePath, string domain, out DateTime latest, out DateTime previous)
		{
			List<DateTime> times = ADSnapshot.GetAvailableSnapshots(savePath, domain);
			latest = times.Count > 0 ? times[times.Count - 1] : DateTime.MinValue;
			previous = times.Count > 1 ? times[times.Count - 2] : DateTime.MinValue;
		}

		/// <summary>
		/// Full names of the domain's collected event files (ControllerEventLogs) with records
		/// between from and to, oldest first; none when the folder is missing.
		/// </summary>
		public static string[] GetEventLogNames(string savePath, string domain, DateTime from, DateTime to)
		{
			string folder = ControllerEventLogs.GetEventFolder(ADSnapshot.GetDataPath(savePath, domain));
			return AdevtFileManager.GetEventFilesInRange(folder, from, to).ToArray();
		}
	}
}
