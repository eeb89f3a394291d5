using System;
using System.Collections.Generic;

namespace EllaVanLib.DataBase.GP
{
	/// <summary>
	/// One changed group of a GPO's settings ("Computer Configuration\Privilege Rights", the GPO's
	/// links…): how it changed, the column headers of its details and the changed settings.
	/// </summary>
	[Serializable]
	public class GPChangeContainer
	{
		public ChangeType ctChangeType = ChangeType.Modified;
		/// <summary>Where the settings stand in the GPO.</summary>
		public string Path = string.Empty;
		/// <summary>Headers of the value columns of the details.</summary>
		public List<string> Headers = new List<string>();
		public List<GPChangeDetails> arrGPChangeDetails = new List<GPChangeDetails>();

		public GPChangeContainer()
		{
		}

		public GPChangeContainer(string path, ChangeType changeType)
		{
			Path = path;
			ctChangeType = changeType;
		}
	}

	/// <summary>One changed setting: its name and its values before and after (one per value column).</summary>
	[Serializable]
	public class GPChangeDetails
	{
		public ChangeType ctChangeType = ChangeType.Modified;
		public string strName = string.Empty;
		public List<string> OldValue = new List<string>();
		public List<string> Value = new List<string>();

		public GPChangeDetails()
		{
		}

		public GPChangeDetails(string name, ChangeType changeType, string oldValue, string newValue)
		{
			strName = name;
			ctChangeType = changeType;
			OldValue.Add(oldValue ?? string.Empty);
			Value.Add(newValue ?? string.Empty);
		}
	}
}
