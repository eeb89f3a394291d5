// Where the stand-ins keep their runtime data, as stubs/start.sh does: $SECURITY_STUBS_DIR, else
// security-stubs in the temporary folder (/tmp/security-stubs), a folder per stand-in.
using System;
using System.IO;

namespace Stubs
{
	public static class StandInData
	{
		/// <summary>The folder of one stand-in's data (not made here).</summary>
		public static string Folder(string name)
		{
			string root = Environment.GetEnvironmentVariable("SECURITY_STUBS_DIR");
			if (string.IsNullOrEmpty(root))
				root = Path.Combine(Path.GetTempPath(), "security-stubs");
			return Path.Combine(root, name);
		}
	}
}
