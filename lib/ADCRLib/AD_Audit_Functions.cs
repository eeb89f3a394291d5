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
					auditEntries = CountAuditEntries(root);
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
	

		/// <summary>Audit entries (SACL) of a directory object; throws when they cannot be read.</summary>
		private static int CountAuditEntries(DirectoryEntry entry)
		{
			entry.RefreshCache(new string[] { "nTSecurityDescriptor" });
			if (entry.Properties["nTSecurityDescriptor"].Count == 0)
				return 0;
			RawSecurityDescriptor descriptor = new RawSecurityDescriptor((byte[])entry.Properties["nTSecurityDescriptor"][0], 0);
			return descriptor.SystemAcl == null ? 0 : descriptor.SystemAcl.Count;
		}

		/// <summary>
		/// Whether the object at ldapPath (a DN of the domain) carries audit entries; with recursive
		/// an object without them counts as audited when its parent is. A read failure gives false
		/// and its message in err.
		/// </summary>
		public static bool IsAuditEnabled(string ldapPath, string domain, ref string err, bool recursive)
		{
			string dn = ldapPath ?? string.Empty;
			try
			{
				while (true)
				{
					using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(domain, dn))
					{
						if (CountAuditEntries(entry) > 0)
							return true;
					}
					int comma = dn.IndexOf(',');
					// The climb ends at the domain's root: its parents lie outside the domain.
					if (!recursive || comma < 0 || string.Equals(dn, EllaVanLib.AD_Utils.GetDomainDN(domain), StringComparison.OrdinalIgnoreCase))
						return false;
					dn = dn.Substring(comma + 1);
				}
			}
			catch (Exception ex)
			{
				err = ex.Message;
				return false;
			}
		}

		/// <summary>Whether the schema's audit is checked too: the ADCR setting CheckSchemaAuditing is 1.</summary>
		public static bool Check_Registry_for_schema_auditing()
		{
			return sessioninterfaces.Shared_Methods.GetProviderRegistryValue(sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spAdcr), "CheckSchemaAuditing", "0") == "1";
		}

		/// <summary>
		/// Whether the domain, configuration and (with checkSchema) schema naming contexts carry
		/// audit entries, in that order. A context that cannot be read throws.
		/// </summary>
		public static bool[] NewChechAudit(string domain, ref string errors, bool checkSchema, bool highTraceLevel)
		{
			string dnsName = string.Empty;
			string domainDN = string.Empty;
			EllaVanLib.AD_Utils.GetDomainParameters(domain, ref dnsName, ref domainDN);
			string configurationDN = ADCRLib.RealTime.StringFunctions.MakeConfigurationSearchString(domainDN);
			string[] contexts = checkSchema
				? new string[] { domainDN, configurationDN, ADCRLib.RealTime.StringFunctions.MakeSchemaSearchString(domainDN) }
				: new string[] { domainDN, configurationDN };
			bool[] states = new bool[3];
			for (int i = 0; i < contexts.Length; i++)
			{
				using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(domain, contexts[i]))
				{
					states[i] = CountAuditEntries(entry) > 0;
				}
				if (highTraceLevel)
					Trace.TraceInformation("Audit of {0}: {1}", contexts[i], states[i]);
			}
			return states;
		}

		/// <summary>The text that tells that the audit settings of a domain could not be read.</summary>
		public static string GetFormatedAuditingErrorTextFromResources(string domain, string message)
		{
			return string.Format("The audit settings of {0} could not be read: {1}", domain, message);
		}

		/// <summary>The naming contexts NewChechAudit found without audit, as one text; empty when all are audited.</summary>
		public static string GetAuditingContaintersErrorText(bool[] states, bool checkSchema)
		{
			string[] names = { "domain", "configuration", "schema" };
			System.Collections.Generic.List<string> missing = new System.Collections.Generic.List<string>();
			for (int i = 0; i < (checkSchema ? 3 : 2); i++)
			{
				if (!states[i])
					missing.Add(names[i]);
			}
			return missing.Count == 0 ? string.Empty : "No audit on the " + string.Join(", ", missing.ToArray()) + " naming context.";
		}
	}
}
