using System;
using System.Collections.Generic;
using System.IO;

namespace ADCRLib.EllaVanLists
{
	/// <summary>
	/// Reads a list file: one entry a line, as "key=value" or a bare key; empty lines and lines
	/// starting with '#' or ';' are skipped. A key given twice keeps its first value.
	/// </summary>
	public class TxtFileReader
	{
		private readonly string fileName;

		public TxtFileReader(string fileName)
		{
			this.fileName = fileName;
		}

		public string FileName
		{
			get { return this.fileName; }
		}

		/// <summary>
		/// The file's entries; with lowerKeys the keys are lower-cased. A missing file throws
		/// FileNotFoundException.
		/// </summary>
		public Dictionary<string, string> GetData(bool lowerKeys)
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			foreach (string raw in File.ReadAllLines(this.fileName))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#") || line.StartsWith(";"))
				{
					continue;
				}
				int eq = line.IndexOf('=');
				string key = (eq < 0 ? line : line.Substring(0, eq)).Trim();
				string value = eq < 0 ? string.Empty : line.Substring(eq + 1).Trim();
				if (lowerKeys)
				{
					key = key.ToLower();
				}
				if (key.Length > 0 && !data.ContainsKey(key))
				{
					data.Add(key, value);
				}
			}
			return data;
		}
	}
}
