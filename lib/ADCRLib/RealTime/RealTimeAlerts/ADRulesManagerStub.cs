using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace ADCRLib.RealTime.RealTimeAlerts
{
	/// <summary>The real-time alert rules of a task's folder.</summary>
	public static class ADRulesManagerStub
	{
		public const string RulesFileName = "AlertRules.xml";

		/// <summary>
		/// Puts the default rule (alert on every directory change, mailed to the recipients) into
		/// the task's rule folder; rules already there are left as they are.
		/// </summary>
		public static void CopyDefaultRules(string taskFolder, ArrayList recipients)
		{
			Directory.CreateDirectory(taskFolder);
			string file = Path.Combine(taskFolder, RulesFileName);
			if (File.Exists(file))
				return;
			XmlDocument rules = new XmlDocument();
			XmlElement root = rules.CreateElement("Rules");
			rules.AppendChild(root);
			XmlElement rule = rules.CreateElement("Rule");
			rule.SetAttribute("Name", "All changes");
			rule.SetAttribute("Enabled", "true");
			rule.SetAttribute("ChangeTypes", "Added,Deleted,Modified");
			root.AppendChild(rule);
			foreach (object recipient in recipients)
			{
				XmlElement mail = rules.CreateElement("Recipient");
				mail.InnerText = recipient.ToString();
				rule.AppendChild(mail);
			}
			rules.Save(file);
		}
	}
}
