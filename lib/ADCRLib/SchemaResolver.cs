using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Text;
using EllaVanLib;

namespace ADCRLib
{
	/// <summary>
	/// Gives the LDAP display name of a schema class or attribute named by its schemaIDGUID, as the
	/// audit events name them ("bf967aba-0de6-11d0-a285-00aa003049e2", braces allowed). The
	/// domain's schema is searched once per GUID and the answer kept. A name that is not a GUID is
	/// already a display name and comes back as it is; a GUID the schema does not know, or a schema
	/// that cannot be reached, gives an empty string.
	/// </summary>
	public class SchemaResolver
	{
		private readonly string m_domain;
		private readonly Dictionary<Guid, string> m_names = new Dictionary<Guid, string>();
		private string m_schemaDN;

		public SchemaResolver(string domain)
		{
			m_domain = domain;
		}

		public string ResolveClassName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return string.Empty;
			Guid guid;
			if (!Guid.TryParse(name.Trim(), out guid))
				return name;
			string result;
			if (!m_names.TryGetValue(guid, out result))
			{
				result = FindInSchema(guid);
				m_names[guid] = result;
			}
			return result;
		}

		private string FindInSchema(Guid guid)
		{
			try
			{
				if (m_schemaDN == null)
				{
					m_schemaDN = string.Empty;
					using (DirectoryEntry rootDse = AD_Utils.GetDomainEntry(m_domain, "RootDSE"))
					{
						object nc = rootDse.Properties["schemaNamingContext"].Value;
						if (nc != null)
							m_schemaDN = nc.ToString();
					}
				}
				if (m_schemaDN.Length == 0)
					return string.Empty;
				StringBuilder filter = new StringBuilder("(schemaIDGUID=");
				foreach (byte b in guid.ToByteArray())
					filter.Append('\\').Append(b.ToString("x2"));
				filter.Append(')');
				using (DirectoryEntry schema = AD_Utils.GetDomainEntry(m_domain, m_schemaDN))
				using (DirectorySearcher searcher = new DirectorySearcher(schema, filter.ToString(), new[] { "lDAPDisplayName" }, SearchScope.OneLevel))
				{
					SearchResult found = searcher.FindOne();
					if (found != null && found.Properties["lDAPDisplayName"].Count > 0)
						return found.Properties["lDAPDisplayName"][0].ToString();
				}
			}
			catch (Exception ex)
			{
				// An unreachable schema is not asked again for the other GUIDs.
				Trace.TraceWarning("SchemaResolver({0}): {1}", m_domain, ex.Message);
				m_schemaDN = string.Empty;
			}
			return string.Empty;
		}
	}
}
