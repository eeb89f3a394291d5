using System;
using System.Collections;
using EllaVanLib.DataBase.AD;

namespace ADCRLib
{
	public static class ProcessChangesMethods
	{
		/// <summary>
		/// Lifts the authors of the details to their change: every account (with its time) and
		/// server a detail names is added to the change's who and where tables, a later time
		/// replacing an earlier one, and the change's time becomes the latest detail time when
		/// that is later.
		/// </summary>
		public static void UpdateADChangesWhoFromDetails(ADChanges changes)
		{
			if (changes == null || changes.changes == null)
				return;
			foreach (ADChangeElem change in changes.changes)
			{
				if (change.arrDetails == null)
					continue;
				foreach (ADChangeDetails detail in change.arrDetails)
				{
					if (detail.hWhoChanged != null)
					{
						foreach (DictionaryEntry who in detail.hWhoChanged)
						{
							object have = change.hWhoChanged[who.Key];
							if (have == null || (have is DateTime && who.Value is DateTime && (DateTime)who.Value > (DateTime)have))
								change.hWhoChanged[who.Key] = who.Value;
						}
					}
					if (detail.hWhereChanged != null)
					{
						foreach (DictionaryEntry where in detail.hWhereChanged)
						{
							if (!change.hWhereChanged.ContainsKey(where.Key))
								change.hWhereChanged[where.Key] = where.Value;
						}
					}
					if (detail.when > change.when)
						change.when = detail.when;
				}
			}
		}
	}
}
