namespace ADCRLib.LDAPOperations
{
	/// <summary>LDAP paths of a domain.</summary>
	public static class LDAPMaster
	{
		/// <summary>The search root of a domain: LDAP://server/dc=... with the server the .config maps the domain to.</summary>
		public static string MakeDomainSearchRootString(string domain)
		{
			return "LDAP://" + EllaVanLib.AD_Utils.GetLdapServer(domain) + "/" + EllaVanLib.AD_Utils.GetDomainDN(domain);
		}
	}
}
