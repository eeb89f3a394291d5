/*
 * Turns an LDAP result code into message text: a dictionary built once when the class is first
 * used holds the known names, and GetError looks a code up and formats it with its name or, when
 * it has none, with the number alone.
 */
using System.Collections.Generic;

namespace EllaVanLib
{
	/// <summary>
	/// Names of the LDAP result codes (RFC 4511), for messages about a failed directory operation.
	/// </summary>
	public static class LdapErrToString
	{
		/// <summary>
		/// Codes with no entry, such as 9, 15 or 22 to 31, are left out on purpose of the lookup
		/// and fall to the number-only text.
		/// </summary>
		private static readonly Dictionary<long, string> names = new Dictionary<long, string>
		{
			{ 0, "success" }, { 1, "operationsError" }, { 2, "protocolError" }, { 3, "timeLimitExceeded" },
			{ 4, "sizeLimitExceeded" }, { 5, "compareFalse" }, { 6, "compareTrue" },
			{ 7, "authMethodNotSupported" }, { 8, "strongerAuthRequired" }, { 10, "referral" },
			{ 11, "adminLimitExceeded" }, { 12, "unavailableCriticalExtension" },
			{ 13, "confidentialityRequired" }, { 14, "saslBindInProgress" }, { 16, "noSuchAttribute" },
			{ 17, "undefinedAttributeType" }, { 18, "inappropriateMatching" },
			{ 19, "constraintViolation" }, { 20, "attributeOrValueExists" },
			{ 21, "invalidAttributeSyntax" }, { 32, "noSuchObject" }, { 33, "aliasProblem" },
			{ 34, "invalidDNSyntax" }, { 36, "aliasDereferencingProblem" },
			{ 48, "inappropriateAuthentication" }, { 49, "invalidCredentials" },
			{ 50, "insufficientAccessRights" }, { 51, "busy" }, { 52, "unavailable" },
			{ 53, "unwillingToPerform" }, { 54, "loopDetect" }, { 64, "namingViolation" },
			{ 65, "objectClassViolation" }, { 66, "notAllowedOnNonLeaf" }, { 67, "notAllowedOnRDN" },
			{ 68, "entryAlreadyExists" }, { 69, "objectClassModsProhibited" },
			{ 71, "affectsMultipleDSAs" }, { 80, "other" }
		};

		/// <summary>"LDAP error 68 (entryAlreadyExists)"; an unknown code gives its number only.</summary>
		public static string GetError(long code)
		{
			string name;
			// One lookup both tests and fetches; code 49 finds "invalidCredentials" and gives
			// "LDAP error 49 (invalidCredentials)".
			if (names.TryGetValue(code, out name))
				return string.Format("LDAP error {0} ({1})", code, name);
			// A code not in the table, such as 9 or -1, gives "LDAP error 9" or "LDAP error -1".
			return string.Format("LDAP error {0}", code);
		}
	}
}
