using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ADCRLib.RealTime;

namespace ADCRLib.EventFileEngine
{
	/// <summary>
	/// Finds and names the collected event files. A file is named
	/// server_firstRecord_firstTime_lastRecord_lastTime with the extension of StringFunctions
	/// (see StringFunctions.ConstructEventFileName); its times are UTC. The files of a domain lie in
	/// the event folder of its snapshot folder (ControllerEventLogs.GetEventFolder).
	/// </summary>
	public class AdevtFileManager
	{
		private const DateTimeStyles UtcTime = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;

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
			firstTime = DateTime.ParseExact(parts[n - 3], StringFunctions.EventFileTimeFormat, CultureInfo.InvariantCulture, UtcTime);
			lastRecord = UInt32.Parse(parts[n - 2], CultureInfo.InvariantCulture);
			lastTime = DateTime.ParseExact(parts[n - 1], StringFunctions.EventFileTimeFormat, CultureInfo.InvariantCulture, UtcTime);
		}

		/// <summary>
		/// The domain's event files with records between the times of two of its snapshot files
		/// (either order), from the event folder beside the newer snapshot.
		/// </summary>
		public List<string> GetEventLogNames(string oldSnapshot, string newSnapshot)
		{
			return GetEventLogNames(oldSnapshot, newSnapshot, ControllerEventLogs.GetEventFolder(Path.GetDirectoryName(newSnapshot)));
		}

		/// <summary>The event files in folder with records between the times of two snapshot files (either order).</summary>
		public List<string> GetEventLogNames(string oldSnapshot, string newSnapshot, string folder)
		{
			DateTime from = ADSnapshot.ParseFileName(Path.GetFileName(oldSnapshot));
			DateTime to = ADSnapshot.ParseFileName(Path.GetFileName(newSnapshot));
			if (from > to)
			{
				DateTime swap = from;
				from = to;
				to = swap;
			}
			return GetEventFilesInRange(folder, from, to);
		}

		/// <summary>
		/// Full names of the event files in folder whose record range [first time, last time]
		/// overlaps [from, to], ordered by first time. A missing folder gives none; files whose name
		/// does not parse are skipped.
		/// </summary>
		public static List<string> GetEventFilesInRange(string folder, DateTime from, DateTime to)
		{
			List<KeyValuePair<DateTime, string>> found = new List<KeyValuePair<DateTime, string>>();
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				return new List<string>();
			foreach (string file in Directory.GetFiles(folder, "*" + StringFunctions.EventFileExtension, SearchOption.TopDirectoryOnly))
			{
				string server;
				uint firstRecord, lastRecord;
				DateTime firstTime, lastTime;
				try
				{
					ParseEventFileName(file, out server, out firstRecord, out firstTime, out lastRecord, out lastTime);
				}
				catch (FormatException ex)
				{
					Trace.TraceWarning("Skipping {0}: {1}", file, ex.Message);
					continue;
				}
				if (firstTime <= to && lastTime >= from)
					found.Add(new KeyValuePair<DateTime, string>(firstTime, file));
			}
			found.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : string.CompareOrdinal(a.Value, b.Value));
			return found.ConvertAll(f => f.Value);
		}
	

		/// <summary>Temporary copies of the forest root domain's event files that this manager made for a child domain.</summary>
		private readonly List<string> rootDomainFiles = new List<string>();

		/// <summary>Deletes the temporary copies of root-domain event files (those that still exist) and forgets them.</summary>
		public void DeleteRootDomainFiles()
		{
			foreach (string file in rootDomainFiles)
			{
				if (File.Exists(file))
					File.Delete(file);
			}
			rootDomainFiles.Clear();
		}
	}
}
