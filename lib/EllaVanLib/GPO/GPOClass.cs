using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using Stubs.GroupPolicy;

namespace EllaVanLib.GPO
{
	/// <summary>
	/// GPO maintenance: raising a GPO's version so that computers apply it again, and asking a
	/// computer to refresh its policy. The GPOs are reached through the Group Policy stand-in; the
	/// refresh runs a command on the computer through WMI (System.Management).
	/// </summary>
	public static class GPOClass
	{
		/// <summary>
		/// Raises the version of one part of the GPO by one and records the client-side extension
		/// that must process it. The domain controller names the server that holds the GPO.
		/// </summary>
		/// <returns>False when the GPO cannot be reached.</returns>
		public static bool IncrementGPVer(string domain, string domainController, string gpoId, Configuration part, string extensionName)
		{
			try
			{
				int version = GpoStore.GetVersion(domain, gpoId);
				// The computer part counts in the low 16 bits, the user part in the high ones.
				if (part == Configuration.Computer)
					version = (version & unchecked((int)0xFFFF0000)) | (((version & 0xFFFF) + 1) & 0xFFFF);
				else
					version += 0x10000;
				GpoStore.SetVersion(domain, gpoId, version);

				if (part == Configuration.Computer && !string.IsNullOrEmpty(extensionName) && extensionName.StartsWith("{"))
				{
					List<string> extensions = GpoStore.GetMachineExtensions(domain, gpoId);
					if (!extensions.Exists(e => string.Equals(e, extensionName, StringComparison.OrdinalIgnoreCase)))
					{
						extensions.Add(extensionName);
						GpoStore.SetMachineExtensions(domain, gpoId, extensions);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Raising the version of " + gpoId + " on " + domainController + " failed: " + ex.Message);
				return false;
			}
		}

		/// <summary>Refreshes the policy of the computer ("gpupdate /force").</summary>
		public static bool GP_Update(string computerName, ref string error)
		{
			return RunRemote(computerName, "gpupdate /force", ref error);
		}

		/// <summary>Refreshes the policy of a Windows 2000 computer, which has no gpupdate.</summary>
		public static bool GP2000_Update(string computerName, ref string error)
		{
			return RunRemote(computerName, "secedit /refreshpolicy machine_policy /enforce", ref error);
		}

		/// <summary>Starts the command on the computer through WMI's Win32_Process.Create.</summary>
		static bool RunRemote(string computerName, string commandLine, ref string error)
		{
			try
			{
				ManagementScope scope = new ManagementScope("\\\\" + computerName + "\\root\\cimv2");
				scope.Connect();
				using (ManagementClass process = new ManagementClass(scope, new ManagementPath("Win32_Process"), null))
				{
					object[] args = new object[] { commandLine, null, null, null };
					object result = process.InvokeMethod("Create", args);
					if (Convert.ToInt32(result) != 0)
					{
						error = "The policy refresh on " + computerName + " failed with code " + result + ".";
						return false;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				error = "The policy refresh on " + computerName + " failed: " + ex.Message;
				Trace.TraceError(error);
				return false;
			}
		}
	}
}
