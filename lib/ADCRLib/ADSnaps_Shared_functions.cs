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
	

		/// <summary>
		/// The session of a finished collection: its dump and error file, the time the dump's name
		/// holds (now when it holds none), and the status its error file gives (UpdateErrorField).
		/// </summary>
		public static one_session GetDumpSession(string dumpFile, string errorFile, sessioninterfaces.eSessionProvider provider, string domainName)
		{
			one_session session = new one_session();
			session.Provider = provider;
			session.DumpFile = dumpFile ?? string.Empty;
			session.ErrorFile = errorFile ?? string.Empty;
			DateTime time;
			session.DateTimeGenerated = ADSnapshot.TryParseFileName(dumpFile, out time) ? time : DateTime.UtcNow;
			FillCollectionFields(session, domainName);
			UpdateErrorField(session, dumpFile, errorFile);
			return session;
		}

		/// <summary>Who collected what: the domain, this computer and the account the run uses.</summary>
		public static void FillCollectionFields(one_session session, string domainName)
		{
			session.ManagedObjectName = domainName ?? string.Empty;
			session.CollectorName = Environment.MachineName;
			session.CollectorAccount = Environment.UserDomainName + "\\" + Environment.UserName;
		}

		/// <summary>
		/// Takes the error file's text into the session (lines joined with "; "): Error when the
		/// dump is missing, else Warning when the error file has text; an Error status stays.
		/// </summary>
		public static void UpdateErrorField(one_session session, string dumpFile, string errorFile)
		{
			if (session == null)
				return;
			string errors = string.Empty;
			if (!string.IsNullOrEmpty(errorFile) && File.Exists(errorFile))
			{
				List<string> lines = new List<string>();
				foreach (string line in File.ReadAllLines(errorFile))
				{
					if (line.Trim().Length > 0)
						lines.Add(line.Trim());
				}
				errors = string.Join("; ", lines.ToArray());
			}
			if (errors.Length > 0 && session.ErrorText.IndexOf(errors, StringComparison.Ordinal) < 0)
				session.ErrorText = session.ErrorText.Length > 0 ? session.ErrorText + "; " + errors : errors;
			sessioninterfaces.SessionStatus status = sessioninterfaces.SessionStatus.Success;
			if (string.IsNullOrEmpty(dumpFile) || !File.Exists(dumpFile))
				status = sessioninterfaces.SessionStatus.Error;
			else if (errors.Length > 0)
				status = sessioninterfaces.SessionStatus.Warning;
			if (status > session.Status)
				session.Status = status;
		}
	}
}
