using System;

namespace ADCRLib.Exchange2010
{
	/// <summary>Thrown when a mail server's configuration cannot be collected.</summary>
	[Serializable]
	public class CollectionException : Exception
	{
		public CollectionException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
