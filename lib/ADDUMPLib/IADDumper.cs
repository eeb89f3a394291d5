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

		/// <summary>
		/// Brings the deleted object at deletedDN back under parentDN with its former name; 0 or an
		/// LDAP result code (68: an object of that name is there already). server: the domain's controller.
		/// </summary>
		int RollbackRemoveOperation2(string deletedDN, string parentDN, string server);

		/// <summary>RollbackRemoveOperation2 for a shared folder, which also gets its share path uncName back.</summary>
		int RollbackRemoveOperationForSharedFolder(string deletedDN, string parentDN, string uncName);

		/// <summary>
		/// Reads the security set-up of a domain (named by its DNS name or DN): srcRoot is the path
		/// of the domain's root object, the one its audit settings are read from; password tells
		/// whether an account is set for the domain ("1") or the caller's own is used ("0");
		/// checkPass whether binding with it succeeded ("1"); message the directory's answer when
		/// it did not; mode the domain's functional level where the directory tells it, else empty.
		/// </summary>
		void GetDomainSecurity(string domain, out string srcRoot, out string password, out string checkPass, out string message, out string mode);

		/// <summary>
		/// Takes a snapshot (ADSnapshot's format) of a domain, named by its DN or DNS name, into
		/// dataFile, with its errors in errorFile.
		/// </summary>
		void SaveADDump(string domain, string dataFile, string errorFile);
	}
}
