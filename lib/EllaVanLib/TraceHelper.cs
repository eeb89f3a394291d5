using System.Configuration;
using System.Diagnostics;

namespace EllaVanLib
{
	/// <summary>
	/// Level of the program's trace output: the appSettings value TraceLevel of the .config (Off,
	/// Error, Warning, Info, Verbose), Info when missing or not a level.
	/// </summary>
	public static class TraceHelper
	{
		public static TraceLevel TraceLevel
		{
			get
			{
				string value = ConfigurationManager.AppSettings["TraceLevel"];
				TraceLevel level;
				if (!string.IsNullOrEmpty(value) && System.Enum.TryParse(value, true, out level))
					return level;
				return TraceLevel.Info;
			}
		}
	}
}
