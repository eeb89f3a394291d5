// Stand-in for the Windows application event log that the program writes its own events to
// (EllaVanLib.CEventLog). Each event is appended as one line "time<TAB>source<TAB>message" to
// $SECURITY_STUBS_DIR/eventlog/Application.log (default /tmp/security-stubs).
using System;
using System.IO;

namespace EllaVanLib
{
	public class CEventLog
	{
		private static readonly CEventLog instance = new CEventLog();
		private static readonly object sync = new object();

		private CEventLog()
		{
		}

		public static CEventLog GetInstance()
		{
			return instance;
		}

		/// <summary>The log file the events go to.</summary>
		public static string LogFile
		{
			get { return Path.Combine(Stubs.StandInData.Folder("eventlog"), "Application.log"); }
		}

		/// <summary>Writes one event; a log that cannot be written loses the event, never the run.</summary>
		public void LogEvent(string source, string message)
		{
			try
			{
				lock (sync)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
					string line = DateTime.Now.ToString("s") + "\t" + source + "\t" + (message ?? string.Empty).Replace(Environment.NewLine, " ");
					File.AppendAllText(LogFile, line + Environment.NewLine);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
