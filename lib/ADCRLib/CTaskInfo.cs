using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace ADCRLib
{
	/// <summary>
	/// The stored reporting task: the domain to watch, where its snapshots go, how and to whom the
	/// reports are mailed, what is collected and when the scheduled run reports. It is kept as XML
	/// (public members, parameterless constructor); the error texts of a run are not stored.
	/// </summary>
	[Serializable]
	public class CTaskInfo
	{
		/// <summary>The mail settings of a task, as the subscription mails take them.</summary>
		[Serializable]
		public class SMTPSettings
		{
			public string Server = string.Empty;
			public int Port = 25;
		}

		/// <summary>Domain whose changes are reported.</summary>
		public string strDomainName = string.Empty;
		/// <summary>
		/// Folder of the snapshots, ending with the month placeholder (MessageText.GetStr_MonthString())
		/// that the configuration dialog appends.
		/// </summary>
		public string strSavePath = string.Empty;

		public string strSmtpServer = string.Empty;
		public int nSmtpPort = 25;
		/// <summary>Sender of the report mails; a bare name gets "@" and the domain added.</summary>
		public string strSmtpUser = string.Empty;
		/// <summary>The SMTP server is logged on to with strUserName / strUserPassword.</summary>
		public bool bUseAuth;
		public string strUserName = string.Empty;
		public string strUserPassword = string.Empty;
		public bool bUseSSL;
		public bool bUseSSLImplicit;

		/// <summary>Recipients of the directory, group policy and mail-server reports.</summary>
		[XmlArrayItem(typeof(string))]
		public ArrayList lstAdminAddrs = new ArrayList();
		[XmlArrayItem(typeof(string))]
		public ArrayList lstPolicyAdminAddrs = new ArrayList();
		[XmlArrayItem(typeof(string))]
		public ArrayList lstExchangeAdminAddrs = new ArrayList();

		/// <summary>The scheduled task runs the collection.</summary>
		public bool bTaskScheduled;
		/// <summary>Time of day of the scheduled report, in minutes after midnight (90 is 01:30).</summary>
		public double dReportingTime;

		/// <summary>Snapshots are kept iMonthsToSave months (31 days each) instead of the last few.</summary>
		public bool bSaveHistory;
		public int iMonthsToSave = 3;
		/// <summary>Audit logs are collected through agents on the controllers.</summary>
		public bool bUseAgents;

		public bool bCollectGP;
		public bool bCollectExchange;
		public bool bCollectConfiguration;
		public bool bCollectSchema;

		/// <summary>Changes and errors are also written to the monitoring server, per report kind.</summary>
		public bool bSCOMIntegrationADCR;
		public bool bSCOMIntegrationGPCR;
		public bool bSCOMIntegrationECR;

		/// <summary>The program's windows stay on top.</summary>
		public bool bTopmost;
		/// <summary>The task was made by the full edition.</summary>
		public bool mbFullVersion;

		/// <summary>Errors of the current run, per report kind; shown in the mails, not stored.</summary>
		[XmlIgnore]
		public string strError = string.Empty;
		[XmlIgnore]
		public string strErrorGP = string.Empty;
		[XmlIgnore]
		public string strErrorEcr = string.Empty;

		/// <summary>A new task: the machine's domain, the default snapshot folder, SMTP port 25.</summary>
		public CTaskInfo()
		{
			try
			{
				strDomainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName ?? string.Empty;
			}
			catch (Exception)
			{
				strDomainName = string.Empty;
			}
			// A machine outside any domain reports "(none)" on Linux; that is no domain name.
			if (strDomainName == "(none)")
				strDomainName = string.Empty;
		}

		/// <summary>
		/// The snapshot folder in use: strSavePath, or the default folder while none is set.
		/// Setting it sets strSavePath, so both names reach the one stored value.
		/// </summary>
		[XmlIgnore]
		public string StrCurrentSavePath
		{
			get { return string.IsNullOrEmpty(strSavePath) ? GetDefaultRepositoryPath(mbFullVersion) : strSavePath; }
			set { strSavePath = value; }
		}

		/// <summary>
		/// Default snapshot folder, in the same form as strSavePath (ending with the month
		/// placeholder): under the machine's common application data for the full edition, whose
		/// scheduled run may use another account, and under the user's local application data for
		/// the free edition.
		/// </summary>
		public static string GetDefaultRepositoryPath(bool bFullVersion)
		{
			string root = Environment.GetFolderPath(bFullVersion ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData);
			return Path.Combine(Path.Combine(root, MessageText.ProductCaption()), MessageText.GetStr_MonthString());
		}

		/// <summary>The task's mail settings.</summary>
		public SMTPSettings GetSMTPSettings()
		{
			SMTPSettings settings = new SMTPSettings();
			settings.Server = strSmtpServer;
			settings.Port = nSmtpPort;
			return settings;
		}
	}
}
