using System;

namespace sessioninterfaces.ErrorProcessing
{
	public enum ErrorTypes
	{
		Warning,
		Error
	}

	/// <summary>
	/// One error or warning of a collection run, for the managed object (domain) it concerns.
	/// Its type may be changed after loading (a stored error takes the type of the run's own).
	/// </summary>
	[Serializable]
	public class EllaVanError
	{
		public ErrorTypes Type;
		public string Message = string.Empty;
		public string ManagedObject = string.Empty;

		public EllaVanError()
		{
		}

		public EllaVanError(ErrorTypes type, string message, string managedObject)
		{
			Type = type;
			Message = message ?? string.Empty;
			ManagedObject = managedObject ?? string.Empty;
		}

		public override string ToString()
		{
			return Type.ToString() + ": " + Message;
		}
	}

	/// <summary>Turns one line of an error file into an error, or null for a line that holds none.</summary>
	public interface IErrorStringParser
	{
		EllaVanError Parse(string line, string managedObject);
	}

	/// <summary>
	/// Reads the lines of a directory collection's error file: each non-blank line is one error;
	/// a line starting with "Warning" (any case, as a trailing "Warning:" tag is written) is a
	/// warning, with the tag cut off.
	/// </summary>
	public class ADErrorStringParser : IErrorStringParser
	{
		public const string WarningTag = "Warning:";

		public EllaVanError Parse(string line, string managedObject)
		{
			if (line == null)
				return null;
			string text = line.Trim();
			if (text.Length == 0)
				return null;
			if (text.StartsWith(WarningTag, StringComparison.OrdinalIgnoreCase))
				return new EllaVanError(ErrorTypes.Warning, text.Substring(WarningTag.Length).Trim(), managedObject);
			return new EllaVanError(ErrorTypes.Error, text, managedObject);
		}
	}
}
