using System;
using ADCRLib.ADUtils;
using ADCRLib.Exchange2010;
using EllaVanLib;
using ADUtils = ADCRLib.ADUtils;

/// <summary>
/// Returns true if ADsPath is not canonical
/// </summary>
internal sealed class CanonicalNameFilter : ADCRLib.Exchange2010.ICmdletFilter
{
	/// <summary>
	/// Returns true when the modified object's path is not canonical, so that record is dropped
	/// from the mailbox-change results.
	/// </summary>
	public bool Predicate(AALResult._Event aalEvent)
	{
		return !ADsPathDetector.IsCanonicalName(aalEvent.ObjectModified);
	}
}
