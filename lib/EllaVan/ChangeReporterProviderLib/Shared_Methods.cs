using System;
using System.Diagnostics;
using System.Windows.Forms;
using EllaVanLib.TaskScheduler;
using sessioninterfaces;

namespace EllaVan.ChangeReporterProviderLib
{
	/// <summary>Runs a provider's collection now.</summary>
	public static class Shared_Methods
	{
		/// <summary>
		/// Starts the provider's scheduled task now. 0: the run started; 1: no task is set up yet
		/// (the task must be saved first); 2: the run could not start. Both failures are shown.
		/// </summary>
		public static int Run_NCRM(eSessionProvider provider)
		{
			Task task = new ScheduledTasks().OpenTask(CScheduledTaskMaster.GetJobName());
			if (task == null)
			{
				MessageBox.Show(MessageText.GetStr_NoTaskToRun(), MessageText.GetStr_Mes_Title(), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return 1;
			}
			try
			{
				Trace.TraceInformation("Run now ({0}): {1}", sessioninterfaces.Shared_Methods.GetProviderProductCode(provider), task.Name);
				task.Run();
				return 0;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Run now failed: {0}", ex);
				MessageBox.Show(string.Format(MessageText.GetStr_RunFailed(), ex.Message), MessageText.GetStr_Mes_Error(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 2;
			}
		}

		/// <summary>
		/// The account that the domain's collection task runs under (the task named
		/// Program.TaskNameFormat for the domain); empty when the domain has no task.
		/// </summary>
		public static string GetTaskAdmin(string domain)
		{
			if (string.IsNullOrEmpty(domain))
				return string.Empty;
			string name = string.Format(Program.TaskNameFormat, sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(domain));
			Task task = new ScheduledTasks().OpenTask(name);
			return task == null ? string.Empty : task.AccountName;
		}
	}
}
