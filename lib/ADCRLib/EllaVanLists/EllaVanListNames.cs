using System.Collections.Generic;

namespace ADCRLib.EllaVanLists
{
	/// <summary>The lists a user may edit to tune the reports.</summary>
	public enum UserListNames
	{
		/// <summary>Mail servers and objects the mail-server collection leaves out.</summary>
		OmitExchangeList
	}

	/// <summary>File names of the user lists.</summary>
	public static class EllaVanListNames
	{
		public static readonly Dictionary<UserListNames, string> ListName = new Dictionary<UserListNames, string>
		{
			{ UserListNames.OmitExchangeList, "omitexchangelist.txt" }
		};
	}
}
