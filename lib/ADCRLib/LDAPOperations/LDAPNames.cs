using System.Collections.Generic;

namespace ADCRLib.LDAPOperations
{
	/// <summary>Attributes of user and group objects that the code names through LDAPNames.</summary>
	public enum UserLDAPNames
	{
		groupType,
		memberOf
	}

	/// <summary>LDAP display names of the attributes in UserLDAPNames.</summary>
	public static class LDAPNames
	{
		public static readonly Dictionary<UserLDAPNames, string> LDAPName = new Dictionary<UserLDAPNames, string>
		{
			{ UserLDAPNames.groupType, "groupType" },
			{ UserLDAPNames.memberOf, "memberOf" }
		};
	}
}
