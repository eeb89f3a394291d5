using System;
using System.Collections.Generic;

namespace EllaVanLib
{
	/// <summary>Readable forms of directory property values.</summary>
	public static class NetWrixProperties
	{
		/// <summary>The groupType attribute of a group: scope flags and the security flag.</summary>
		public static class nwGroupType
		{
			private const int BuiltinLocal = 0x1;
			private const int Global = 0x2;
			private const int DomainLocal = 0x4;
			private const int Universal = 0x8;
			private const int Security = unchecked((int)0x80000000);

			/// <summary>
			/// A numeric groupType value (for example -2147483646) gives its readable kind
			/// ("Global Security Group"); any other text is already a kind and is returned as it is.
			/// </summary>
			public static string ProcessGroupType(string groupType)
			{
				int value;
				if (string.IsNullOrEmpty(groupType) || !int.TryParse(groupType.Trim(), out value))
					return groupType;
				List<string> words = new List<string>();
				if ((value & Universal) != 0)
					words.Add("Universal");
				else if ((value & DomainLocal) != 0)
					words.Add("Domain Local");
				else if ((value & Global) != 0)
					words.Add("Global");
				else if ((value & BuiltinLocal) != 0)
					words.Add("Builtin Local");
				words.Add((value & Security) != 0 ? "Security" : "Distribution");
				words.Add("Group");
				return string.Join(" ", words.ToArray());
			}
		}
	}
}
