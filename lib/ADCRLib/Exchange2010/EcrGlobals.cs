using System.Text;

namespace ADCRLib.Exchange2010
{
	/// <summary>
	/// Settings of the mail-server configuration collection: the dump file's extension and the
	/// encoding of its error file, and an optional account for the management connection.
	/// </summary>
	public static class EcrGlobals
	{
		public static readonly Encoding EncodingDumpErrorFile = Encoding.Unicode;

		/// <summary>When set, the management connection logs on as testLogin instead of the process account.</summary>
		public static bool testUseLogin = false;
		public static string testLogin = string.Empty;
		public static string testPassword = string.Empty;

		/// <summary>Extension of a configuration dump, with its dot.</summary>
		public static string DumpFileExt()
		{
			return ".ecrdump";
		}
	}
}
