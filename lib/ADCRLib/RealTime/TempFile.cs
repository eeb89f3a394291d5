using System;
using System.Collections.Generic;
using ADCRLib.EventFileEngine;

namespace ADCRLib.RealTime
{
	/// <summary>
	/// What the real-time passes of a domain keep from one pass to the next: for each controller
	/// the newest event file and audit-log file already handled, so a later pass takes only newer ones.
	/// </summary>
	[Serializable]
	public class TempFile
	{
		public List<EllaVanFileByServer> lastSavedAdevtFiles = new List<EllaVanFileByServer>();
		public List<EllaVanFileByServer> lastSavedAALFiles = new List<EllaVanFileByServer>();
	

		/// <summary>Real-time folder the record is kept in (FileFunctions.SerializeTempFile).</summary>
		public string sSavePath = string.Empty;
		/// <summary>Name of the data file the last pass reached.</summary>
		public string sLastFileName = string.Empty;
		/// <summary>Name (without extension) of the report dump the passes add to.</summary>
		public string sLastReportDumpFileName = string.Empty;
		/// <summary>Report start time of the last full collection; DateTime.MinValue before the first.</summary>
		public DateTime dtLastADCRStart = DateTime.MinValue;
	}
}
