using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ADCRLib
{
	/// <summary>Points of a collection run where the change list can be saved for support.</summary>
	public enum SupportBreakpoints
	{
		AfterCompare,
		BeforeProcessPropNames,
		AfterProcessPropNames,
		BeforeDatabaseSave
	}

	/// <summary>
	/// Saves the change list at a breakpoint when support asks for it: the environment variable
	/// SECURITY_SUPPORT_BREAKPOINTS lists the breakpoint names (comma separated, or "all"); each
	/// listed breakpoint writes the list, binary serialised, to the support folder
	/// (%TEMP%/Security/support) as domain_breakpoint_time.bin. Unlisted breakpoints save nothing.
	/// </summary>
	public static class SupportChangesManager
	{
		public const string BreakpointsVariable = "SECURITY_SUPPORT_BREAKPOINTS";

		public static string SupportFolder
		{
			get { return Path.Combine(Path.Combine(Path.GetTempPath(), "Security"), "support"); }
		}

		public static bool IsEnabled(SupportBreakpoints breakpoint)
		{
			string list = Environment.GetEnvironmentVariable(BreakpointsVariable);
			if (string.IsNullOrEmpty(list))
				return false;
			foreach (string name in list.Split(','))
			{
				string item = name.Trim();
				if (string.Equals(item, "all", StringComparison.OrdinalIgnoreCase) || string.Equals(item, breakpoint.ToString(), StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>Saves changes at breakpoint when it is enabled; returns the file written, or null.</summary>
		public static string SaveChanges<T>(string domainName, T changes, SupportBreakpoints breakpoint)
		{
			if (changes == null || !IsEnabled(breakpoint))
				return null;
			Directory.CreateDirectory(SupportFolder);
			string file = Path.Combine(SupportFolder, domainName + "_" + breakpoint + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".bin");
			using (FileStream stream = File.Create(file))
			{
				new BinaryFormatter().Serialize(stream, changes);
			}
			return file;
		}
	}
}
