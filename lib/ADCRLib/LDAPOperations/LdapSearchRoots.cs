namespace ADCRLib.LDAPOperations
{
	/// <summary>The naming context a search or a change belongs to.</summary>
	public enum LdapSearchRoots
	{
		eADRoot,
		eConfiguration,
		eSchema
	}
}
