// Stand-in for the monitoring server's event channel (the writers the collection run reports its
// status, errors and changes to). Each writer appends what it is given, one line per event, to
// $SECURITY_STUBS_DIR/monitoring/<source>.log (default /tmp/security-stubs). A filter file
// (filtersPath/<name>, one object-class wildcard per line) names the changes not to write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EllaVanLib;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.GP;
using sessioninterfaces.ErrorProcessing;

namespace ADCRLib
{
	/// <summary>Event sources of the three reports on the monitoring server.</summary>
	public static class ResourceEx
	{
		public const string SCOM_ADCR = "Security Directory Changes";
		public const string SCOM_GPCR = "Security Group Policy Changes";
		public const string SCOM_ECR = "Security Mail Server Changes";
	}
}

namespace ADCRLib.EllaVanLog
{
	/// <summary>Writes the status of one report's collection (started, then the state its errors give).</summary>
	public interface ISCOMEventWriterWrapper
	{
		void LoadFilters(string filtersPath, string filterName);
		void WriteStartStatus();
		void SetCurrentStatus(List<EllaVanError> errors);
		void WriteCurrentStatus();
	}
}

namespace ADCRLib.EllaVanSCOMLog
{
	internal static class MonitoringLog
	{
		public static string Folder
		{
			get { return Stubs.StandInData.Folder("monitoring"); }
		}

		public static void Write(string source, string line)
		{
			Directory.CreateDirectory(Folder);
			File.AppendAllText(Path.Combine(Folder, source + ".log"), DateTime.Now.ToString("s") + "\t" + line.Replace(Environment.NewLine, " ") + Environment.NewLine);
		}

		public static List<string> ReadFilters(string filtersPath, string filterName)
		{
			List<string> filters = new List<string>();
			string file = Path.Combine(filtersPath ?? string.Empty, filterName ?? string.Empty);
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					if (line.Trim().Length > 0 && !line.Trim().StartsWith("#"))
						filters.Add(line.Trim());
				}
			}
			return filters;
		}

		public static bool IsFiltered(List<string> filters, string objectType)
		{
			foreach (string filter in filters)
			{
				if (AD_Utils.IsInWildcards(objectType ?? string.Empty, filter))
					return true;
			}
			return false;
		}
	}

	internal class SCOMEventWriterWrapper : ADCRLib.EllaVanLog.ISCOMEventWriterWrapper
	{
		private readonly string domainName;
		private readonly string source;
		private List<string> filters = new List<string>();
		private string status = "Success";

		public SCOMEventWriterWrapper(string domainName, string source)
		{
			this.domainName = domainName;
			this.source = source;
		}

		public void LoadFilters(string filtersPath, string filterName)
		{
			filters = MonitoringLog.ReadFilters(filtersPath, filterName);
		}

		public void WriteStartStatus()
		{
			MonitoringLog.Write(source, "status\t" + domainName + "\tStarted");
		}

		/// <summary>Error when any error is listed, Warning when only warnings are, else Success.</summary>
		public void SetCurrentStatus(List<EllaVanError> errors)
		{
			status = "Success";
			foreach (EllaVanError error in errors)
			{
				if (error.Type == ErrorTypes.Error)
				{
					status = "Error";
					break;
				}
				status = "Warning";
			}
		}

		public void WriteCurrentStatus()
		{
			MonitoringLog.Write(source, "status\t" + domainName + "\t" + status);
		}
	}

	public class SCOMEventWriterWrapperFactory
	{
		private readonly string domainName;

		public SCOMEventWriterWrapperFactory(string domainName, List<EllaVanError> errors)
		{
			this.domainName = domainName;
		}

		public ADCRLib.EllaVanLog.ISCOMEventWriterWrapper CreateEventWriter(string source)
		{
			return new SCOMEventWriterWrapper(domainName, source);
		}
	}

	public static class SCOMEventWriterCommon
	{
		/// <summary>Writes each error and warning of a report as an event of source.</summary>
		public static void WriteEvents(string filtersPath, string filterName, string domainName, List<EllaVanError> reportErrors, string source, List<EllaVanError> runErrors)
		{
			foreach (EllaVanError error in reportErrors)
				MonitoringLog.Write(source, error.Type + "\t" + domainName + "\t" + error.Message);
		}
	}

	/// <summary>Writes directory changes as events, one per changed value (or per object without details).</summary>
	public class ADCRSCOMEventLog
	{
		private List<string> filters = new List<string>();

		public void LoadFilters(string filtersPath, string filterName)
		{
			filters = MonitoringLog.ReadFilters(filtersPath, filterName);
		}

		public void WriteChangesToEventLog(ADChanges changes, string domainName, string source)
		{
			foreach (ADChangeElem change in changes.changes)
			{
				if (MonitoringLog.IsFiltered(filters, change.strObjectType))
					continue;
				string head = "change\t" + domainName + "\t" + change.ctChangeType + "\t" + change.strObjectType + "\t" + change.strObjectPath + "\t" + ADChanges.GetWhoChangedString(change.hWhoChanged, false);
				if (change.arrDetails.Count == 0)
					MonitoringLog.Write(source, head);
				foreach (ADChangeDetails detail in change.arrDetails)
					MonitoringLog.Write(source, head + "\t" + detail.strPropName + "\t" + detail.strOldVal + "\t" + detail.strNewVal);
			}
		}
	}

	/// <summary>Mail-server changes, written as the directory changes are.</summary>
	public class ECRSCOMEventLog : ADCRSCOMEventLog
	{
	}

	/// <summary>Writes group policy changes as events, one per changed policy.</summary>
	public class GPCRSCOMEventLog
	{
		private List<string> filters = new List<string>();

		public void LoadFilters(string filtersPath, string filterName)
		{
			filters = MonitoringLog.ReadFilters(filtersPath, filterName);
		}

		public void WriteChangesToEventLog(GPChanges changes, string domainName, string source)
		{
			foreach (GPChangeElem change in changes.changes)
			{
				if (MonitoringLog.IsFiltered(filters, change.strGPODisplayName))
					continue;
				MonitoringLog.Write(source, "change\t" + domainName + "\t" + change.ctChangeType + "\t" + change.strGPODisplayName + "\t" + change.strGPOGuid + "\t" + change.GetWhoChangedString());
			}
		}
	}
}
