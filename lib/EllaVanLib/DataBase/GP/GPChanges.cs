using System;
using System.Collections.Generic;

namespace EllaVanLib.DataBase.GP
{
	/// <summary>
	/// The group policy changes of one comparison: the changed policy objects and how many were
	/// added, modified and removed.
	/// </summary>
	[Serializable]
	public class GPChanges
	{
		public List<GPChangeElem> changes = new List<GPChangeElem>();
		public long added;
		public long modified;
		public long removed;

		public GPChanges()
		{
		}
	}
}
