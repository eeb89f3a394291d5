// Stand-in for the management console that the collector is registered with as a data source.
// Each registered source is written as a file <encoded domain>.source (account, program, time; no
// password) in $SECURITY_STUBS_DIR/console (default /tmp/security-stubs/console).
using System;
using System.IO;

namespace ADCR2ConsoleSynchronization
{
	/// <summary>Where the console stand-in keeps its sources.</summary>
	public static class ConsoleStore
	{
		public static string GetFolder()
		{
			string folder = Stubs.StandInData.Folder("console");
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string GetSourceFile(string managedObject)
		{
			return Path.Combine(GetFolder(), managedObject + ".source");
		}
	}
}

namespace EllaVan.NMCSynchronizationClass
{
	/// <summary>Registers the current task's collector with the management console, or removes a managed object from it.</summary>
	public class NCM_Synchronization
	{
		/// <summary>The account the console reaches the collector with.</summary>
		public string AccountName = string.Empty;
		public string AccountPassword = string.Empty;

		/// <summary>Stores the collector of the current task (Program.CurrentTaskInfo) as a console source under AccountName.</summary>
		public void ProcessStoringConfiguration()
		{
			string domain = Program.CurrentTaskInfo == null ? string.Empty : Program.CurrentTaskInfo.strDomainName;
			string managedObject = sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(domain);
			if (managedObject.Length == 0)
				throw new InvalidOperationException("No task to register with the console.");
			File.WriteAllLines(ADCR2ConsoleSynchronization.ConsoleStore.GetSourceFile(managedObject), new string[]
			{
				"Domain=" + domain,
				"Account=" + AccountName,
				"Program=" + Program.DirectoryProductName,
				"Stored=" + DateTime.Now.ToString("s")
			});
		}

		/// <summary>Removes a managed object (encoded domain) from the console; nothing when it is not there.</summary>
		public void DeleteManagedObject(string managedObject)
		{
			string file = ADCR2ConsoleSynchronization.ConsoleStore.GetSourceFile(managedObject);
			if (File.Exists(file))
				File.Delete(file);
		}
	}
}
