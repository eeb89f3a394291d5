// Stand-in for the report server that delivers report subscriptions. Instead of asking the
// server to deliver, it writes what it is given to a delivery log next to the subscription file:
// one block per subscriber line of that file (a line is a recipient address; blank lines and
// lines starting with '#' are skipped). No subscription file means nothing to deliver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ADCRLib;
using sessioninterfaces;

namespace EllaVan.ChangeReporterProviderLib
{
	public static class SubscriptionUtils
	{
		/// <summary>The delivery log of a subscription file.</summary>
		public static string GetDeliveryLogPath(string subscriptionFilePath)
		{
			return subscriptionFilePath + ".deliveries.log";
		}

		/// <summary>
		/// Delivers every subscription of parameters.SubscriptionFilePath through the mail settings.
		/// results lists the logs holding failed deliveries (here: the delivery log, when a
		/// subscriber address is not a mail address); it is empty when all went well.
		/// </summary>
		public static void SendSubscription(CTaskInfo.SMTPSettings settings, SubscriptionMailParameters parameters, out string[] results)
		{
			List<string> failedLogs = new List<string>();
			results = failedLogs.ToArray();
			if (string.IsNullOrEmpty(parameters.SubscriptionFilePath) || !File.Exists(parameters.SubscriptionFilePath))
				return;
			string log = GetDeliveryLogPath(parameters.SubscriptionFilePath);
			StringBuilder text = new StringBuilder();
			foreach (string raw in File.ReadAllLines(parameters.SubscriptionFilePath))
			{
				string recipient = raw.Trim();
				if (recipient.Length == 0 || recipient.StartsWith("#"))
					continue;
				bool valid = recipient.IndexOf('@') > 0;
				text.AppendLine(DateTime.Now.ToString("s") + "\t" + parameters.Provider + "\t" + parameters.ManagedObjectName + "\t" + recipient + "\t" + (valid ? "delivered" : "failed: not a mail address"));
				text.AppendLine("\tproduct: " + parameters.ProductName + "; sender: " + parameters.Sender + "; server: " + settings.Server + ":" + settings.Port);
				text.AppendLine("\theader: " + parameters.Header);
				text.AppendLine("\tfooter: " + parameters.Footer);
				if (!valid && !failedLogs.Contains(log))
					failedLogs.Add(log);
			}
			File.AppendAllText(log, text.ToString());
			results = failedLogs.ToArray();
		}
	}
}
