namespace ADDUMPLib
{
	/// <summary>
	/// The directory dumper of a domain (ADSnapshot.CreateADDumper makes one): reads objects of the
	/// domain it is bound to.
	/// </summary>
	public interface IADDumper
	{
		/// <summary>
		/// Looks up the object named by its distinguished name and gives its GUID text
		/// (xxxxxxxx-xxxx-...); an object that is not found gives an empty string.
		/// </summary>
		void ConvertName(string distinguishedName, out string objectGuid);
	}
}
