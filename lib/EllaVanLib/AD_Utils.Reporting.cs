using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace EllaVanLib
{
	/// <summary>The helpers the collection run and its reports use.</summary>
	public static partial class AD_Utils
	{
		/// <summary>
		/// The DNS name of a domain given by DNS name or DN ("dc=test,dc=local" gives "test.local"),
		/// and the controller it is reached at (GetLdapServer). An empty name throws.
		/// </summary>
		public static void GetDomainParameters(string domain, ref string domainName, ref string domainController)
		{
			if (string.IsNullOrEmpty(domain) || domain.Trim().Length == 0)
				throw new ArgumentException("No domain name given.", "domain");
			string name = domain.Trim();
			if (name.IndexOf('=') >= 0)
			{
				StringBuilder dns = new StringBuilder();
				foreach (string part in name.Split(','))
				{
					string[] pair = part.Split(new char[] { '=' }, 2);
					if (pair.Length == 2 && string.Equals(pair[0].Trim(), "dc", StringComparison.OrdinalIgnoreCase))
					{
						if (dns.Length > 0)
							dns.Append('.');
						dns.Append(pair[1].Trim());
					}
				}
				name = dns.ToString();
			}
			domainName = name.ToLowerInvariant();
			domainController = GetLdapServer(domainName);
		}

		/// <summary>True when value matches pattern, '*' standing for any text and '?' for one character, any case.</summary>
		public static bool IsInWildcards(string value, string pattern)
		{
			if (value == null || pattern == null)
				return false;
			string expression = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(value, expression, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		/// <summary>
		/// A directory name as it is shown: the escapes of a DN undone ("\," is ",", "\\" is "\",
		/// "\2C" is the character of hex 2C).
		/// </summary>
		public static string UnescapeString(string text)
		{
			if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0)
				return text;
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					int code;
					if (i + 2 < text.Length && int.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
					{
						result.Append((char)code);
						i += 2;
					}
					else
					{
						result.Append(text[i + 1]);
						i++;
					}
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		/// <summary>File-name form of a time (as the snapshots are named, without extension).</summary>
		public static string ConstructFileName(DateTime time)
		{
			return time.ToString(ADCRLib.ADSnapshot.FileNameFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The time in the name of a file (path and extensions left off), written in format, or in
		/// the snapshot form when format is empty; taken as UTC. An unreadable name throws.
		/// </summary>
		public static DateTime ParseDateTime(string fileName, string format)
		{
			string name = Path.GetFileName(fileName ?? string.Empty);
			int dot = name.IndexOf('.');
			if (dot >= 0)
				name = name.Substring(0, dot);
			if (string.IsNullOrEmpty(format))
				format = ADCRLib.ADSnapshot.FileNameFormat;
			return DateTime.ParseExact(name, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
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
