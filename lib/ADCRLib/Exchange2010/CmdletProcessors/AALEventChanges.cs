using System;
using System.Collections.Generic;
using System.Globalization;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;

namespace ADCRLib.Exchange2010.CmdletProcessors
{
	/// <summary>Audit-log events as changes of the objects they name.</summary>
	public static class AALEventChanges
	{
		/// <summary>The event's run time (UTC); DateTime.MinValue when it does not read as a time.</summary>
		public static DateTime GetRunDate(AALResult._Event ev)
		{
			DateTime time;
			if (DateTime.TryParse(ev.RunDateUTC, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
				return time;
			return DateTime.MinValue;
		}

		/// <summary>The object class a cmdlet changes: its noun ("Set-Mailbox" gives "Mailbox").</summary>
		public static string GetObjectType(string cmdlet)
		{
			string name = cmdlet ?? string.Empty;
			int dash = name.IndexOf('-');
			return dash >= 0 ? name.Substring(dash + 1) : name;
		}

		/// <summary>
		/// The change one event made: a modification (New-: added, Remove-: deleted) of the object
		/// it names, by its caller on its server at its time, marked as read from the audit log;
		/// each changed property is a detail with old and new value, each parameter a parameter
		/// detail with its value.
		/// </summary>
		public static ADChangeElem ToChange(AALResult._Event ev)
		{
			ADChangeElem change = new ADChangeElem();
			change.strObjectPath = ev.ObjectModified;
			change.strObjectPath_New = ev.ObjectModified;
			change.strObjectType = GetObjectType(ev.Cmdlet);
			change.strObjectTypeInSchema = change.strObjectType;
			string verb = (ev.Cmdlet ?? string.Empty).Split('-')[0];
			change.ctChangeType = string.Equals(verb, "New", StringComparison.OrdinalIgnoreCase) ? ChangeType.Added
				: string.Equals(verb, "Remove", StringComparison.OrdinalIgnoreCase) ? ChangeType.Deleted : ChangeType.Modified;
			change.bIsExchangeAAL = true;
			change.bIsReferencedToAAL = true;
			change.when = GetRunDate(ev);
			SetAuthor(change.hWhoChanged, change.hWhereChanged, ev, change.when);
			foreach (AALResult._Event._ModifiedProperties._Property property in ev.ModifiedProperties.Properties)
			{
				ADChangeDetails detail = NewDetail(property.Name, property.OldValue, property.NewValue, change.when, ev);
				change.arrDetails.Add(detail);
			}
			foreach (AALResult._Event._CmdletParameters._Parameter parameter in ev.CmdletParameters.Parameters)
			{
				ADChangeDetails detail = NewDetail(parameter.Name, string.Empty, parameter.Value, change.when, ev);
				detail.bIsExchangeParameterAAL = true;
				change.arrDetails.Add(detail);
			}
			return change;
		}

		/// <summary>The changes of a list of events, counted.</summary>
		public static ADChanges ToChanges(List<AALResult._Event> events)
		{
			ADChanges changes = new ADChanges();
			if (events != null)
			{
				foreach (AALResult._Event ev in events)
					changes.changes.Add(ToChange(ev));
			}
			changes.Refresh();
			return changes;
		}

		/// <summary>Puts the event's caller (with its time) and server in the author tables.</summary>
		public static void SetAuthor(System.Collections.Hashtable who, System.Collections.Hashtable where, AALResult._Event ev, DateTime when)
		{
			if (string.IsNullOrEmpty(ev.Caller))
				return;
			who[ev.Caller] = when;
			if (!string.IsNullOrEmpty(ev.OriginatingServer))
				where[ev.Caller] = new List<string> { ev.OriginatingServer };
		}

		private static ADChangeDetails NewDetail(string name, string oldValue, string newValue, DateTime when, AALResult._Event ev)
		{
			ADChangeDetails detail = new ADChangeDetails();
			detail.strPropName = name;
			detail.strPropName_Full = name;
			detail.strOldVal = oldValue ?? string.Empty;
			detail.strNewVal = newValue ?? string.Empty;
			detail.bOldEmpty = detail.strOldVal.Length == 0;
			detail.bNewEmpty = detail.strNewVal.Length == 0;
			detail.bIsExchangeAAL = true;
			detail.when = when;
			SetAuthor(detail.hWhoChanged, detail.hWhereChanged, ev, when);
			return detail;
		}
	}
}
