using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using sessioninterfaces.ErrorProcessing;

namespace ADCRLib.Reporting
{
	/// <summary>
	/// One mailed report of a collection run: the HTML the report generator built (Content) and
	/// the errors and warnings gathered during the run, which ToString puts into the body.
	/// </summary>
	public class HtmlReport
	{
		/// <summary>Closing of the report body (MessageText.bkt()); errors go in front of it.</summary>
		private static readonly string BodyEnd = MessageText.bkt();

		public string Content = string.Empty;
		public List<EllaVanError> Errors = new List<EllaVanError>();
		/// <summary>The database error of the run, shown ahead of the other errors; null for none.</summary>
		public EllaVanError DataBaseError;

		/// <summary>
		/// The report body: Content with a list of the errors (database error first, each message
		/// once, errors before warnings) placed before the body's closing, or after Content when it
		/// has none. With no content and no errors it is empty, so the mailer writes its own notice.
		/// </summary>
		public override string ToString()
		{
			string errors = FormatErrors();
			string content = Content ?? string.Empty;
			if (errors.Length == 0)
				return content;
			if (content.Length == 0)
				return errors;
			int end = content.LastIndexOf(BodyEnd, StringComparison.Ordinal);
			if (end < 0 || end + BodyEnd.Length != content.Length)
				return content + errors;
			return content.Substring(0, end) + errors + BodyEnd;
		}

		private string FormatErrors()
		{
			List<EllaVanError> ordered = new List<EllaVanError>();
			HashSet<string> seen = new HashSet<string>();
			if (DataBaseError != null && seen.Add(DataBaseError.Message))
				ordered.Add(DataBaseError);
			foreach (ErrorTypes type in new ErrorTypes[] { ErrorTypes.Error, ErrorTypes.Warning })
			{
				foreach (EllaVanError error in Errors)
				{
					if (error != null && error.Type == type && !string.IsNullOrEmpty(error.Message) && seen.Add(error.Message))
						ordered.Add(error);
				}
			}
			if (ordered.Count == 0)
				return string.Empty;
			StringBuilder html = new StringBuilder();
			html.Append("<table class=\"errors\">");
			foreach (EllaVanError error in ordered)
			{
				html.Append("<tr><td>").Append(error.Type.ToString()).Append("</td><td>");
				html.Append(WebUtility.HtmlEncode(error.Message)).Append("</td></tr>");
			}
			html.Append("</table>");
			return html.ToString();
		}
	}
}
