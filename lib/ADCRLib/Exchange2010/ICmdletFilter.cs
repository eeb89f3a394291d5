namespace ADCRLib.Exchange2010
{
	/// <summary>
	/// A rule that decides whether an audit-log event is kept (true) or dropped (false).
	/// </summary>
	public interface ICmdletFilter
	{
		bool Predicate(AALResult._Event ev);
	}
}
