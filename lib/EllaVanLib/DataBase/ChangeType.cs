namespace EllaVanLib.DataBase
{
	/// <summary>
	/// Kind of a change found between two snapshots or read from an event: the change type of
	/// ADChangeElem, GPChangeElem and AdChangeRecord. Added, Deleted and Modified are the plain
	/// kinds; the others refine Modified and are counted as modified.
	/// </summary>
	public enum ChangeType
	{
		/// <summary>Nothing known changed (a record that carries no change).</summary>
		NoData = 0,
		/// <summary>The object was created.</summary>
		Added,
		/// <summary>The object was deleted.</summary>
		Deleted,
		/// <summary>Properties of the object changed.</summary>
		Modified,
		/// <summary>A property change made by the directory itself, not by an account.</summary>
		ModifiedInternal,
		/// <summary>The object moved to another container.</summary>
		ctMove,
		/// <summary>The object was renamed in place.</summary>
		ctRename,
		/// <summary>The object was moved and renamed at once.</summary>
		ctMovedAndRenamed
	}
}
