using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EllaVanLib.DataBase.AD;

namespace ADCRLib
{
	/// <summary>
	/// Report dumps: the directory changes found between two reports, kept as a binary serialised
	/// ADChanges file; and their merging into one list for a report.
	/// </summary>
	public static class ChangesMerger
	{
		public static void WriteChangesFile(string file, ADChanges changes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
			using (FileStream stream = File.Create(file))
			{
				new BinaryFormatter().Serialize(stream, changes ?? new ADChanges());
			}
		}

		/// <summary>The changes of one dump; null for a missing or empty file.</summary>
		public static ADChanges ReadChangesFile(string file)
		{
			if (string.IsNullOrEmpty(file) || !File.Exists(file) || new FileInfo(file).Length == 0)
				return null;
			using (FileStream stream = File.OpenRead(file))
			{
				return (ADChanges)new BinaryFormatter().Deserialize(stream);
			}
		}

		/// <summary>
		/// All changes of the given dumps in file order, with counts refreshed; null when none of
		/// the files exists. A file that cannot be read throws.
		/// </summary>
		public static ADChanges GetADChangesFromFiles(string[] files)
		{
			ADChanges merged = null;
			if (files == null)
				return null;
			foreach (string file in files)
			{
				ADChanges part = ReadChangesFile(file);
				if (part == null)
					continue;
				if (merged == null)
					merged = new ADChanges();
				merged.changes.AddRange(part.changes);
			}
			if (merged != null)
				merged.Refresh();
			return merged;
		}
	}
}
