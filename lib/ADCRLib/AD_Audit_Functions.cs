using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace ADCRLib
{
	/// <summary>Whether the domain audits its changes: the audit entries (SACL) on the domain's root object.</summary>
	public static class AD_Audit_Functions
	{
		/// <summary>
		/// Checks that the domain's root object carries audit entries; when it does not, or they
		/// cannot be read, a warning tells that changes may go unreported. Returns whether audit is on.
		/// </summary>
		public static bool CheckAudit(string domain, bool highTraceLevel)
		{
			string error = string.Empty;
			int auditEntries = -1;
			try
			{
				using (DirectoryEntry root = EllaVanLib.AD_Utils.GetDomainEntry(domain, null))
				{
					root.RefreshCache(new string[] { "nTSecurityDescriptor" });
					auditEntries = 0;
					if (root.Properties["nTSecurityDescriptor"].Count > 0)
					{
						RawSecurityDescriptor descriptor = new RawSecurityDescriptor((byte[])root.Properties["nTSecurityDescriptor"][0], 0);
						if (descriptor.SystemAcl != null)
							auditEntries = descriptor.SystemAcl.Count;
					}
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			if (highTraceLevel)
				Trace.TraceInformation("Audit check of {0}: {1} audit entries {2}", domain, auditEntries, error);
			if (auditEntries > 0)
				return true;
			MessageBox.Show(string.Format(MessageText.GetStr_AuditNotEnabled(), domain, error), MessageText.GetStr_Warning_Title(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
	}
}
