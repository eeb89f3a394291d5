using System;
using System.Collections;

namespace EllaVanLib.DataBase.AD
{
	/// <summary>
	/// Orders the details of a change by when they were changed, earliest first (an unknown time,
	/// DateTime.MinValue, comes first), then by who changed them, so the details of one author and
	/// moment stand together.
	/// </summary>
	public class DetailsComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			ADChangeDetails a = (ADChangeDetails)x;
			ADChangeDetails b = (ADChangeDetails)y;
			int result = a.when.CompareTo(b.when);
			if (result == 0)
				result = string.CompareOrdinal(ADChanges.GetWhoChangedString(a.hWhoChanged, false), ADChanges.GetWhoChangedString(b.hWhoChanged, false));
			return result;
		}
	}
}
