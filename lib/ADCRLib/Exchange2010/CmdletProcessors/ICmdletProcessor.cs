namespace ADCRLib.Exchange2010.CmdletProcessors
{
	/// <summary>Handles the audit events of one kind of cmdlet (or of one domain's events).</summary>
	public interface ICmdletProcessor
	{
		/// <summary>The changes the events made (AALEventChanges.ToChanges).</summary>
		EllaVanLib.DataBase.AD.ADChanges ToADChanges(System.Collections.Generic.List<AALResult._Event> events);
	}
}
