using System.Collections.Generic;
using System.Text;

namespace ADCRLib.LDAPOperations.EllaVanValues
{
	/// <summary>
	/// The values of a multi-valued attribute kept as one text.
	/// </summary>
	public static class MultiValue
	{
		/// <summary>
		/// Splits the text at each separator that is not escaped with a backslash (a distinguished
		/// name may hold an escaped separator); empty pieces are left out, and a null or empty text
		/// gives no values. For example "a;b\;c;;d" with ";" gives "a", "b\;c" and "d".
		/// </summary>
		public static List<string> SplitMultiValue(string value, string separator)
		{
			List<string> values = new List<string>();
			if (string.IsNullOrEmpty(value))
				return values;
			StringBuilder current = new StringBuilder();
			int i = 0;
			while (i < value.Length)
			{
				if (value[i] == '\\' && i + 1 < value.Length)
				{
					current.Append(value, i, 2);
					i += 2;
				}
				else if (string.CompareOrdinal(value, i, separator, 0, separator.Length) == 0)
				{
					if (current.Length > 0)
						values.Add(current.ToString());
					current.Length = 0;
					i += separator.Length;
				}
				else
				{
					current.Append(value[i]);
					i++;
				}
			}
			if (current.Length > 0)
				values.Add(current.ToString());
			return values;
		}
	}
}
