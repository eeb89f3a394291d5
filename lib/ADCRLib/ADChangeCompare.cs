using System;
using System.Collections;
using System.Collections.Generic;
using EllaVanLib.DataBase.AD;

namespace ADCRLib
{
	/// <summary>
	/// Orders directory changes for the report: by object class, then object path (both ignoring
	/// case), then kind of change (added, deleted, modified, ... as ChangeType orders them).
	/// </summary>
	public class ADChangeCompare : IComparer
	{
		public int Compare(object x, object y)
		{
			ADChangeElem a = x as ADChangeElem;
			ADChangeElem b = y as ADChangeElem;
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			int result = string.Compare(a.strObjectType, b.strObjectType, StringComparison.OrdinalIgnoreCase);
			if (result == 0)
				result = string.Compare(a.strObjectPath, b.strObjectPath, StringComparison.OrdinalIgnoreCase);
			if (result == 0)
				result = a.ctChangeType.CompareTo(b.ctChangeType);
			return result;
		}

		/// <summary>
		/// Joins the entries that report the same change of the same object twice (as several
		/// change files may): same object (GUID when both have one, else path ignoring case) and
		/// kind. The first entry stays and takes the other's authors, servers and the details it
		/// lacks (same property, old and new value); the counts are refreshed.
		/// </summary>
		public void FilterDuplicateChanges(ADChanges changes)
		{
			if (changes == null || changes.changes == null)
				return;
			for (int i = 0; i < changes.changes.Count; i++)
			{
				ADChangeElem kept = (ADChangeElem)changes.changes[i];
				for (int j = changes.changes.Count - 1; j > i; j--)
				{
					ADChangeElem other = (ADChangeElem)changes.changes[j];
					if (!IsSameChange(kept, other))
						continue;
					MergeInto(kept, other);
					changes.changes.RemoveAt(j);
				}
			}
			changes.Refresh();
		}

		private static bool IsSameChange(ADChangeElem a, ADChangeElem b)
		{
			if (a.ctChangeType != b.ctChangeType)
				return false;
			if (!string.IsNullOrEmpty(a.strObjectGuid) && !string.IsNullOrEmpty(b.strObjectGuid))
				return string.Equals(a.strObjectGuid, b.strObjectGuid, StringComparison.OrdinalIgnoreCase);
			return string.Equals(a.strObjectPath, b.strObjectPath, StringComparison.OrdinalIgnoreCase);
		}

		private static void MergeInto(ADChangeElem kept, ADChangeElem other)
		{
			foreach (DictionaryEntry who in other.hWhoChanged)
			{
				if (!kept.hWhoChanged.ContainsKey(who.Key))
					kept.hWhoChanged[who.Key] = who.Value;
			}
			foreach (DictionaryEntry where in other.hWhereChanged)
			{
				if (!kept.hWhereChanged.ContainsKey(where.Key))
					kept.hWhereChanged[where.Key] = where.Value;
			}
			if (other.when > kept.when)
				kept.when = other.when;
			foreach (ADChangeDetails detail in other.arrDetails)
			{
				bool known = false;
				foreach (ADChangeDetails have in kept.arrDetails)
				{
					if (string.Equals(have.strPropName_Full, detail.strPropName_Full, StringComparison.OrdinalIgnoreCase) &&
						have.strOldVal == detail.strOldVal && have.strNewVal == detail.strNewVal)
					{
						known = true;
						break;
					}
				}
				if (!known)
					kept.arrDetails.Add(detail);
			}
		}
	}

	/// <summary>
	/// Orders the mail-server changes for their report: by object path (the organisation's
	/// hierarchy), then object class, then time of change, then kind.
	/// </summary>
	public class ECRChangeCompare : IComparer
	{
		public int Compare(object x, object y)
		{
			ADChangeElem a = x as ADChangeElem;
			ADChangeElem b = y as ADChangeElem;
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			int result = string.Compare(a.strObjectPath, b.strObjectPath, StringComparison.OrdinalIgnoreCase);
			if (result == 0)
				result = string.Compare(a.strObjectType, b.strObjectType, StringComparison.OrdinalIgnoreCase);
			if (result == 0)
				result = a.when.CompareTo(b.when);
			if (result == 0)
				result = a.ctChangeType.CompareTo(b.ctChangeType);
			return result;
		}
	}

	/// <summary>Orders a change's details by shown property name, ignoring case, then by full name.</summary>
	public class ECRDetailCompare : IComparer
	{
		public int Compare(object x, object y)
		{
			ADChangeDetails a = x as ADChangeDetails;
			ADChangeDetails b = y as ADChangeDetails;
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			int result = string.Compare(a.strPropName, b.strPropName, StringComparison.OrdinalIgnoreCase);
			if (result == 0)
				result = string.Compare(a.strPropName_Full, b.strPropName_Full, StringComparison.OrdinalIgnoreCase);
			return result;
		}
	}
}
