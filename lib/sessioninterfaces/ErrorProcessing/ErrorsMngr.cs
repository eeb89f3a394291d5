using System;
using System.Collections.Generic;
using System.IO;

namespace sessioninterfaces.ErrorProcessing
{
	/// <summary>Loads the errors that a collection run wrote to its error files.</summary>
	public class ErrorsMngr
	{
		private readonly IErrorStringParser parser;

		public ErrorsMngr(IErrorStringParser parser)
		{
			if (parser == null)
				throw new ArgumentNullException("parser");
			this.parser = parser;
		}

		/// <summary>
		/// The errors of the given files, in file and line order. Missing or unnamed files are
		/// skipped; a message met twice (also across files) is listed once.
		/// </summary>
		public List<EllaVanError> LoadErrorsFromFiles(string managedObject, string[] files)
		{
			List<EllaVanError> result = new List<EllaVanError>();
			HashSet<string> seen = new HashSet<string>();
			if (files == null)
				return result;
			foreach (string file in files)
			{
				if (string.IsNullOrEmpty(file) || !File.Exists(file))
					continue;
				foreach (string line in File.ReadAllLines(file))
				{
					EllaVanError error = parser.Parse(line, managedObject);
					if (error != null && seen.Add(error.Message))
						result.Add(error);
				}
			}
			return result;
		}
	}
}
