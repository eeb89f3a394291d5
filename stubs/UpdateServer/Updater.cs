// Stand-in for the product's update server, which tells whether a newer version is out. It reads
// the newest version from $SECURITY_STUBS_DIR/update/latest.txt (default /tmp/security-stubs), one
// version number on the first line; no file means no news.
using System;
using System.IO;
using System.Net;

namespace ADCRLib
{
	public static class Updater
	{
		public static string LatestVersionFile
		{
			get { return Path.Combine(Stubs.StandInData.Folder("update"), "latest.txt"); }
		}

		/// <summary>
		/// HTML telling that a newer version of the product is out, or empty when the installed
		/// version is the newest known one (or none is known).
		/// </summary>
		public static string GenerateUpdateInfo(string title, string productCode, string version, string registryKey)
		{
			if (!File.Exists(LatestVersionFile))
				return string.Empty;
			string[] lines = File.ReadAllLines(LatestVersionFile);
			Version latest;
			Version installed;
			if (lines.Length == 0 || !Version.TryParse(lines[0].Trim(), out latest) || !Version.TryParse(version ?? string.Empty, out installed))
				return string.Empty;
			if (latest <= installed)
				return string.Empty;
			return "<p>" + WebUtility.HtmlEncode(title + " " + latest + " (" + productCode + ") is available; this is " + installed + ".") + "</p>";
		}
	}
}
