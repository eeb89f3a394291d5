using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ADCRLib.Exchange2010;

namespace ADCRLib
{
	/// <summary>Names and dates of the snapshot files a collection keeps.</summary>
	public static class ADSnaps_Shared_functions
	{
		/// <summary>
		/// The date a snapshot file name holds: "year_month_day_hour_minute_second" (or only
		/// "year_month_day"), followed by "." and extension, as in "2024_3_5_7_8_9.ext". A name that
		/// does not hold one throws FormatException.
		/// </summary>
		public static DateTime ParseDateTime(string fileName, string extension)
		{
			string name = Path.GetFileName(fileName);
			string ext = extension ?? string.Empty;
			if (ext.Length > 0 && !ext.StartsWith("."))
			{
				ext = "." + ext;
			}
			if (ext.Length > 0 && name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
			{
				name = name.Substring(0, name.Length - ext.Length);
			}
			string[] parts = name.Split('_', '-');
			int[] fields = new int[6];
			int count = parts.Length >= 6 ? 6 : 3;
			if (parts.Length < 3)
			{
				throw new FormatException("No date in file name " + fileName);
			}
			for (int i = 0; i < count; i++)
			{
				fields[i] = int.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
			}
			return new DateTime(fields[0], fields[1], fields[2], fields[3], fields[4], fields[5]);
		}

		/// <summary>
		/// Dates of the snapshots "*.extension" in folder whose names hold one, oldest first, or
		/// newest first with newestFirst.
		/// </summary>
		public static List<DateTime> GetAvailableSnapshots(string folder, string extension, bool newestFirst)
		{
			List<DateTime> dates = new List<DateTime>();
			if (!Directory.Exists(folder))
			{
				return dates;
			}
			foreach (string file in Directory.GetFiles(folder, "*." + extension.TrimStart('.'), SearchOption.TopDirectoryOnly))
			{
				try
				{
					dates.Add(ParseDateTime(file, extension));
				}
				catch (FormatException)
				{
				}
				catch (ArgumentException)
				{
				}
			}
			dates.Sort();
			if (newestFirst)
			{
				dates.Reverse();
			}
			return dates;
		}

		/// <summary>Dates of the mail-server configuration dumps in folder, newest first.</summary>
		public static List<DateTime> ecrGetAvailableSnapshots(string folder)
		{
			return GetAvailableSnapshots(folder, EcrGlobals.DumpFileExt(), true);
		}
	}
}
