namespace sessioninterfaces
{
	/// <summary>
	/// The kind of data a collection session, subscription or setting belongs to.
	/// </summary>
	public enum eSessionProvider
	{
		/// <summary>Directory changes.</summary>
		spAdcr,
		/// <summary>Group policy changes.</summary>
		spGpcr,
		/// <summary>Mail-server changes.</summary>
		spECR,
		/// <summary>The mail servers' configuration collection module.</summary>
		Exchange2010,
		/// <summary>The mail servers' admin audit-log collection module.</summary>
		Exchange2010Auditing
	}

	/// <summary>How a collection session ended; a later value is worse than an earlier one.</summary>
	public enum SessionStatus
	{
		Success = 0,
		Warning = 1,
		Error = 2
	}

	/// <summary>Which of a provider's folders a file is looked up in.</summary>
	public enum EllaVanFolders
	{
		/// <summary>The provider's own data folder.</summary>
		Default,
		/// <summary>The managed object's folder below it.</summary>
		ManagedObject
	}
}
