// Stand-in for the mail server's management shell and its admin audit log. The real shell is
// reached remotely on each mail server; here a folder answers for it:
//   <folder>/servers.xml          the servers of the forests (Get-ExchangeServer):
//                                 <Servers><Server Name="EX1" Fqdn="ex1.test.local" Domain="test.local" Forest="test.local" Version="14.3"/></Servers>
//   <folder>/audit/<SERVER>/*.xml the server's admin audit log, AALResult documents (any number of files)
// The folder is EcrPowerShell.StandInFolder: the appSetting "ExchangeShellFolder", else
// $SECURITY_STUBS_DIR/exchange (default /tmp/security-stubs/exchange), which stubs/start.sh fills
// from stubs/exchange-data.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using ADCRLib.Configurations.Exchange;

namespace ADCRLib.Exchange2010
{
	public class EcrPowerShell
	{
		private static string standInFolder;

		private readonly string serverName;

		public static string StandInFolder
		{
			get
			{
				if (standInFolder == null)
				{
					string configured = ConfigurationManager.AppSettings["ExchangeShellFolder"];
					standInFolder = !string.IsNullOrEmpty(configured) ? configured : Stubs.StandInData.Folder("exchange");
				}
				return standInFolder;
			}
			set { standInFolder = value; }
		}

		/// <summary>Opens a shell session on serverName; a server the configuration does not list cannot be reached.</summary>
		public EcrPowerShell(string serverName)
		{
			ThrowExceptionIfPowerShell2IsNotInstalled();
			this.serverName = serverName;
			if (!Directory.Exists(this.AuditFolder) && FindServer(this.serverName) == null)
			{
				throw new InvalidOperationException("The management shell on server " + serverName + " cannot be reached.");
			}
		}

		/// <summary>The shell counts as installed when the stand-in folder exists.</summary>
		public static bool PowerShell2IsInstalled()
		{
			return Directory.Exists(StandInFolder);
		}

		public static void ThrowExceptionIfPowerShell2IsNotInstalled()
		{
			if (!PowerShell2IsInstalled())
			{
				throw new InvalidOperationException("The mail server management shell is not installed (" + StandInFolder + " is missing).");
			}
		}

		private string AuditFolder
		{
			get { return Path.Combine(Path.Combine(StandInFolder, "audit"), this.serverName); }
		}

		/// <summary>
		/// Runs the audit-log search script: the newest param[0] events of this server's audit log,
		/// newest first, as AALResult XML.
		/// </summary>
		public string RunScriptFile(string scriptPath, string[] param)
		{
			Trace.TraceInformation("Stand-in shell on {0} runs {1}", this.serverName, scriptPath);
			int size = int.Parse(param[0], CultureInfo.InvariantCulture);
			AALResult log = new AALResult();
			if (Directory.Exists(this.AuditFolder))
			{
				foreach (string file in Directory.GetFiles(this.AuditFolder, "*.xml"))
				{
					log.Events.AddRange(AALResult.GetSearchResultsFromXmlFile(file).Events);
				}
			}
			log.Events.Sort(delegate(AALResult._Event a, AALResult._Event b)
			{
				return DateTime.Parse(b.RunDateUTC, CultureInfo.InvariantCulture).CompareTo(DateTime.Parse(a.RunDateUTC, CultureInfo.InvariantCulture));
			});
			if (log.Events.Count > size)
			{
				log.Events.RemoveRange(size, log.Events.Count - size);
			}
			return AALResult.SaveSearchResultsToXmlString(log);
		}

		/// <summary>The servers servers.xml lists for forestName.</summary>
		public static List<ServerCatalog> GetExchangeServers(string forestName)
		{
			List<ServerCatalog> servers = new List<ServerCatalog>();
			foreach (XmlElement node in ReadServers())
			{
				if (string.Compare(node.GetAttribute("Forest"), forestName, true) == 0)
				{
					servers.Add(ToCatalog(node));
				}
			}
			return servers;
		}

		private static ServerCatalog FindServer(string name)
		{
			foreach (XmlElement node in ReadServers())
			{
				if (string.Compare(node.GetAttribute("Name"), name, true) == 0)
				{
					return ToCatalog(node);
				}
			}
			return null;
		}

		private static List<XmlElement> ReadServers()
		{
			List<XmlElement> nodes = new List<XmlElement>();
			string file = Path.Combine(StandInFolder, "servers.xml");
			if (File.Exists(file))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				foreach (XmlElement node in doc.SelectNodes("/Servers/Server"))
				{
					nodes.Add(node);
				}
			}
			return nodes;
		}

		private static ServerCatalog ToCatalog(XmlElement node)
		{
			ServerCatalog server = new ServerCatalog();
			server.Name = node.GetAttribute("Name");
			server.NetBiosName = node.GetAttribute("Name");
			server.ServerFQDN = node.GetAttribute("Fqdn");
			server.Domain = node.GetAttribute("Domain");
			server.Version = node.GetAttribute("Version");
			return server;
		}
	}
}
