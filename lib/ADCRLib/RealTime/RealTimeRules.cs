/*
 * Reads rule files of "key=value" lines, lists the rules not switched off, and mails each rule's
 * recipients the directory changes that match its object-type and property wildcards, as HTML.
 * GetEnabledRules gives the names that ProcessRules then reads again from the same folder, so a
 * rule is read twice per pass. Separately, MetadataManager keeps, per directory-sync root, the UTC
 * time each DN was last seen changed. It does this by reading the tab-separated file, updating it
 * and writing it back whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using EllaVanLib;
using EllaVanLib.DataBase.AD;

namespace ADCRLib.RealTime
{
	/// <summary>
	/// Real-time alert rules: one file "name.rule" per rule in the rule folder, lines "key=value":
	/// to (recipients, ';' separated), type (object-class wildcard), property (property wildcard,
	/// optional), enabled (false switches the rule off).
	/// </summary>
	public static class CheckRealTimeRules
	{
		public const string RuleExtension = ".rule";

		public static Dictionary<string, string> ReadRule(string file)
		{
			Dictionary<string, string> rule = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string line in File.ReadAllLines(file))
			{
				int equals = line.IndexOf('=');
				// Lines without '=' or with it first (empty key) are skipped, as are lines
				// starting with '#' after spaces; a repeated key keeps its last value, e.g. "to =
				// a@x;b@y" gives "to" → "a@x;b@y".
				if (equals > 0 && !line.TrimStart().StartsWith("#"))
					rule[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
			return rule;
		}

		/// <summary>The names (without extension) of the rules in folder that are not switched off, sorted.</summary>
		public static string[] GetEnabledRules(string folder)
		{
			List<string> names = new List<string>();
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*" + RuleExtension))
				{
					string enabled;
					// A rule without an "enabled" key counts as enabled; only "false", in any
					// letter case, switches it off.
					if (ReadRule(file).TryGetValue("enabled", out enabled) && string.Equals(enabled, "false", StringComparison.OrdinalIgnoreCase))
						continue;
					names.Add(Path.GetFileNameWithoutExtension(file));
				}
			}
			// The sort fixes the order in which ProcessRules mails the rules.
			names.Sort(StringComparer.OrdinalIgnoreCase);
			return names.ToArray();
		}
	}

	/// <summary>Mails, per enabled rule, the changes the rule matches to the rule's recipients.</summary>
	public class RulesMatchingManager
	{
		public void ProcessRules(ADChanges changes, string folder, string[] enabledRules, CTaskInfo taskInfo, string header, string footer)
		{
			foreach (string name in enabledRules)
			{
				Dictionary<string, string> rule = CheckRealTimeRules.ReadRule(Path.Combine(folder, name + CheckRealTimeRules.RuleExtension));
				string to;
				// A rule with no recipients is skipped before any change is looked at.
				if (!rule.TryGetValue("to", out to) || to.Length == 0)
					continue;
				string type;
				string property;
				rule.TryGetValue("type", out type);
				rule.TryGetValue("property", out property);
				StringBuilder body = new StringBuilder(header);
				int matched = 0;
				foreach (ADChangeElem change in changes.changes)
				{
					// A missing or empty type matches every object class.
					if (!string.IsNullOrEmpty(type) && !AD_Utils.IsInWildcards(change.strObjectType, type))
						continue;
					List<ADChangeDetails> details = new List<ADChangeDetails>();
					foreach (ADChangeDetails detail in change.arrDetails)
					{
						if (string.IsNullOrEmpty(property) || AD_Utils.IsInWildcards(detail.strPropName_Full, property))
							details.Add(detail);
					}
					// With a property wildcard, a change with no matching detail is left out;
					// without one, every change of a matching type counts, even one without
					// details, and all its details are listed.
					if (!string.IsNullOrEmpty(property) && details.Count == 0)
						continue;
					matched++;
					// Values are HTML-encoded because the body is sent as HTML; header and footer
					// go in as given.
					body.Append("<p>").Append(WebUtility.HtmlEncode(change.ctChangeType + " " + change.strObjectType + " " + change.strObjectPath)).Append("</p><ul>");
					foreach (ADChangeDetails detail in details)
						body.Append("<li>").Append(WebUtility.HtmlEncode(detail.strPropName + ": " + detail.strOldVal + " -> " + detail.strNewVal)).Append("</li>");
					body.Append("</ul>");
				}
				// No mail is sent for a rule that matched nothing.
				if (matched == 0)
					continue;
				body.Append(footer);
				using (MailMessage message = new MailMessage())
				{
					// Empty entries, as from a trailing ';', are dropped.
					foreach (string address in to.Split(';'))
					{
						if (address.Trim().Length > 0)
							message.To.Add(address.Trim());
					}
					message.Subject = name + " " + taskInfo.strDomainName;
					message.IsBodyHtml = true;
					message.Body = body.ToString();
					new MessageMailer().SendMail(taskInfo, message);
				}
			}
		}
	}
}

namespace ADCRLib.ActiveDirectoryMetadata
{
	using ADCRLib.RealTime;

	/// <summary>
	/// When each object was last seen changed by the real-time passes: realTimePath\metadata.root.txt,
	/// lines "DN&lt;TAB&gt;UTC time".
	/// </summary>
	public static class MetadataManager
	{
		public static Dictionary<string, DateTime> Read(string file)
		{
			Dictionary<string, DateTime> seen = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					string[] parts = line.Split('\t');
					DateTime time;
					// Lines not split into exactly two parts, or whose time does not parse, are
					// dropped silently; times are read as UTC.
					if (parts.Length == 2 && DateTime.TryParse(parts[1], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out time))
						seen[parts[0]] = time;
				}
			}
			return seen;
		}

		public static void UpdateAndSaveMetadata(string domainName, List<DirSyncChangesObject> changes, string realTimePath, string lastReportDumpName, string reportDumpName, DirSyncRoots root)
		{
			// The root goes into the name, so each root has its own file, e.g. metadata.root.txt;
			// FileFunctions.ClearUnnecessaryFiles leaves files starting with "metadata." in place.
			string file = Path.Combine(realTimePath, "metadata." + root + ".txt");
			Dictionary<string, DateTime> seen = Read(file);
			DateTime now = DateTime.UtcNow;
			foreach (DirSyncChangesObject change in changes)
				seen[change.DN] = now;
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, DateTime> item in seen)
				text.Append(item.Key).Append('\t').Append(item.Value.ToString("o")).AppendLine();
			Directory.CreateDirectory(realTimePath);
			// The whole file is rewritten; entries are only added or updated, never removed.
			File.WriteAllText(file, text.ToString());
		}
	}
}
