using System;
using System.Collections.Generic;
using System.Diagnostics;
using ADCRLib;
using ADCRLib.EventFileEngine;
using ADCRLib.Exchange2010;
using ADCRLib.Exchange2010.CmdletProcessors;
using static ADCRLib.Exchange2010.AALResult;

/// <summary>
/// The mail server's audit-log events of a task's collected audit-log files
/// (ExchangeSnapshotManager.GetFilesInDateRange) that were run in a period.
/// </summary>
internal sealed class EventQueryProvider
{
	private readonly CTaskInfo taskInfo;

	public EventQueryProvider(CTaskInfo taskInfo)
	{
		this.taskInfo = taskInfo;
	}

	/// <summary>The successful events of the period, for matching with changes.</summary>
	public List<_Event> GetSucceededEvents(DateTime from, DateTime to, List<EllaVanFileByServer> servers)
	{
		return GetEvents(from, to, servers, true);
	}

	/// <summary>All events of the period, failed ones too, for the cmdlet table of the report.</summary>
	public List<_Event> GetAllEvents(DateTime from, DateTime to)
	{
		return GetEvents(from, to, null, false);
	}

	/// <summary>
	/// The events run between from and to (UTC, inclusive) in the files of the period; with
	/// servers, only the files newer than those they note. onlySucceeded leaves out failed runs.
	/// A file that cannot be read is traced and skipped.
	/// </summary>
	public List<_Event> GetEvents(DateTime from, DateTime to, List<EllaVanFileByServer> servers, bool onlySucceeded)
	{
		List<_Event> events = new List<_Event>();
		from = ToUtc(from);
		to = ToUtc(to);
		List<string> files;
		try
		{
			files = ExchangeSnapshotManager.GetFilesInDateRange(taskInfo, from, to, servers, false);
		}
		catch (Exception e)
		{
			Trace.TraceWarning("No audit-log files for {0}: {1}", taskInfo.strDomainName, e.Message);
			return events;
		}
		foreach (string file in files)
		{
			try
			{
				foreach (_Event ev in AALResult.GetSearchResultsFromXmlFile(file).Events)
				{
					DateTime run = AALEventChanges.GetRunDate(ev);
					if (run < from || run > to || (onlySucceeded && !ev.Succeeded))
						continue;
					events.Add(ev);
				}
			}
			catch (Exception e)
			{
				Trace.TraceWarning("Audit-log file {0} not read: {1}", file, e.Message);
			}
		}
		return events;
	}

	private static DateTime ToUtc(DateTime time)
	{
		return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
	}
}

/// <summary>
/// Keeps the events on objects of one domain: a DN whose dc= parts are the domain's, or a
/// canonical name starting with the domain's name.
/// </summary>
internal sealed class DomainEventFilter : ICmdletFilter
{
	private readonly string domainName;

	public DomainEventFilter(string domainName)
	{
		this.domainName = (domainName ?? string.Empty).ToLowerInvariant();
	}

	public bool Predicate(_Event ev)
	{
		string name = (ev.ObjectModified ?? string.Empty).Trim();
		if (name.IndexOf('=') > 0)
		{
			List<string> dcs = new List<string>();
			foreach (string part in name.Split(','))
			{
				string[] pair = part.Split(new char[] { '=' }, 2);
				if (pair.Length == 2 && string.Equals(pair[0].Trim(), "dc", StringComparison.OrdinalIgnoreCase))
					dcs.Add(pair[1].Trim());
			}
			return string.Equals(string.Join(".", dcs.ToArray()), domainName, StringComparison.OrdinalIgnoreCase);
		}
		return name.ToLowerInvariant().StartsWith(domainName + "/", StringComparison.Ordinal);
	}
}

/// <summary>
/// Keeps the events on the mail servers' own configuration: objects named by their plain name
/// (servers, connectors, organisation settings) or lying in the configuration naming context.
/// </summary>
internal sealed class ServerFilter : ICmdletFilter
{
	private readonly string domainName;

	public ServerFilter(string domainName)
	{
		this.domainName = domainName;
	}

	public bool Predicate(_Event ev)
	{
		string name = (ev.ObjectModified ?? string.Empty).Trim();
		if (name.Length == 0)
			return false;
		if (name.IndexOf('=') > 0)
			return name.ToLowerInvariant().IndexOf("cn=configuration,", StringComparison.Ordinal) >= 0;
		return name.IndexOf('/') < 0;
	}
}
