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

		/// <summary>A time as a DWORD: the seconds from 1970-01-01 to it, on its own clock (no zone conversion).</summary>
		public static uint TimeToDWORD(DateTime time)
		{
			return (uint)(time - new DateTime(1970, 1, 1, 0, 0, 0, time.Kind)).TotalSeconds;
		}

		/// <summary>Registry setting (under the product's key) that tells how a value changed and changed back is shown.</summary>
		public const string ModifiedAndRevertedBackValueName = "ModifiedAndRevertedBack";

		/// <summary>
		/// 1: a value that was changed and changed back is reported with its values unknown; any
		/// other number (0 when the setting is missing or not a number): such a change is dropped.
		/// </summary>
		public static int GetModifiedAndRevertedBackRegisterKeyValue()
		{
			int value;
			return int.TryParse(ADCRLib.EllaVanRegistry.RegistryMethods.GetRegistryKey(string.Empty, string.Empty, ModifiedAndRevertedBackValueName), out value) ? value : 0;
		}
	

		/// <summary>
		/// Whether a run takes a snapshot and reports (a full or fast collection) rather than only a
		/// real-time pass: always when forced, for a task of the free edition (it has no real-time
		/// passes), on a first run (no report start stored yet), and when the report start time
		/// has moved on since the last report (a new reporting period began).
		/// </summary>
		public static bool isFullOrFastCollection(CTaskInfo taskInfo, DateTime currentStartTime, DateTime lastStartTime, bool forceFullCollection)
		{
			return forceFullCollection || !taskInfo.mbFullVersion || lastStartTime == DateTime.MinValue || currentStartTime != lastStartTime;
		}

		/// <summary>DN of the configuration naming context under a forest root DN.</summary>
		public static string MakeConfigurationSearchString(string rootDomainDN)
		{
			return "CN=Configuration," + rootDomainDN;
		}

		/// <summary>DN of the schema naming context under a forest root DN.</summary>
		public static string MakeSchemaSearchString(string rootDomainDN)
		{
			return "CN=Schema," + MakeConfigurationSearchString(rootDomainDN);
		}

		/// <summary>Error file of the mail server's audit-log collection that goes with a data file.</summary>
		public static string GetAALErrorFile(string dataFileName)
		{
			return System.IO.Path.ChangeExtension(dataFileName, ".aal.err");
		}

		/// <summary>The alert dump of a real-time folder (the last known values of the objects seen).</summary>
		public static string MakeAlertDumpFileName(string realTimePath)
		{
			return System.IO.Path.Combine(realTimePath, "alerts.dump");
		}

		/// <summary>Error file that goes with a data file.</summary>
		public static string GetErrorFileName(string dataFileName)
		{
			return ADSnapshot.GetErrorFileName(dataFileName);
		}
	}
}
