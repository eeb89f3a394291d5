using System;
using System.Collections;
using System.IO;
using ADCRLib.EllaVanLists;

namespace ADCRLib
{
	public class ADChangeBuilder
	{
		/// <summary>
		/// Path of a list file that ships beside the program: the domain's own copy in a folder
		/// named after the domain when there is one, else the program folder's.
		/// </summary>
		public static string GetFilePathByExecModule(string fileName, string domainName)
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			if (!string.IsNullOrEmpty(domainName))
			{
				string domainFile = Path.Combine(Path.Combine(folder, domainName), fileName);
				if (File.Exists(domainFile))
				{
					return domainFile;
				}
			}
			return Path.Combine(folder, fileName);
		}

		/// <summary>
		/// Adds each entry of the list file (lower-cased "type.property", "type.*" or "*.property")
		/// to omits; a missing file adds nothing.
		/// </summary>
		public static void OmitElementsToHash(string filePath, Hashtable omits)
		{
			if (!File.Exists(filePath))
			{
				return;
			}
			foreach (string entry in new TxtFileReader(filePath).GetData(true).Keys)
			{
				omits[entry] = true;
			}
		}
	}
}
