using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using ResultCode = System.DirectoryServices.Protocols.ResultCode;

namespace ADCRLib
{
	/// <summary>
	/// The directory dumper that ADSnapshot.CreateADDumper gives: reads objects through
	/// System.DirectoryServices, each call reaching the domain its DN (or name) belongs to with
	/// that domain's mapped controller and account (EllaVanLib.AD_Utils.GetDomainEntry).
	/// </summary>
	public class DirectoryDumper : ADDUMPLib.IADDumper
	{
		/// <summary>
		/// The GUID text of the object with this DN: its objectGUID, or the directory's entryUUID
		/// where it has none; empty when the object is not found.
		/// </summary>
		public void ConvertName(string distinguishedName, out string objectGuid)
		{
			objectGuid = string.Empty;
			try
			{
				using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(DomainOfDN(distinguishedName), distinguishedName))
				using (DirectorySearcher searcher = new DirectorySearcher(entry, "(objectClass=*)", new string[] { "objectGUID", "entryUUID" }, SearchScope.Base))
				{
					SearchResult result = searcher.FindOne();
					if (result == null)
						return;
					if (result.Properties["objectGUID"].Count > 0 && result.Properties["objectGUID"][0] is byte[])
						objectGuid = new Guid((byte[])result.Properties["objectGUID"][0]).ToString();
					else if (result.Properties["entryUUID"].Count > 0)
						objectGuid = result.Properties["entryUUID"][0].ToString();
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.TraceWarning("No GUID for {0}: {1}", distinguishedName, e.Message);
			}
		}

		/// <summary>
		/// Takes a snapshot (ADSnapshot's format) of a domain into dataFile, with its errors in
		/// errorFile. domain is the domain's DN ("dc=test,dc=local") or DNS name.
		/// </summary>
		public void SaveADDump(string domain, string dataFile, string errorFile)
		{
			string dnsName = domain != null && domain.IndexOf('=') >= 0 ? DomainOfDN(domain) : domain;
			List<string> errors = new List<string>();
			try
			{
				ADSnapshot.WriteSnapshot(dnsName, dataFile, DateTime.UtcNow, false, false, false, 3, errors);
			}
			finally
			{
				File.WriteAllLines(errorFile, errors.ToArray());
			}
		}

		/// <summary>
		/// The DN of the domain's root object and whether its mapped account binds (see IADDumper);
		/// mode is the RootDSE's domainFunctionality where the controller gives one.
		/// </summary>
		public void GetDomainSecurity(string domain, out string srcRoot, out string password, out string checkPass, out string message, out string mode)
		{
			string dnsName = domain != null && domain.IndexOf('=') >= 0 ? DomainOfDN(domain) : domain;
			password = string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LdapUser." + (dnsName ?? string.Empty).ToLowerInvariant()]) ? "0" : "1";
			checkPass = "0";
			message = string.Empty;
			mode = string.Empty;
			using (DirectoryEntry root = EllaVanLib.AD_Utils.GetDomainEntry(dnsName, null))
			{
				srcRoot = ADSnapshot.DNOfPath(root.Path);
				try
				{
					root.RefreshCache(new string[] { "objectClass" });
					checkPass = "1";
				}
				catch (Exception e)
				{
					message = e.Message;
					return;
				}
			}
			try
			{
				using (DirectoryEntry rootDse = EllaVanLib.AD_Utils.GetDomainEntry(dnsName, "RootDSE"))
				{
					rootDse.RefreshCache(new string[] { "domainFunctionality" });
					if (rootDse.Properties["domainFunctionality"].Count > 0)
						mode = rootDse.Properties["domainFunctionality"][0].ToString();
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.TraceInformation("No domain mode for {0}: {1}", dnsName, e.Message);
			}
		}

		/// <summary>The DNS name of the domain a DN lies in, from its dc= parts ("dc=test,dc=local" gives "test.local").</summary>
		public static string DomainOfDN(string dn)
		{
			List<string> dcs = new List<string>();
			foreach (string part in (dn ?? string.Empty).Split(','))
			{
				string[] pair = part.Split(new char[] { '=' }, 2);
				if (pair.Length == 2 && pair[0].Trim().Equals("dc", StringComparison.OrdinalIgnoreCase))
					dcs.Add(pair[1].Trim());
			}
			return string.Join(".", dcs.ToArray());
		}
		/// <summary>
		/// Brings a deleted object back under parentDN with its name from before the deletion (the
		/// deletion mark "\0ADEL:…" or a line break and "DEL:…" in its RDN is dropped). Gives 0, or an
		/// LDAP result code: 68 (already exists) when parentDN already holds an object of that name,
		/// 32 (no such object) when nothing is found at deletedDN, 1 (operations error) for another
		/// failure, which is traced. The domain's controller comes from the .config mapping; server
		/// is only traced.
		/// </summary>
		public int RollbackRemoveOperation2(string deletedDN, string parentDN, string server)
		{
			string domain = DomainOfDN(parentDN);
			string rdn = OriginalRdn(SnapshotFile.RdnOf(deletedDN));
			try
			{
				if (Exists(domain, rdn + "," + parentDN))
					return (int)ResultCode.EntryAlreadyExists;
				if (!Exists(domain, deletedDN))
					return (int)ResultCode.NoSuchObject;
				using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(domain, deletedDN))
				using (DirectoryEntry parent = EllaVanLib.AD_Utils.GetDomainEntry(domain, parentDN))
				{
					entry.MoveTo(parent, rdn);
				}
				return 0;
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.TraceWarning("Restoring {0} under {1} (controller {2}) failed: {3}", deletedDN, parentDN, server, e.Message);
				return (int)ResultCode.OperationsError;
			}
		}

		/// <summary>
		/// RollbackRemoveOperation2 for a shared folder object, which then gets its share path
		/// (uNCName) back. Gives 0 or an LDAP result code as RollbackRemoveOperation2 does.
		/// </summary>
		public int RollbackRemoveOperationForSharedFolder(string deletedDN, string parentDN, string uncName)
		{
			int result = RollbackRemoveOperation2(deletedDN, parentDN, string.Empty);
			if (result != 0)
				return result;
			string domain = DomainOfDN(parentDN);
			try
			{
				using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(domain, OriginalRdn(SnapshotFile.RdnOf(deletedDN)) + "," + parentDN))
				{
					entry.Properties["uNCName"].Value = uncName;
					entry.CommitChanges();
				}
				return 0;
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.TraceWarning("Share path of restored {0} not set: {1}", deletedDN, e.Message);
				return (int)ResultCode.OperationsError;
			}
		}

		static string OriginalRdn(string rdn)
		{
			int mark = rdn.IndexOf("\\0ADEL:", StringComparison.OrdinalIgnoreCase);
			if (mark < 0)
				mark = rdn.IndexOf("\nDEL:", StringComparison.Ordinal);
			return mark < 0 ? rdn : rdn.Substring(0, mark);
		}

		static bool Exists(string domain, string dn)
		{
			using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry(domain, dn))
			using (DirectorySearcher searcher = new DirectorySearcher(entry, "(objectClass=*)", new string[] { "objectClass" }, SearchScope.Base))
			{
				try
				{
					return searcher.FindOne() != null;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}
}
