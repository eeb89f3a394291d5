/*
 * Returns a new list of the events that cmdletFilter.Predicate accepts, in their original order,
 * leaving the passed list unchanged.
 */
using System;
using System.Collections.Generic;
using ADCRLib.Exchange2010;
using static ADCRLib.Exchange2010.AALResult;

internal sealed class TaskFilter
{
	public static List<_Event> FilterEvents( List<_Event> events, ICmdletFilter cmdletFilter )
	{
		List<_Event> list = new List<_Event>( events );
		list.RemoveAll(
			delegate( _Event ev )
			{
				return !cmdletFilter.Predicate( ev );
			}
			);
		return list;
	}
}
