namespace EllaVanLib.GPO
{
	/// <summary>A group policy object of a domain: its GUID and display name.</summary>
	public class Policy
	{
		/// <summary>The GPO's GUID, "{...}".</summary>
		public string Policy_ID = string.Empty;
		public string DisplayName = string.Empty;
		public string Domain = string.Empty;

		public Policy()
		{
		}

		public Policy(string domain, string policyId, string displayName)
		{
			Domain = domain;
			Policy_ID = policyId;
			DisplayName = displayName;
		}
	}

	/// <summary>The part of a GPO: its computer or its user configuration.</summary>
	public enum Configuration
	{
		Computer,
		User
	}

	/// <summary>Client-side extensions (GUIDs) that process a GPO's settings on the computers.</summary>
	public static class ExtensionNames
	{
		/// <summary>The security settings extension (rights, audit policy, account policy).</summary>
		public const string Security = "{827D319E-6EAC-11D2-A4EA-00C04F79F83A}";
	}
}
