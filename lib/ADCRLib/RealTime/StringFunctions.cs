using System;
using System.Globalization;

namespace ADCRLib.RealTime
{
	/// <summary>Names of the files that the collection and the real-time passes keep.</summary>
	public static class StringFunctions
	{
		/// <summary>Extension of a (gzip-compressed) event file.</summary>
		public const string EventFileExtension = ".adevt";
		public const char EventFileNameSeparator = '_';
		public const string EventFileTimeFormat = "yyyyMMddHHmmss";

		/// <summary>
		/// Name of an event file holding records startRN..endRN of controller uniqueName, written
		/// from startDT to endDT; AdevtFileManager.ParseEventFileName reads it back.
		/// </summary>
		public static string ConstructEventFileName(string uniqueName, uint startRN, DateTime startDT, uint endRN, DateTime endDT)
		{
			return string.Concat(uniqueName, EventFileNameSeparator,
				startRN.ToString(CultureInfo.InvariantCulture), EventFileNameSeparator,
				startDT.ToString(EventFileTimeFormat, CultureInfo.InvariantCulture), EventFileNameSeparator,
				endRN.ToString(CultureInfo.InvariantCulture), EventFileNameSeparator,
				endDT.ToString(EventFileTimeFormat, CultureInfo.InvariantCulture), EventFileExtension);
		}
	}
}
