using System;
using ADCRLib;
using ADCRLib.RealTime;
using EllaVanLib.DataBase.AD;

/// <summary>Drops held-back real-time changes that the kept snapshots already cover.</summary>
internal static class ChangeCleaner
{
	/// <summary>
	/// Removes from the domain's pocket (changes held back for a later pass) those with a known
	/// time before the older of the two kept snapshots; returns how many went. The pocket file is
	/// rewritten only when something went.
	/// </summary>
	public static int DropCoveredPocketChanges(CTaskInfo taskInfo, DateTime lastIncrementalSnap, DateTime lastBaseSnap)
	{
		DateTime limit = lastBaseSnap != DateTime.MinValue && (lastIncrementalSnap == DateTime.MinValue || lastBaseSnap < lastIncrementalSnap) ? lastBaseSnap : lastIncrementalSnap;
		if (limit == DateTime.MinValue)
			return 0;
		string realTimePath = FileFunctions.GetRealTimeDataPath(ADSnapshot.GetDataPath(taskInfo.strSavePath, taskInfo.strDomainName));
		string pocketFile = System.IO.Path.Combine(realTimePath, ADCRLib.RealTime.RepeatProcessing.ChangesPocketManager.PocketFileName);
		ADChanges pocket = ChangesMerger.ReadChangesFile(pocketFile);
		if (pocket == null)
			return 0;
		int removed = 0;
		for (int i = pocket.changes.Count - 1; i >= 0; i--)
		{
			ADChangeElem change = (ADChangeElem)pocket.changes[i];
			if (change.when != DateTime.MinValue && change.when.ToUniversalTime() < limit.ToUniversalTime())
			{
				pocket.changes.RemoveAt(i);
				removed++;
			}
		}
		if (removed > 0)
		{
			pocket.Refresh();
			ChangesMerger.WriteChangesFile(pocketFile, pocket);
		}
		return removed;
	}
}
