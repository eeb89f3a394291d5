namespace ADCRLib.EllaVanRegistry
{
	/// <summary>
	/// Names of the per-domain settings under a domain's registry node; the value name is the
	/// member's name (RegistryMethods.GetRegistryKey(node, string.Empty, key.ToString())).
	/// </summary>
	public enum RegistryKeys
	{
		/// <summary>Trace every event record read.</summary>
		hkNetWrixDomainPasswordPolicies,
		/// <summary>Trace every change-log record read.</summary>
		REPLICATION_LIVE_UPDATES,
		/// <summary>Days after which a full snapshot replaces the updated one.</summary>
		DaysToUpdateSnapshot
	}
}
