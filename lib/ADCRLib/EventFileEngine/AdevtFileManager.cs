using System;
using System.Globalization;
using System.IO;
using ADCRLib.RealTime;

namespace ADCRLib.EventFileEngine
{
	/// <summary>
	/// Finds and names the collected event files. A file is named
	/// server_firstRecord_firstTime_lastRecord_lastTime with the extension of StringFunctions
	/// (see StringFunctions.ConstructEventFileName).
	/// </summary>
	public class AdevtFileManager
	{
		/// <summary>
		/// Reads the controller name, the first and last record numbers and times from a file name
		/// (path and extension are ignored). The controller name may itself hold the separator: the
		/// four range fields are taken from the end. A name that does not parse throws FormatException.
		/// </summary>
		public static void ParseEventFileName(string fileName, out string serverName, out UInt32 firstRecord, out DateTime firstTime, out UInt32 lastRecord, out DateTime lastTime)
		{
			string name = Path.GetFileName(fileName);
			if (name.EndsWith(StringFunctions.EventFileExtension, StringComparison.OrdinalIgnoreCase))
				name = name.Substring(0, name.Length - StringFunctions.EventFileExtension.Length);
			string[] parts = name.Split(StringFunctions.EventFileNameSeparator);
			if (parts.Length < 5)
				throw new FormatException("Not an event file name: " + fileName);
			int n = parts.Length;
			serverName = string.Join(StringFunctions.EventFileNameSeparator.ToString(), parts, 0, n - 4);
			firstRecord = UInt32.Parse(parts[n - 4], CultureInfo.InvariantCulture);
			firstTime = DateTime.ParseExact(parts[n - 3], StringFunctions.EventFileTimeFormat, CultureInfo.InvariantCulture);
			lastRecord = UInt32.Parse(parts[n - 2], CultureInfo.InvariantCulture);
			lastTime = DateTime.ParseExact(parts[n - 1], StringFunctions.EventFileTimeFormat, CultureInfo.InvariantCulture);
		}
	}
}
