using System;

namespace EllaVanLib.DataBase.AD
{
	/// <summary>
	/// One attribute of an object as it was read (name as the directory spells it, value as text),
	/// kept in ADChangeElem.htRWObjProps under its name so that a removed object can be written back.
	/// </summary>
	[Serializable]
	public class ADProp
	{
		public string m_name = string.Empty;
		public string m_value = string.Empty;

		public ADProp(string name, string value)
		{
			m_name = name;
			m_value = value;
		}
	}
}
