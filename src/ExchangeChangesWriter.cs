using System;
using System.Collections.Generic;
using ADCRLib;
using ADCRLib.Exchange2010.CmdletProcessors;
using EllaVanLib;
using EllaVanLib.DataBase.AD;
using static ADCRLib.Exchange2010.AALResult;

/// <summary>Writes the mail server's audit-log events into the directory changes they explain.</summary>
internal static class ExchangeChangesWriter
{
	/// <summary>
	/// Each event names the object it changed (DN or canonical name). A change of that object
	/// without author gets the event's caller, server and time, and is marked as explained by the
	/// audit log. With addUnmatched an event that explains no change becomes a change of its own,
	/// marked as read from the audit log (so it is reported with the mail-server changes).
	/// </summary>
	public static void WriteEvents(ADChanges changes, List<_Event> events, CTaskInfo taskInfo, bool addUnmatched)
	{
		if (changes == null || events == null)
			return;
		foreach (_Event ev in events)
		{
			ADChangeElem match = null;
			foreach (ADChangeElem change in changes.changes)
			{
				if (NamesObject(ev.ObjectModified, change.strObjectPath) || NamesObject(ev.ObjectModified, change.strObjectPath_New))
				{
					match = change;
					break;
				}
			}
			if (match == null)
			{
				if (addUnmatched)
					changes.changes.Add(AALEventChanges.ToChange(ev));
				continue;
			}
			match.bIsReferencedToAAL = true;
			if (match.hWhoChanged.Count == 0)
			{
				DateTime when = AALEventChanges.GetRunDate(ev);
				AALEventChanges.SetAuthor(match.hWhoChanged, match.hWhereChanged, ev, when);
				if (match.when == DateTime.MinValue)
					match.when = when;
			}
		}
		changes.Refresh();
	}

	private static bool NamesObject(string eventObject, string dn)
	{
		if (string.IsNullOrEmpty(eventObject) || string.IsNullOrEmpty(dn))
			return false;
		if (string.Equals(eventObject, dn, StringComparison.OrdinalIgnoreCase))
			return true;
		if (eventObject.IndexOf('/') < 0)
			return false;
		try
		{
			return string.Equals(eventObject, AD_Utils.DNToObjectPathLikeCrackNames(dn), StringComparison.OrdinalIgnoreCase);
		}
		catch (Exception)
		{
			return false;
		}
	}
}
