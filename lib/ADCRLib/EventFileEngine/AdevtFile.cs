using System;

namespace ADCRLib.EventFileEngine
{
	/// <summary>
	/// One event file of a controller (UniqueName) in a folder: the range of event records it holds
	/// (first and last record number and time) and its size. Files sort by their first time, then
	/// by their first record number.
	/// </summary>
	public class AdevtFile : IComparable<AdevtFile>
	{
		public string UniqueName = string.Empty;
		public string FilePath = string.Empty;
		public string FileName = string.Empty;
		public long LongSize;
		public uint StartRN;
		public DateTime StartDT = DateTime.MinValue;
		public uint EndRN;
		public DateTime EndDT = DateTime.MinValue;

		/// <summary>Empties the record range and the size; name and folder stay.</summary>
		public void Clear()
		{
			LongSize = 0;
			StartRN = 0;
			EndRN = 0;
			StartDT = DateTime.MinValue;
			EndDT = DateTime.MinValue;
		}

		public int CompareTo(AdevtFile other)
		{
			if (other == null)
				return 1;
			int result = StartDT.CompareTo(other.StartDT);
			if (result == 0)
				result = StartRN.CompareTo(other.StartRN);
			return result;
		}
	}
}
