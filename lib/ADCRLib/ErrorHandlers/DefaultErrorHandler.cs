using System;
using System.Collections.Generic;
using System.IO;

namespace ADCRLib.ErrorHandlers
{
	/// <summary>
	/// Which audit-log collection errors are kept: not empty, and each message once per run (a
	/// server that fails fails the same way for every file).
	/// </summary>
	public class AALErrorFilter
	{
		private readonly HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

		public bool Accept(string message)
		{
			return !string.IsNullOrEmpty(message) && message.Trim().Length > 0 && seen.Add(message.Trim());
		}
	}

	/// <summary>Appends the errors its filter accepts, one a line, to an error file.</summary>
	public class DefaultErrorHandler : IErrorHandler<string>
	{
		private readonly string errorFile;
		private readonly AALErrorFilter filter;

		public DefaultErrorHandler(string errorFile, AALErrorFilter filter)
		{
			this.errorFile = errorFile;
			this.filter = filter ?? new AALErrorFilter();
		}

		public void LogError(string error)
		{
			if (!filter.Accept(error))
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(errorFile)));
			File.AppendAllText(errorFile, error.Replace(Environment.NewLine, " ").Trim() + Environment.NewLine);
		}
	}
}
