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
	}
}
