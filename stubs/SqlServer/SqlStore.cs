// Stand-in for the SQL Server database the reports export to: a plain store of what is saved,
// as files. A connection string's "Data Source" and "Initial Catalog" name a folder
// $SECURITY_STUBS_DIR/sql/<server>/<database> (default /tmp/security-stubs); each table is a file
// <table>.tsv of tab-separated rows, and the database version is version.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EllaVanLib.Database
{
	public static class SqlStore
	{
		public static string Root
		{
			get { return Stubs.StandInData.Folder("sql"); }
		}

		/// <summary>The folder of the database a connection string names; no server or database throws.</summary>
		public static string GetDatabaseFolder(string connectString)
		{
			string server = null;
			string database = null;
			foreach (string part in (connectString ?? string.Empty).Split(';'))
			{
				string[] pair = part.Split(new char[] { '=' }, 2);
				if (pair.Length != 2)
					continue;
				string key = pair[0].Trim().ToLowerInvariant();
				if (key == "data source" || key == "server")
					server = pair[1].Trim();
				else if (key == "initial catalog" || key == "database")
					database = pair[1].Trim();
			}
			return GetDatabaseFolder(server, database);
		}

		public static string GetDatabaseFolder(string server, string database)
		{
			if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(database))
				throw new InvalidOperationException("No SQL server or database is set.");
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				server = server.Replace(c, '_');
				database = database.Replace(c, '_');
			}
			return Path.Combine(Path.Combine(Root, server), database);
		}

		private static string Escape(string value)
		{
			return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		private static string Unescape(string value)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '\\' && i + 1 < value.Length)
				{
					char next = value[++i];
					text.Append(next == 't' ? '\t' : next == 'r' ? '\r' : next == 'n' ? '\n' : next);
				}
				else
				{
					text.Append(value[i]);
				}
			}
			return text.ToString();
		}

		public static void Append(string folder, string table, IEnumerable<string[]> rows)
		{
			Directory.CreateDirectory(folder);
			StringBuilder text = new StringBuilder();
			foreach (string[] row in rows)
				text.AppendLine(string.Join("\t", Array.ConvertAll(row, Escape)));
			File.AppendAllText(Path.Combine(folder, table + ".tsv"), text.ToString());
		}

		public static List<string[]> Read(string folder, string table)
		{
			List<string[]> rows = new List<string[]>();
			string file = Path.Combine(folder, table + ".tsv");
			if (!File.Exists(file))
				return rows;
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.Length > 0)
					rows.Add(Array.ConvertAll(line.Split('\t'), Unescape));
			}
			return rows;
		}

		/// <summary>Deletes the rows whose field column equals value; returns how many.</summary>
		public static int Delete(string folder, string table, int column, string value)
		{
			List<string[]> rows = Read(folder, table);
			int removed = rows.RemoveAll(row => row.Length > column && row[column] == value);
			if (removed > 0)
			{
				File.Delete(Path.Combine(folder, table + ".tsv"));
				Append(folder, table, rows);
			}
			return removed;
		}

		public static int GetVersion(string folder)
		{
			string file = Path.Combine(folder, "version.txt");
			int version;
			return File.Exists(file) && int.TryParse(File.ReadAllText(file).Trim(), out version) ? version : 0;
		}

		public static void SetVersion(string folder, int version)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "version.txt"), version.ToString());
		}
	}
}
