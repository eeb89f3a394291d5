using System;
using System.IO;
using EllaVanLib.DataBase.AD;

namespace ADCRLib
{
	/// <summary>Prepares changes read from report dumps for a report between two snapshots.</summary>
	public class ChangeMergeHelper
	{
		/// <summary>
		/// Keeps the changes of the report's period: when both snapshot names give a time, a change
		/// whose time is known and lies outside [older, newer] is dropped; then the entries that
		/// report one change twice are joined (ADChangeCompare.FilterDuplicateChanges). The
		/// counts are refreshed.
		/// </summary>
		public void PrepareChanges(ADChanges changes, CTaskInfo taskInfo, string oldSnapshot, string newSnapshot)
		{
			if (changes == null || changes.changes == null)
				return;
			DateTime from;
			DateTime to;
			if (ADSnapshot.TryParseFileName(Path.GetFileName(oldSnapshot ?? string.Empty), out from) &&
				ADSnapshot.TryParseFileName(Path.GetFileName(newSnapshot ?? string.Empty), out to))
			{
				if (from > to)
				{
					DateTime swap = from;
					from = to;
					to = swap;
				}
				for (int i = changes.changes.Count - 1; i >= 0; i--)
				{
					ADChangeElem change = (ADChangeElem)changes.changes[i];
					if (change.when == DateTime.MinValue)
						continue;
					DateTime when = ToUtc(change.when);
					if (when < ToUtc(from) || when > ToUtc(to))
						changes.changes.RemoveAt(i);
				}
			}
			new ADChangeCompare().FilterDuplicateChanges(changes);
		}

		private static DateTime ToUtc(DateTime time)
		{
			return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
		}
	}
}
