namespace EllaVanLib.DataBase.Shared
{
	/// <summary>
	/// The part of the group policies that a GPO comparison processes (not the kind of a change,
	/// which is EllaVanLib.DataBase.ChangeType).
	/// </summary>
	public enum ChangeType
	{
		/// <summary>The computer configuration: a new snapshot is taken and compared.</summary>
		Computer,
		/// <summary>The user configuration: the existing snapshots are used.</summary>
		User
	}
}
