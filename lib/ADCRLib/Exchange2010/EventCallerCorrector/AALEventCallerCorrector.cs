using System;
using EllaVanLib;

namespace ADCRLib.Exchange2010.EventCallerCorrector
{
	/// <summary>
	/// Brings the canonical names the audit log writes for callers and modified objects into the
	/// object-path form of the directory changes, so both sides compare equal.
	/// </summary>
	public static class AALEventCallerCorrector
	{
		public static void CorrectCNs(AALResult result)
		{
			foreach (AALResult._Event ev in result.Events)
			{
				ev.Caller = AD_Utils.CNToObjectPath(ev.Caller.Trim());
				ev.ObjectModified = AD_Utils.CNToObjectPath(ev.ObjectModified.Trim());
			}
		}
	}
}
