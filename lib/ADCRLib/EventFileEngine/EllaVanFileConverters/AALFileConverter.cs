using System;
using System.Globalization;

namespace ADCRLib.EventFileEngine.EllaVanFileConverters
{
	/// <summary>Reads the server and the time span out of a collected file's name.</summary>
	public interface IFileConverter
	{
		bool ParseName(string fileNameWithoutExtension, ref DateTime start, ref DateTime stop, ref string serverName);
	}

	/// <summary>
	/// Names of the audit-log files: SERVER, separator, first event time, separator, last event
	/// time; each time is a DWORD (seconds since 1970 of the local clock) in eight hex digits.
	/// </summary>
	public class AALFileConverter : IFileConverter
	{
		public bool ParseName(string fileNameWithoutExtension, ref DateTime start, ref DateTime stop, ref string serverName)
		{
			return ParseFileName(fileNameWithoutExtension, ref start, ref stop, ref serverName);
		}

		/// <summary>
		/// Fills start, stop and serverName from a file name without extension; false (and the
		/// arguments unchanged) when the name is not of this form.
		/// </summary>
		public static bool ParseFileName(string fileNameWithoutExtension, ref DateTime start, ref DateTime stop, ref string serverName)
		{
			string separator = StringTable.GetString(638487674);
			int second = fileNameWithoutExtension.LastIndexOf(separator, StringComparison.Ordinal);
			if (second <= 0)
			{
				return false;
			}
			int first = fileNameWithoutExtension.LastIndexOf(separator, second - 1, StringComparison.Ordinal);
			if (first <= 0)
			{
				return false;
			}
			uint startValue;
			uint stopValue;
			string startText = fileNameWithoutExtension.Substring(first + separator.Length, second - first - separator.Length);
			string stopText = fileNameWithoutExtension.Substring(second + separator.Length);
			if (!TryParseDWORD(startText, out startValue) || !TryParseDWORD(stopText, out stopValue))
			{
				return false;
			}
			start = DWORDToTime(startValue);
			stop = DWORDToTime(stopValue);
			serverName = fileNameWithoutExtension.Substring(0, first);
			return true;
		}

		private static bool TryParseDWORD(string text, out uint value)
		{
			value = 0;
			return text.Length == 8 && uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
		}

		private static DateTime DWORDToTime(uint value)
		{
			return DateTime.SpecifyKind(new DateTime(1970, 1, 1).AddSeconds(value), DateTimeKind.Local);
		}
	}
}
