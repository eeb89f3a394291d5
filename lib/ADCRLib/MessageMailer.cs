using System;
using System.Net;
using System.Net.Mail;

namespace ADCRLib
{
	/// <summary>Sends a prepared report message through the task's SMTP server.</summary>
	public class MessageMailer
	{
		/// <summary>Subkey (under the program's registry key, RegistryMethods) of the report mail settings.</summary>
		public const string SettingsKey = "Reports";
		/// <summary>DWORD value: non-zero selects the custom report subjects.</summary>
		public const string CustomSubjectValue = "CustomSubject";

		public MessageMailer()
		{
		}

		/// <summary>
		/// True when the custom report subjects are switched on in the registry (a non-zero
		/// CustomSubject value); false when the key or value is missing.
		/// </summary>
		public static bool CheckReportSubjectRegistrySettings()
		{
			int value;
			return int.TryParse(EllaVanRegistry.RegistryMethods.GetRegistryKey(string.Empty, SettingsKey, CustomSubjectValue), out value) && value != 0;
		}

		/// <summary>
		/// The task's sender address: strSmtpUser, with "@" and the domain added to a bare name.
		/// </summary>
		public static string GetSenderAddress(CTaskInfo taskInfo)
		{
			string sender = taskInfo.strSmtpUser ?? string.Empty;
			if (sender.Length > 0 && sender.IndexOf('@') < 0)
				sender = sender + "@" + taskInfo.strDomainName;
			return sender;
		}

		/// <summary>
		/// Sends message from the task's sender through the task's SMTP server and port, logging on
		/// with the task's account only when it asks for authentication. Failures throw.
		/// </summary>
		public void SendMail(CTaskInfo taskInfo, MailMessage message)
		{
			if (string.IsNullOrEmpty(taskInfo.strSmtpServer))
				throw new InvalidOperationException("No SMTP server is set for the task.");
			message.From = new MailAddress(GetSenderAddress(taskInfo));
			using (SmtpClient client = new SmtpClient(taskInfo.strSmtpServer, taskInfo.nSmtpPort))
			{
				client.DeliveryMethod = SmtpDeliveryMethod.Network;
				client.EnableSsl = taskInfo.bUseSSL;
				if (taskInfo.bUseAuth)
					client.Credentials = new NetworkCredential(taskInfo.strUserName, taskInfo.strUserPassword);
				else
					client.UseDefaultCredentials = false;
				client.Send(message);
			}
		}
	}
}
