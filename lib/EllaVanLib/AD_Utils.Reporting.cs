using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EllaVanLib
{
	/// <summary>The helpers the collection run and its reports use.</summary>
	public static partial class AD_Utils
	{
		/// <summary>True when value matches pattern, '*' standing for any text and '?' for one character, any case.</summary>
		public static bool IsInWildcards(string value, string pattern)
		{
			if (value == null || pattern == null)
				return false;
			string expression = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(value, expression, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		/// <summary>File-name form of a time (as the snapshots are named, without extension).</summary>
		public static string ConstructFileName(DateTime time)
		{
			return time.ToString(ADCRLib.ADSnapshot.FileNameFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The time in the name of a snapshot file (ADSnapshot.ParseFileName: path and extensions
		/// left off, taken as UTC); the callers give no format of their own (empty). An unreadable
		/// name throws.
		/// </summary>
		public static DateTime ParseDateTime(string fileName, string format)
		{
			return ADCRLib.ADSnapshot.ParseFileName(fileName);
		}

		/// <summary>A stored secret (base64 of its UTF-8 text) as text; a value that is no base64 is returned as it is.</summary>
		public static string DecodeString(string encoded)
		{
			if (string.IsNullOrEmpty(encoded))
				return string.Empty;
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
			}
			catch (FormatException)
			{
				return encoded;
			}
		}
	}
}
