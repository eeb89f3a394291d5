// Stands in for the domain controllers' security event logs and the agent that collects them into
// event files: the collected files are simply taken from a folder. Put gzip-compressed event files
// there, named as ADCRLib.RealTime.StringFunctions.ConstructEventFileName names them
// (controller_firstRecord_firstTime_lastRecord_lastTime.adevt, times UTC), one record a line.
// The folder is the .config's appSettings value EventLogFolder.<domain in lower case>, else
// "Events" in the domain's snapshot folder (savePath\domain\Events).
using System.Configuration;
using System.IO;

namespace ADCRLib.EventFileEngine
{
	public static class ControllerEventLogs
	{
		public const string DefaultFolderName = "Events";

		/// <summary>Folder of the collected event files of the domain whose snapshots lie in dataPath.</summary>
		public static string GetEventFolder(string dataPath)
		{
			string domain = Path.GetFileName((dataPath ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
			string folder = null;
			if (!string.IsNullOrEmpty(domain))
			{
				try
				{
					folder = ConfigurationManager.AppSettings["EventLogFolder." + domain.ToLowerInvariant()];
				}
				catch (ConfigurationErrorsException)
				{
				}
			}
			return string.IsNullOrEmpty(folder) ? Path.Combine(dataPath ?? string.Empty, DefaultFolderName) : folder;
		}
	}
}
