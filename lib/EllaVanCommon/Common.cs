namespace EllaVanCommon
{
	/// <summary>
	/// Constants shared by the snapshot, change and rollback code.
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// Separator between the values of a multi-valued attribute kept as one text; the rollback
		/// code splits such texts on ';' as well.
		/// </summary>
		public const string C_STR_NWValSep = ";";
	}
}
