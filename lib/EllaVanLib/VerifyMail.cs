using System;
using System.Net;
using System.Net.Mail;

namespace EllaVanLib
{
	/// <summary>
	/// Sends a test mail to one address through the given SMTP server, the way the reports are
	/// sent: from the sender (a bare name gets the recipient's domain), optionally logged on and
	/// over SSL. The outcome is shown in a message box: that the mail went out, or why it did not.
	/// </summary>
	public static class VerifyMail
	{
		public static bool MailVerify(string address, string server, string port, string sender, string subject)
		{
			return Send(address, server, port, sender, subject, null, null, false, false);
		}

		public static bool MailVerify(string address, string server, string port, string sender, string subject, bool useSsl)
		{
			return Send(address, server, port, sender, subject, null, null, useSsl, false);
		}

		public static bool MailVerify(string address, string server, string port, string sender, string subject, bool useSsl, bool useSslImplicit)
		{
			return Send(address, server, port, sender, subject, null, null, useSsl, useSslImplicit);
		}

		public static bool MailVerify(string address, string server, string port, string sender, string subject, string userName, string password)
		{
			return Send(address, server, port, sender, subject, userName, password, false, false);
		}

		public static bool MailVerify(string address, string server, string port, string sender, string subject, string userName, string password, bool useSsl)
		{
			return Send(address, server, port, sender, subject, userName, password, useSsl, false);
		}

		public static bool MailVerify(string address, string server, string port, string sender, string subject, string userName, string password, bool useSsl, bool useSslImplicit)
		{
			return Send(address, server, port, sender, subject, userName, password, useSsl, useSslImplicit);
		}

		/// <summary>The sender's address: a bare name takes the domain of the recipient's address.</summary>
		public static string GetSenderAddress(string sender, string recipient)
		{
			sender = (sender ?? string.Empty).Trim();
			if (sender.Length == 0 || sender.IndexOf('@') >= 0)
				return sender;
			int at = (recipient ?? string.Empty).IndexOf('@');
			return at < 0 ? sender : sender + recipient.Substring(at);
		}

		private static bool Send(string address, string server, string port, string sender, string subject, string userName, string password, bool useSsl, bool useSslImplicit)
		{
			try
			{
				SendMail(address, server, port, sender, subject, userName, password, useSsl, useSslImplicit);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Test mail to {0} failed: {1}", address, ex);
				string reason = ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message;
				System.Windows.Forms.MessageBox.Show(string.Format(MessageText.GetStr_TestMailFailed(), address, reason), MessageText.GetStr_Mes_Error(),
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return false;
			}
			System.Windows.Forms.MessageBox.Show(string.Format(MessageText.GetStr_TestMailSent(), address), MessageText.GetStr_Mes_Title(),
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
			return true;
		}

		/// <summary>Sends the test mail; throws when it cannot.</summary>
		public static void SendMail(string address, string server, string port, string sender, string subject, string userName, string password, bool useSsl, bool useSslImplicit)
		{
			// System.Net.Mail speaks STARTTLS only; a server that wants SSL from the first byte
			// (implicit SSL) cannot be reached with it.
			if (useSsl && useSslImplicit)
				throw new NotSupportedException(MessageText.GetStr_ImplicitSslNotSupported());
			string from = GetSenderAddress(sender, address);
			using (MailMessage message = new MailMessage(from.Length > 0 ? from : address.Trim(), address.Trim()))
			using (SmtpClient client = new SmtpClient(server.Trim(), int.Parse(port)))
			{
				message.Subject = subject;
				message.Body = string.Format(MessageText.GetStr_TestMailBody(), subject, server, port, DateTime.Now);
				client.EnableSsl = useSsl;
				client.DeliveryMethod = SmtpDeliveryMethod.Network;
				if (!string.IsNullOrEmpty(userName))
					client.Credentials = new NetworkCredential(userName, password);
				client.Send(message);
			}
		}
	}
}
