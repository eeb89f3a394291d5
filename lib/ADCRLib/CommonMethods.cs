using System;
using System.Collections;
using System.Collections.Generic;

namespace ADCRLib
{
	public static class CommonMethods
	{
		/// <summary>
		/// The servers of a where table (account to a server name or a list of them) as one text:
		/// each server once (any case), in alphabetical order, separated by ", ".
		/// </summary>
		public static string GetWhere(Hashtable whereChanged)
		{
			List<string> servers = new List<string>();
			if (whereChanged != null)
			{
				foreach (object value in whereChanged.Values)
					Collect(value, servers);
			}
			servers.Sort(StringComparer.OrdinalIgnoreCase);
			return string.Join(", ", servers.ToArray());
		}

		private static void Collect(object value, List<string> servers)
		{
			if (value == null)
				return;
			string name = value as string;
			if (name == null && value is IEnumerable)
			{
				foreach (object item in (IEnumerable)value)
					Collect(item, servers);
				return;
			}
			name = value.ToString().Trim();
			if (name.Length > 0 && !servers.Exists(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase)))
				servers.Add(name);
		}
	}
}
