using System;
using sessioninterfaces;

namespace ADCRLib
{
	/// <summary>
	/// One collection session as the session history keeps it: what was collected (provider,
	/// domain), when, from which snapshot and error file, how it ended and with which errors.
	/// </summary>
	[Serializable]
	public class one_session
	{
		public DateTime DateTimeGenerated = DateTime.MinValue;
		public eSessionProvider Provider;
		public SessionStatus Status = SessionStatus.Success;
		public string ErrorText = string.Empty;
		/// <summary>Domain the session collected.</summary>
		public string ManagedObjectName = string.Empty;
		/// <summary>Computer that ran the collection.</summary>
		public string CollectorName = string.Empty;
		/// <summary>Account the collection ran under.</summary>
		public string CollectorAccount = string.Empty;
		/// <summary>Snapshot file the session produced; empty for a failed collection.</summary>
		public string DumpFile = string.Empty;
		public string ErrorFile = string.Empty;

		public one_session()
		{
		}
	}
}
