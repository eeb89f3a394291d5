using System;
using System.Collections.Generic;
using System.IO;

namespace ADCRLib
{
	/// <summary>
	/// Shows raw property values under readable names, as a mapping file says. Each line of the
	/// file is "ObjectClass.property&lt;TAB&gt;raw value&lt;TAB&gt;shown value" (the key and the raw value
	/// compared ignoring case); a line starting with '!' is a note the report prints with the
	/// changes (Notes); lines starting with '#' and blank lines are skipped. A missing file maps nothing.
	/// </summary>
	public class ValueMapper
	{
		private readonly Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The file's notes, in file order.</summary>
		public List<string> Notes = new List<string>();

		public ValueMapper(string filePath)
		{
			if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
				return;
			foreach (string raw in File.ReadAllLines(filePath))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (line.StartsWith("!"))
				{
					Notes.Add(line.Substring(1).Trim());
					continue;
				}
				string[] parts = raw.Split('\t');
				if (parts.Length >= 3)
					map[parts[0].Trim() + "\t" + parts[1].Trim()] = parts[2].Trim();
			}
		}

		/// <summary>
		/// value with each of its ';'-separated parts shown as mapped for propKey; parts without a
		/// mapping, and a null or empty value, stay as they are.
		/// </summary>
		public string Map(string propKey, string value)
		{
			if (string.IsNullOrEmpty(value) || map.Count == 0)
				return value;
			string[] parts = value.Split(';');
			for (int i = 0; i < parts.Length; i++)
			{
				string shown;
				if (map.TryGetValue(propKey + "\t" + parts[i].Trim(), out shown))
					parts[i] = shown;
			}
			return string.Join(";", parts);
		}
	}
}
