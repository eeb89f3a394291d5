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
	}
}
