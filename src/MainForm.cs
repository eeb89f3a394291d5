/*
 * Builds the configuration dialog for scheduled Active Directory change collection. The
 * constructor copies a CTaskInfo into the controls. BtnOK_Click validates the input, writes it
 * back into that same object and registers a scheduled task using credentials from a
 * CredentialForm. A named mutex is taken before any control is created, so a second instance shows
 * an error and exits. SetControlsEnabled ties most controls to the schedule checkbox, and
 * DisableHistoryOptions sets a flag that keeps the history and agent controls off. Run Now reuses
 * the OK path without closing, then starts a collection. Many features branch on
 * Program.IsFullVersion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Globalization;

using EllaVanLib;
using EllaVanLib.EndConfigurationHelpInfo;
using EllaVanLib.Controls;
using EllaVanLib.TaskScheduler;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using ADCRLib.Configurations.Exchange;
using ADCRLib.LDAPOperations;
using ADCRLib.RealTime.RealTimeAlerts;
using ADCRLib.EllaVanRegistry;
using ADCRLib.EllaVanRegistry.RegistryClasses;
using EllaVan.NMCSynchronizationClass;
using sessioninterfaces;
using sessioninterfaces.Common;

#pragma warning disable 0436

public sealed class MainForm : Form
{
	#region UI elements	

	private Button m_btnOK;
	private Button m_btnCancel;
	private CheckBox m_chkTaskScheduled;
	private Label lblSaveTo;
	private TextBox m_tbSMTPServer;
	private TextBox m_tbADDomain;
	private TextBox m_tbSavePath;
	private Label lblSavePath;
	private Label lblEmailTo;
	private Label label4;
	private Label lblSaveTo2;
	private SmtpPortTextBox cbSMTPPort;
	private EllaVanLib.HLine m_Hline;
	private Label lblMail;
	private Label lblSMTPPort;
	private Label lblWarnAddSnap;
	private PictureBox m_picIcon;
	private Button btnWebConsolePath;
	private LinkLabel linkLabelHrefForum;
	private Label lblConfDomain;
	private CheckBox chkMonthsToSave;
	private CNumericTextBox tbMonthsToSave;
	private Label lblWrixECP;
	private LinkLabel linkLabelHrefTechSupport;
	private Label lblPortComment;
	private Label label2;
	private Button btnSendTest;
	private Button btnDB_Conn;
	private Label lblDB_Conn;
	private Label lblEmailTo_policy;
	private CheckBox chkUseAgents;
	private Button btnHelp;
	private Label lblEmailTo_prm;
	private CheckBox cbGroupPolicyReport;
	private CheckBox cbExchangeReport;
	private Button btnRunNow;
	private Label lblWrixECS;
	private Button btnInstallAgentsOptions;
	private Label lblSafety;
	private HelpIcon ctrlHelpIcon;
	private EllaVanLib.MailTextBox m_tbAdminEmail;
	private EllaVanLib.MailTextBox txtPolicy;
	private EllaVanLib.MailTextBox txtExchange;
	private EllaVanLib.MailTextBox txtSmtpUser;

	#endregion

	#region Form fierlds

	/// <summary>
	/// Once true, it stays true for the life of the form. SetControlsEnabled then calls
	/// DisableHistoryOptions instead of re-enabling the history, agent and database controls.
	/// </summary>
	private bool bHistoryOptionsDisabled = false;
	/// <summary>
	/// Read at the end of BtnOK_Click. btnRunNow_Click clears it around its call to BtnOK_Click so
	/// that saving does not close the form.
	/// </summary>
	private bool bCloseAfterSave = true;

	/// <summary>
	/// Held for the lifetime of the form. While it exists, a later start of the program finds the
	/// name through Mutex.OpenExisting and exits.
	/// </summary>
	private Mutex m_adcrMutex = null;

	List<string> mDomainsList;
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// The shared settings object. The constructor reads from it and BtnOK_Click writes every field
	/// back into it before scheduling. The options, test-mail and database helpers also read it.
	/// </summary>
	CTaskInfo m_TaskInfo;

	/// <summary>
	/// The command-line separator followed by a space. It is used both to join recipient lists for
	/// display and, character by character, to split them again in SplitAddresses.
	/// </summary>
	public static string AddressSeparator = string.Concat(CmdLineParser.SEPARATOR, " ");
	private static string sAdcrMutexName = "ADCR_Configuration_Mutex";

	#endregion

	#region Constructors

	/// <summary>
	/// The mutex is taken before InitializeComponent, so a duplicate instance exits before any
	/// window is built.
	/// </summary>
	public MainForm(CTaskInfo taskInfo)
	{
		CreateMutex();
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();

		// Adds an item to the window's system menu. WndProc recognises it by
		// EllaVanLib.About.MenuId and shows the about box.
		EllaVanLib.About.AppendSystemMenu(this.Handle.ToInt32());

		this.ctrlHelpIcon.ToolTipText = MessageText.GetStr_Hint_FNClick();

		this.AcceptButton		= this.m_btnOK;
		this.CancelButton		= this.m_btnCancel;

		m_TaskInfo				= taskInfo;
		mDomainsList			= new List<string>();
		mDomainsList.Add(this.m_TaskInfo.strDomainName);

		m_chkTaskScheduled.Checked			= m_TaskInfo.bTaskScheduled;

		m_tbADDomain.Text			= m_TaskInfo.strDomainName;

		// The stored path ends with the month folder that BtnOK_Click appends with Path.Combine,
		// and that folder is cut off here for display. With a stored path of Base\M, where M is
		// the month string, the box shows Base\. Without the month string, only trailing
		// backslashes are removed.
		if(this.m_TaskInfo.StrCurrentSavePath.LastIndexOf(MessageText.GetStr_MonthString()) < 0)
			m_tbSavePath.Text			= m_TaskInfo.StrCurrentSavePath.TrimEnd(new char[] {'\\'});
		else
			m_tbSavePath.Text			= m_TaskInfo.StrCurrentSavePath.Substring(0, m_TaskInfo.StrCurrentSavePath.LastIndexOf(MessageText.GetStr_MonthString()));

		m_tbSMTPServer.Text				= m_TaskInfo.strSmtpServer;
		txtSmtpUser.Text				= m_TaskInfo.strSmtpUser;
		cbSMTPPort.Text					= m_TaskInfo.nSmtpPort.ToString();
		
		// History, agent and retention values are loaded only in the full version. In the other
		// version the designer defaults stay, and the forum, support and assistance links remain
		// visible.
		if (Program.IsFullVersion)
		{
			this.chkMonthsToSave.Checked        = m_TaskInfo.bSaveHistory;
			chkUseAgents.Checked                = m_TaskInfo.bUseAgents;
			tbMonthsToSave.Text                 = m_TaskInfo.iMonthsToSave.ToString();

			linkLabelHrefForum.Visible          = false;
			linkLabelHrefTechSupport.Visible    = false;
			lblPortComment.Visible              = false;
		}

		// Recipient lists are joined with the same separator that SplitAddresses splits on, so
		// loading and saving the same text gives back the same list.
		string[] adminEmails = (string[])m_TaskInfo.lstAdminAddrs.ToArray(typeof(string));
		m_tbAdminEmail.Text = string.Join(AddressSeparator, adminEmails);
		string[] policyEmails = (string[])m_TaskInfo.lstPolicyAdminAddrs.ToArray(typeof(string));
		txtPolicy.Text = string.Join(AddressSeparator, policyEmails);
		txtExchange.Text = string.Join(AddressSeparator, (string[])m_TaskInfo.lstExchangeAdminAddrs.ToArray(typeof(string)));
		
		// Each recipient box may be empty on its own. Test_Form_Save only rejects the case where
		// all three are empty.
		m_tbAdminEmail.CheckForEmpty = false; 
		txtPolicy.CheckForEmpty = false; 
		txtExchange.CheckForEmpty = false;

		cbExchangeReport.Checked = m_TaskInfo.bCollectExchange;
		cbGroupPolicyReport.Checked = m_TaskInfo.bCollectGP;

		// Must run after the report checkboxes are loaded, because the policy and Exchange boxes
		// are enabled only when their checkbox is set.
		this.SetControlsEnabled(m_chkTaskScheduled.Checked);

		m_Hline.TabStop = false;

		TopMost = m_TaskInfo.bTopmost;

		this.m_picIcon.Image = MessageText.GetHelpIconImage().ToBitmap();
	}		
	#endregion

	#region Mutex
	/// <summary>
	/// If OpenExisting succeeds, another instance owns the name, so this one reports the error and
	/// exits with code 0. If it throws, the mutex is created with initial ownership and then waited
	/// on again by the same thread, which returns at once.
	/// </summary>
	private void CreateMutex()
	{
		try
		{
			m_adcrMutex = Mutex.OpenExisting(sAdcrMutexName);

			MessageBox.Show(MessageText.GetStr_Already_running(),
				MessageText.GetStr_Mes_Caption(),
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);

			Trace.TraceWarning(MessageText.GetStr_Already_running());
			System.Environment.Exit(0);
		}
		catch 
		{
			m_adcrMutex = new Mutex(true, sAdcrMutexName);
			m_adcrMutex.WaitOne();
		}
	}
	#endregion

	#region SetControlsEnabled
	/// <summary>
	/// Flips the enabled state of nearly every input to match the schedule checkbox. The policy and
	/// Exchange recipient boxes also require their report checkbox to be set.
	/// </summary>
	protected void SetControlsEnabled(bool enabled)
	{
		label2.Enabled = enabled;
		btnWebConsolePath.Enabled = enabled;
		btnSendTest.Enabled = enabled;
		btnInstallAgentsOptions.Enabled = enabled;
		lblMail.Enabled = enabled;
		lblConfDomain.Enabled = enabled;
		lblEmailTo_policy.Enabled = enabled;
		label4.Enabled = enabled;
		m_tbADDomain.Enabled = enabled;
		lblSaveTo.Enabled = enabled;
		lblSavePath.Enabled = enabled;
		m_tbSavePath.Enabled = enabled;
		lblSMTPPort.Enabled = enabled;
		lblEmailTo.Enabled = enabled;
		m_tbSMTPServer.Enabled = enabled;
		lblSaveTo2.Enabled = enabled;
		cbSMTPPort.Enabled = enabled;
		txtSmtpUser.Enabled = enabled;
		m_tbAdminEmail.Enabled = enabled;
		lblEmailTo_prm.Enabled = enabled;
		cbExchangeReport.Enabled = enabled;
		cbGroupPolicyReport.Enabled = enabled;
		lblSafety.Enabled = enabled;
		lblWrixECS.Enabled = enabled;

		btnSendTest.Enabled = enabled;
		btnRunNow.Enabled = enabled;

		this.txtPolicy.Enabled = (enabled && cbGroupPolicyReport.Checked);
		this.txtExchange.Enabled = (enabled && cbExchangeReport.Checked);

		// DisableHistoryOptions is called each time rather than once, so that turning the schedule
		// back on cannot re-enable the retention, agent and database controls.
		if (this.bHistoryOptionsDisabled)
		{
			this.DisableHistoryOptions();
		}
		else 
		{
			chkMonthsToSave.Enabled = enabled;
			tbMonthsToSave.Enabled = enabled;
			// The retention count box is usable only when the form is enabled and the keep-history
			// box is checked. If either is false, it ends up disabled even though it was set to
			// enabled just above.
			if (chkMonthsToSave.Checked && enabled)
				tbMonthsToSave.Enabled = true;
			else
				tbMonthsToSave.Enabled = false;
			lblWrixECP.Enabled = enabled;
			chkUseAgents.Enabled = enabled;
			lblDB_Conn.Enabled = enabled;
			btnDB_Conn.Enabled = enabled;
		}
	}
	#endregion

	#region DisableHistoryOptions

	/// <summary>
	/// Sets bHistoryOptionsDisabled, so later calls to SetControlsEnabled keep these controls disabled.
	/// </summary>
	public void DisableHistoryOptions()
	{
		bHistoryOptionsDisabled = true;
		chkMonthsToSave.Enabled = false;
		tbMonthsToSave.Enabled = false;
		lblWrixECP.Enabled = false;
		chkUseAgents.Enabled = false;
		lblDB_Conn.Enabled = false;
		btnDB_Conn.Enabled = false;
	}

	#endregion

	/// <summary>
	/// Wired to the schedule checkbox, so every check or uncheck re-applies SetControlsEnabled.
	/// </summary>
	private void m_chkTaskScheduled_CheckedChanged(object sender, EventArgs e)
	{
		SetControlsEnabled(m_chkTaskScheduled.Checked);
	}

	private void m_btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	#region Test_Form_Save
	/// <summary>
	/// Runs only when scheduling is enabled. The first failing check shows its message and moves
	/// focus to its box. Only after all checks pass is the save folder created, and a failure to
	/// create it also returns false.
	/// </summary>
	private bool Test_Form_Save()
	{
		bool ret		= false;
		string help_str = string.Empty;

		// Splitting on invalid file-name characters yields one piece when none are present. If
		// that single piece is empty, the domain is empty. If there is more than one piece, an
		// invalid character was found. Both cases fail with the same message.
		string[] err_chars = m_tbADDomain.Text.Trim().Split(System.IO.Path.GetInvalidFileNameChars());
		if (err_chars.Length == 1)
		{
			if (err_chars[0].Length == 0)
			{
				Display_TestFailInfo(MessageText.GetStr_UpgradeNcrGotInvalevConfigFile());
				return false;
			}
		}
		else
		{
			Display_TestFailInfo(MessageText.GetStr_UpgradeNcrGotInvalevConfigFile());
			return false;
		}

		if(m_tbADDomain.Text.Length == 0)
		{
			Display_TestFailInfo(MessageText.GetStr_FN_No_Collector_Name());
			m_tbADDomain.Focus();
		}
		else if(m_tbSMTPServer.Text.Length == 0 || cbSMTPPort.Text.Length == 0)
		{
			Display_TestFailInfo(MessageText.GetStr_FN_IncompliteEMail());
			if(m_tbSMTPServer.Text.Length == 0)
				m_tbSMTPServer.Focus();
			if(cbSMTPPort.Text.Length == 0)
				cbSMTPPort.Focus();
		}
		else if(m_tbAdminEmail.Text.Length == 0 && txtPolicy.Text.Length == 0 && txtExchange.Text.Length == 0)
		{
			Display_TestFailInfo(MessageText.GetStr_FN_IncompliteEMail_Recipients());
			m_tbAdminEmail.Focus();
		}
		// save path control  
		else if (m_tbSavePath.Text.Length == 0)
		{
			Display_TestFailInfo(MessageText.GetStr_FN_Save_Location_Is_Absent());
			m_tbSavePath.Focus();
		}
		//Get invalid path characters from task's save path
		else if (!AD_Utils.ChechForInvalidPathChars(m_tbSavePath.Text, true, false, string.Empty, ref help_str))
		{
			m_tbSavePath.Focus();
		}
		else if (this.chkMonthsToSave.Checked && this.tbMonthsToSave.Text.Length == 0)
		{
			Display_TestFailInfo(MessageText.MessageFroMonthsToSave());
			this.tbMonthsToSave.Focus();
		}
		else
		{
			ret = true;
		}

		try 
		{
			// Creating a folder that already exists succeeds, so a valid existing path passes. Any
			// exception, such as a denied or unreachable location, is treated as no access.
			if (ret)
				System.IO.Directory.CreateDirectory(m_tbSavePath.Text);
		}
		catch 
		{
			ret = false;
			Display_TestFailInfo(MessageText.GetStr_ADSS_No_Access());
			m_tbSavePath.Focus();
			m_tbSavePath.SelectAll();
		}

		return ret;
	}
	#endregion

	#region Display_TestFailInfo
	private void Display_TestFailInfo(string message)
	{
		MessageBox.Show(this, message, MessageText.GetStr_Mes_Title(), MessageBoxButtons.OK, MessageBoxIcon.Error);
	}
	#endregion

	#region ShowAfterSaveInfo
	/// <summary>
	/// Shows the next-steps help when the registry flag allows it. Otherwise it shows a message
	/// containing the first collection time.
	/// </summary>
	void ShowAfterSaveInfo ()
	{
		if (ShouldShowNextSteps())
		{
			this.ShowNextStepsDialog(EllaVanLib.TaskScheduler.CScheduledTaskMaster.GetJobName());
		}				
		else
		{
			// dReportingTime is added as minutes to midnight of an arbitrary base date, and only
			// the clock time is printed. For example, 90 minutes gives 01:30 in the invariant
			// short time format.
			DateTime dt = DateTime.MinValue;
			dt = dt.AddYears(100);

			DateTime reportingTime = dt.AddMinutes(this.m_TaskInfo.dReportingTime);

			string scheduleTimeNew = reportingTime.ToString("t", CultureInfo.InvariantCulture); 
			MessageBox.Show(string.Format(MessageText.GetStr_Msg_FirstCollecting(), scheduleTimeNew),
				MessageText.GetStr_Mes_Title(), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
	#endregion

	#region WriteDoNotShowFlag

	/// <summary>
	/// Writes 1 when the dialog should be shown again and 0 when it should not.
	/// ShouldShowNextSteps reads this value back and treats anything other than 0 as show.
	/// </summary>
	private void WriteDoNotShowFlag(bool DisplayDialogEveryTime)
	{
		WriteRegistryValue(ADChangeReporterKeys.ShowNextStepsDialogName, (DisplayDialogEveryTime ? 1 : 0));
	}

	#endregion

	#region ShowNextStepsDialog

	/// <summary>
	/// Fills the help-dialog data, shows it modally and then stores the user's "do not show"
	/// choice. When the dialog is hidden, ShouldShowNextSteps returns false next time.
	/// </summary>
	private void ShowNextStepsDialog(string taskName)
	{
		HelpDialogInfo dialogInfo = new HelpDialogInfo();

		dialogInfo.DialogType = HelpDialogType.NCRMNextStep;
		dialogInfo.IsModalDialogBox = true;
		dialogInfo.MainIcon = this.Icon;
		dialogInfo.Title = this.Text;
		
		if (this.m_TaskInfo.bTaskScheduled)
		{
			// Only the hour of the same minute offset is passed on. For example, 150 minutes gives
			// 2.
			DateTime reportingTime = DateTime.MinValue;	

			reportingTime = reportingTime.AddYears(100);
			reportingTime = reportingTime.AddMinutes(this.m_TaskInfo.dReportingTime);
			dialogInfo.DialogResources.HoursBeforeReport = reportingTime.Hour;
		}

		dialogInfo.DialogResources.PlatformName   = "AD";
		dialogInfo.DialogResources.SampleChanges  = "'Domain Naming Policy' setting of '[Default Domain Policy]' has changed";
		dialogInfo.DialogResources.TaskName       = taskName;

		dialogInfo.DialogResources.FirstEmail     = MessageText.GetSampleEmail();
		dialogInfo.DialogResources.TaskScheduler  = MessageText.GetSampleTaskScheduler();

		EndConfigurationHelpDialog FormHelpInfo = new EndConfigurationHelpDialog(dialogInfo);

		FormHelpInfo.ShowHelpDialog();

		// The flag is inverted. Ticking "do not show" writes 0, and ShouldShowNextSteps treats 0
		// as hidden.
		WriteDoNotShowFlag(!FormHelpInfo.IsDoNotShowSelected);
	}

	#endregion

	#region ShouldShowNextSteps

	/// <summary>
	/// A new ADChangeReporterKeys instance reads the value at call time. Any value other than 0
	/// means the dialog is shown.
	/// </summary>
	bool ShouldShowNextSteps()
	{
		ADCRLib.EllaVanRegistry.RegistryClasses.ADChangeReporterKeys keys = new ADChangeReporterKeys();

		return keys.ShowNextStepsDialog != 0;
	}

	#endregion

	#region WriteRegistryValue

	/// <summary>
	/// Null keys or values are skipped. The value is stored as its ToString text. Any exception
	/// from the registry write is swallowed, so a failed write leaves no trace.
	/// </summary>
	private static void WriteRegistryValue(string key, object val)
	{
		if (key == null || val == null)
			return;

		try
		{
			RegistryMethods.SetRegistryKey(string.Empty, string.Empty, key, val.ToString());
		}
		catch (Exception)
		{
		}
	}

	#endregion

	#region BtnOK_Click

	/// <summary>
	/// The order matters. Inputs are validated, the task info is updated, the tombstone and audit
	/// checks run, and credentials are requested. Then the old task is renamed if the domain
	/// changed, and the scheduled task is written. Any exception ends in the outer catch, which
	/// traces it and shows it without closing the form.
	/// </summary>
	private void BtnOK_Click(object sender, EventArgs e)
	{
		string strDomainCName;

		// Returns if any control that causes validation fails its Validating handler.
		if (!this.ValidateChildren())
			return;

		try
		{
			txtSmtpUser.Text = txtSmtpUser.Text.Trim();

			// int.Parse throws on non-numeric text, which lands in the outer catch. A negative
			// port such as -25 is rewritten as 25 before it is stored again below.
			int port = int.Parse(this.cbSMTPPort.Text);

			if (port < 0)
				this.cbSMTPPort.Text = (-port).ToString();

			// When scheduling is off, the form checks are skipped, and the values are still saved
			// and passed to the scheduler as unscheduled.
			if (this.m_chkTaskScheduled.Checked && !Test_Form_Save())
				return;

			m_TaskInfo.bTaskScheduled = m_chkTaskScheduled.Checked;

			m_TaskInfo.strDomainName = m_tbADDomain.Text;
			m_tbSavePath.Text = m_tbSavePath.Text.TrimEnd(new char[] { '\\' });
			m_TaskInfo.strSavePath = System.IO.Path.Combine(m_tbSavePath.Text, MessageText.GetStr_MonthString());

			// SplitAddresses reverses the constructor's join, so display followed by save keeps
			// the same recipients.
			m_TaskInfo.lstAdminAddrs = SplitAddresses(m_tbAdminEmail.Text);
			m_TaskInfo.lstPolicyAdminAddrs = SplitAddresses(txtPolicy.Text);
			m_TaskInfo.lstExchangeAdminAddrs = SplitAddresses(txtExchange.Text);

			m_TaskInfo.strSmtpServer = m_tbSMTPServer.Text;
			m_TaskInfo.nSmtpPort = int.Parse(cbSMTPPort.Text);
			m_TaskInfo.strSmtpUser = txtSmtpUser.Text;

			m_TaskInfo.bCollectExchange = cbExchangeReport.Checked;
			m_TaskInfo.bCollectGP = cbGroupPolicyReport.Checked;

			if (Program.IsFullVersion)
			{
				m_TaskInfo.bSaveHistory = chkMonthsToSave.Checked;
				m_TaskInfo.bUseAgents = chkUseAgents.Checked;
				m_TaskInfo.iMonthsToSave = System.Convert.ToInt32(tbMonthsToSave.Text);
			}

			if (Program.IsFullVersion && m_TaskInfo.bSaveHistory)
			{
				ADChangeApplier applier = new ADChangeApplier(this.m_TaskInfo, null);
				// Months are turned into days at 31 per month. For example, 6 months needs 186
				// days of tombstone lifetime. A lifetime of -1, meaning no value was read, or any
				// shorter lifetime leads to a yes/no warning.
				Int32 daysToKeep = m_TaskInfo.iMonthsToSave * 31;

				strDomainCName = EllaVanLib.ADChangeSecure.GetRootDomainCName(this.m_TaskInfo.strDomainName);
				int tombstoneLifetime = applier.GetTombstoneLifeTime(strDomainCName);
				if (tombstoneLifetime == -1 || tombstoneLifetime < daysToKeep)
				{

					string errorMes;
					if (tombstoneLifetime == -1)
					{
						errorMes = string.Format(MessageText.GetStrJobHistoryNoData(), daysToKeep);
					}
					else
					{
						errorMes = string.Format(MessageText.GetStrJobHistoryOther(), tombstoneLifetime, daysToKeep);
					}

					DialogResult result = MessageBox.Show(errorMes,
					MessageText.GetStr_Warning_Title(),
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning);

					if (result == DialogResult.Yes)
					{
						try
						{
							// Only on Yes is the lifetime raised to the requested days. A failure
							// is shown and traced, and saving continues.
							applier.SetTombstoneLifeTime(daysToKeep, strDomainCName);
						}
						catch (Exception ex)
						{
							string error = string.Format(MessageText.GetStrErrorDuringDBShrinking(), tombstoneLifetime) +
														"\r\nError message: " + ex.Message + "\r\nPlease contact Examplesoft Support.";

							MessageBox.Show(error, MessageText.GetStr_Warning_Title(), MessageBoxButtons.OK, MessageBoxIcon.Warning);

							Trace.TraceInformation(error);
						}
					}
				}
			}

			if (Program.IsFullVersion)
			{
				// Check "Audit" system policy
				System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				AD_Audit_Functions.CheckAudit(this.m_TaskInfo.strDomainName, Program.HighTraceLevel);
				Cursor.Current = oldCursor;
			}


			//
			// Check Terminal Services Audit on the server
			//
			if (!ADSnapshot.IsTerminalServicesAvailable())
			{
				System.Windows.Forms.MessageBox.Show(MessageText.GetStr_TermService(),
				   MessageText.GetStr_Warning_Title(),
				   System.Windows.Forms.MessageBoxButtons.OK,
				   System.Windows.Forms.MessageBoxIcon.Warning);

			}

			//
			// Check whether Group Policy change tracking was enabled
			//
			GPSnap_Shared.CheckGPOEnabled(m_TaskInfo.bCollectGP);

			CredentialForm form = new CredentialForm(MessageText.GetStr_Get_Account(),
				MessageText.GetStr_Alert());
			form.ShowAccountHint = true;
			// Cancelling here returns before any task is written. The task info object has already
			// been updated in memory at this point.
			DialogResult dr = form.ShowDialog(this);
			if (dr != DialogResult.OK)
				return;

			bool bSuccess = true;
			string strErrorText = string.Empty;

			// Try to change job name
			string job_name = String.Format(Program.TaskNameFormat,
												sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(m_TaskInfo.strDomainName));
			try
			{
				string oldTaskFullName = string.Empty;

				try
				{
					oldTaskFullName = CScheduledTaskMaster.GetJobName();
				}
				catch { }

				// Removes the literal part of TaskNameFormat, that is, the format without {0} and
				// then trimmed, from the current job name to recover the old managed-object name.
				// For example, with a format of Prefix {0}, the name Prefix corp gives corp.
				string oldTaskName = oldTaskFullName.Replace(Program.TaskNameFormat.Replace("{0}", string.Empty).Trim(), string.Empty).Trim();

				// Only an existing task whose name differs from the new one is moved. It is saved
				// under the new name with the entered account, the old task is deleted, and the
				// renamed task is saved again. In the full version the database settings move
				// first.
				if (!job_name.Equals(oldTaskFullName) && (!string.IsNullOrEmpty(oldTaskFullName)))
				{
					if (Program.IsFullVersion)
						TransferDB(oldTaskName, sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(this.m_tbADDomain.Text));
					
					ScheduledTasks the_task_sched = new ScheduledTasks();
					Task change_task = the_task_sched.OpenTask(oldTaskFullName);
					change_task.Save(job_name);
					change_task.SetAccountInformation(form.ctrlUserName.Text,
						form.ctrlPasswd.Text);
					the_task_sched.DeleteTask(oldTaskFullName);

					change_task.Save();
					the_task_sched = null;
				}
			}
			catch (Exception ee) 
			{
				System.Diagnostics.Trace.TraceInformation("Error while trying change Task names: {0}", ee.ToString());
			}

			CScheduledTaskMaster.bSetTriggerForNCRMTasks = !Program.IsFullVersion;
			CScheduledTaskMaster.SetJobName(job_name);

			// Defaults to 10 minutes. It is replaced only when a created, scheduled task has
			// exactly one trigger, in which case that trigger's interval is used.
			int interval = 10;

			//get scheduler's interval
			if (CScheduledTaskMaster.IsCreated && CScheduledTaskMaster.GetTaskScheduledStatus())
			{
				EllaVanLib.TaskScheduler.Trigger[] triggers = CScheduledTaskMaster.GetTaskTriggersList();
				if(triggers.Length == 1)
					interval = triggers[0].IntervalMinutes;
			}

			string strTargetDomain = ADCRLib.LDAPOperations.LDAPMaster.MakeDomainSearchRootString(this.m_TaskInfo.strDomainName);

			if (Program.IsAdcrEnabled)
			{
				try
				{
					//alert ncr server task path
					string task_path_for_alert = sessioninterfaces.Shared_Methods.GetDataFolderForManagedObject(eSessionProvider.spAdcr,
						EllaVanFolders.Default, this.m_TaskInfo.strDomainName, true);
					//copy default policies
					ADRulesManagerStub.CopyDefaultRules(task_path_for_alert,
						m_TaskInfo.lstAdminAddrs);

				}
				catch (Exception copy_expt)
				{
					System.Diagnostics.Trace.TraceError("Error while copying ADRealTime rule file : {0}",
						copy_expt.ToString());
				}
			}


			if (bSuccess)
			{
				TaskInfoUpgradeManager upgradeManager = new TaskInfoUpgradeManager();
				// The command line built from the edited task info is passed through the upgrade
				// manager, and the command line the scheduler receives is generated from the
				// returned object.
				CTaskInfo taskInfo = upgradeManager.GetTaskInfo(this.m_TaskInfo.strDomainName, CmdLineParser.GenerateCmdLine(this.m_TaskInfo));

				string scheduledTaskName = String.Format(MessageText.ScheduledTaskNameADTemplate, this.m_TaskInfo.strDomainName);

				//Set Scheduled Task
				bSuccess = CScheduledTaskMaster.SetScheduledTaskInfo(CmdLineParser.GenerateCmdLine(taskInfo),
					m_TaskInfo.bTaskScheduled,
					form.ctrlUserName.Text,
					form.ctrlPasswd.Text,
					ref strErrorText
					);
			}

			if (bSuccess)
			{
				// A success that still returns error text is shown as a warning. The after-save
				// info, the deletion of the product-named task and the collector registration then
				// do not happen.
				if (strErrorText.Length > 0)
				{
					string warning = String.Format(MessageText.GetStr_TaskCreatedWithWarning(), strErrorText);
					MessageBox.Show(warning, MessageText.GetStr_Warning_Title(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else if (m_TaskInfo.bTaskScheduled)
				{
					ShowAfterSaveInfo();

					EllaVanLib.TaskScheduler.ScheduledTasks st = new EllaVanLib.TaskScheduler.ScheduledTasks();
					st.DeleteTask(Program.DirectoryProductName);

					try
					{
						if (Program.IsFullVersion)
							CreateCollectorAsNCSource(form.ctrlUserName.Text, form.ctrlPasswd.Text);
					}
					catch (Exception ex)
					{
						Display_TestFailInfo(ex.Message);
					}

				}
				else
				{
					MessageBox.Show(MessageText.GetStr_Msg_SaveReport(),
						MessageText.GetStr_Mes_Title(),
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
				}
			}
			else
			{
				string mes = String.Format(MessageText.GetStr_CouldNotCreateTask(), strErrorText);
				Display_TestFailInfo(mes);
			}

			// Run Now clears bCloseAfterSave so the form stays open after saving. Run Now then
			// decides for itself whether to close.
			if (bCloseAfterSave)
				Close();
		}
		catch (Exception exp)
		{
			string temp = "Error while saving task options: " + exp.Message;
			string msg = temp + "\nTrace: " + exp.StackTrace;
			System.Diagnostics.Trace.TraceInformation(msg);

			System.Windows.Forms.MessageBox.Show(temp, MessageText.GetStr_Mes_Error(),
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Passes the account to NCM_Synchronization and has it store the configuration.
	/// </summary>
	private static void CreateCollectorAsNCSource(string login, string pasw)
	{
		NCM_Synchronization ObjSynch = new NCM_Synchronization();
		ObjSynch.AccountName = login;
		ObjSynch.AccountPassword = pasw;
		ObjSynch.ProcessStoringConfiguration();
	}

	/// <summary>
	/// Moves the SQL settings of the internal database from the old provider folder to the new one,
	/// then deletes the old managed object. Both folders sit under the path returned for the spAdcr
	/// provider.
	/// </summary>
	private static void TransferDB(string oldProvName, string newProvName)
	{
		string pathToDataFolder = sessioninterfaces.Shared_Methods.GetProviderProductCode(eSessionProvider.spAdcr);

		string oldUserDBFolder = System.IO.Path.Combine(pathToDataFolder, oldProvName);
		string newUserDBFolder = System.IO.Path.Combine(pathToDataFolder, newProvName);

		sessioninterfaces.Shared_Methods.MoveSQLSettings(MessageText.InternalDBName, oldUserDBFolder, newUserDBFolder);

		NCM_Synchronization ObjSynch = new NCM_Synchronization();
		ObjSynch.DeleteManagedObject(oldProvName);
	}

	#endregion

	#region SplitAddresses
	/// <summary>
	/// Newlines are first turned into the separator. The text is then split on every character of
	/// AddressSeparator, which includes the space, with empty pieces dropped. Each piece is
	/// trimmed. For example, a@x, a newline and b@y give two entries, and extra spaces between
	/// addresses produce no empty entries.
	/// </summary>
	private static ArrayList SplitAddresses(string s)
	{
		s = s.Replace(Environment.NewLine, AddressSeparator); 

		string[] addresses = s.Split(AddressSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

		for (int i = 0; i < addresses.Length; i++ )
			addresses[i] = addresses[i].Trim();

		return new ArrayList(addresses);
	}
	#endregion

	#region MainForm_Shown
	private void MainForm_Shown(object sender, System.EventArgs e)
	{
		Activate();
	}
	#endregion

	#region btnWebConsolePath_Click

	private void btnWebConsolePath_Click(object sender, EventArgs e)
	{
		EllaVanLib.FolderBrowser FB = new EllaVanLib.FolderBrowser();
		FB.Title = MessageText.GetStr_FN_save_browse_1();
		FB.Flags = EllaVanLib.BrowseFlags.BIF_EDITBOX | EllaVanLib.BrowseFlags.BIF_NEWDIALOGSTYLE | EllaVanLib.BrowseFlags.BIF_STATUSTEXT;

		DialogResult res = FB.ShowDialog(this);

		if(res == DialogResult.OK)
		{
			m_tbSavePath.Text = FB.DirectoryPath;
		}
	}

	#endregion

	#region chkMonthsToSave_CheckedChanged

	private void chkMonthsToSave_CheckedChanged(object sender, EventArgs e)
	{
		if (Program.IsFullVersion)
		{
			if (chkMonthsToSave.Checked && chkMonthsToSave.Enabled)
				tbMonthsToSave.Enabled = true;
			else
				tbMonthsToSave.Enabled = false;
		}
		else if (chkMonthsToSave.Checked)
		{
			chkMonthsToSave.Checked = false;
			string message = MessageText.CommonInformationMsg();
			MessageBox.Show(message, MessageText.GetStr_Mes_Title(),
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			DisableHistoryOptions();
		}
	}

	#endregion

	#region btnSendTest_Click

	/// <summary>
	/// The port is only checked for being a number, and the raw text is passed on. Admin recipients
	/// always get a test mail. Policy and Exchange recipients get one only when their report
	/// checkbox is set. These lists are split on commas, semicolons and spaces.
	/// </summary>
	private void btnSendTest_Click(object sender, EventArgs e)
	{
		if (!this.ValidateChildren())
			return;

		int port = 25;

		if (!int.TryParse(cbSMTPPort.Text, out port))
		{
			Display_TestFailInfo(MessageText.GetStr_SmtpPortNotNumber());
			cbSMTPPort.Focus();
			return;
		}

		List<string> addresses = new List<string>(m_tbAdminEmail.Text.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
		foreach (string address in addresses)
			SendTestMail(address, Program.DirectoryProductName);

		addresses = new List<string>(txtPolicy.Text.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
		foreach (string address in addresses)
		{
			if (cbGroupPolicyReport.Checked)
				SendTestMail(address, Program.GroupPolicyProductName);
		}

		addresses = new List<string>(txtExchange.Text.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
		foreach (string address in addresses)
		{
			if (cbExchangeReport.Checked)
				SendTestMail(address, Program.MailServerProductName);
		}
	}

	/// <summary>
	/// Selects one of six MailVerify overloads from the stored authentication, SSL and implicit-SSL
	/// flags. Credentials from the task info are passed only when authentication is on. The
	/// implicit flag matters only when SSL is on.
	/// </summary>
	private void SendTestMail(string address, string subject)
	{
		if (m_TaskInfo.bUseAuth)
		{
			if (m_TaskInfo.bUseSSL)
			{
				if (m_TaskInfo.bUseSSLImplicit)
					EllaVanLib.VerifyMail.MailVerify(address, m_tbSMTPServer.Text, cbSMTPPort.Text, txtSmtpUser.Text, subject, m_TaskInfo.strUserName, m_TaskInfo.strUserPassword, m_TaskInfo.bUseSSL, m_TaskInfo.bUseSSLImplicit);
				else
					EllaVanLib.VerifyMail.MailVerify(address, m_tbSMTPServer.Text, cbSMTPPort.Text, txtSmtpUser.Text, subject, m_TaskInfo.strUserName, m_TaskInfo.strUserPassword, m_TaskInfo.bUseSSL);
			}
			else
				EllaVanLib.VerifyMail.MailVerify(address, m_tbSMTPServer.Text, cbSMTPPort.Text, txtSmtpUser.Text, subject, m_TaskInfo.strUserName, m_TaskInfo.strUserPassword);
		}
		else
		{
			if (m_TaskInfo.bUseSSL)
			{
				if (m_TaskInfo.bUseSSLImplicit)
					EllaVanLib.VerifyMail.MailVerify(address, m_tbSMTPServer.Text, cbSMTPPort.Text, txtSmtpUser.Text, subject, m_TaskInfo.bUseSSL, m_TaskInfo.bUseSSLImplicit);
				else
					EllaVanLib.VerifyMail.MailVerify(address, m_tbSMTPServer.Text, cbSMTPPort.Text, txtSmtpUser.Text, subject, m_TaskInfo.bUseSSL);
			}
			else
				EllaVanLib.VerifyMail.MailVerify(address, m_tbSMTPServer.Text, cbSMTPPort.Text, txtSmtpUser.Text, subject);
		}
	}

	#endregion

	#region btnInstallAgentsOptions_Click

	/// <summary>
	/// Opens the task settings dialog. Scheduling is locked there when history options are disabled
	/// here. If no Exchange 2010 server is found for the domain, the secondary account controls are
	/// disabled and cleared. If the lookup throws, they are only disabled and unchecked.
	/// </summary>
	private void btnInstallAgentsOptions_Click(object sender, EventArgs e)
	{
		TaskSettingsForm frm = new TaskSettingsForm(this, m_TaskInfo);
		if (bHistoryOptionsDisabled)
			frm.SetScheduleEnabled(false);
		try
		{
			string site = sessioninterfaces.Common.Singleton<ExchangeConfiguration>.Instance.Exchange2010InstalledServerName(m_tbADDomain.Text);

			if (string.IsNullOrEmpty(site))
			{
				frm.SetUseSecondaryEnabled(false);
				frm.SetUseSecondaryChecked(false);
				frm.SetSecondaryEnabled(false);
				frm.SetSecondaryUserName(string.Empty);
				frm.SetSecondaryPassword(string.Empty);
			}
		}
		catch
		{
			frm.SetUseSecondaryEnabled(false);
			frm.SetUseSecondaryChecked(false);
		}
		frm.ShowDialog(this);
	}

	#endregion

	#region btnHelp_Click

	private void btnHelp_Click(object sender, EventArgs e)
	{
		try
		{
			// The help file is expected next to the executable. Everything after the last
			// backslash of the module path is replaced with ADCR.chm. Any failure, including a
			// missing file, is ignored.
			string helpPath = Process.GetCurrentProcess().MainModule.FileName;
			helpPath = helpPath.Remove(helpPath.LastIndexOf("\\"));
			helpPath = helpPath + "\\ADCR.chm";
			Process.Start(helpPath);
		}
		catch (Exception)
		{
		}
	}

	#endregion

	#region FN_KeyDown

	/// <summary>
	/// Attached to most controls' KeyDown events, so F1 opens help from wherever the focus is.
	/// </summary>
	private void FN_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		if (e.KeyValue == (int)Keys.F1)
		{
			this.btnHelp_Click(null , null);
		}
	}

	#endregion
	
	#region WndProc

	protected override void WndProc(ref Message m)
	{
		// Listen for operating system messages

		try
		{
			// The base handler runs first, so the system menu behaves as normal. Only the item
			// added in the constructor is handled in addition. Any exception is shown rather than
			// passed on.
			base.WndProc(ref m);

			if (m.Msg == EllaVanLib.About.WM_SYSCOMMAND)
			{
				// Retrieve the menu item identifier

				IntPtr menuId = m.WParam;

				if (menuId.ToInt32() == EllaVanLib.About.MenuId)
				{
					EllaVanLib.About.Show();
				}
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, MessageText.GetStr_Mes_Error(), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	#endregion

	#region btnDB_Conn_Click()

	private void btnDB_Conn_Click(object sender, EventArgs e)
	{
		// Requires a domain name, because the database is configured under the product folder plus
		// the encoded domain name. When the form is topmost, the wizard variant is used.
		if (Program.IsFullVersion)
		{
			string taskPath;
			if (string.IsNullOrEmpty(this.m_tbADDomain.Text))
			{
				Display_TestFailInfo(MessageText.GetStr_FN_No_Collector_Name());
				this.m_tbADDomain.Focus();
				return;
			}

			Trace.TraceInformation("btnDB_Conn_Click" + m_tbADDomain.Text);
			
			taskPath = System.IO.Path.Combine(Program.DirectoryProductName, sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(m_tbADDomain.Text));
			
			if (this.TopMost)
			{
				EllaVanLib.DB_Utils.ConfigureDB_Wizard(MessageText.InternalDBName, taskPath, this.m_TaskInfo.bTopmost, Program.DirectoryProductId, Program.DatabaseVersion, this, false);
			}
			else
			{
				EllaVanLib.DB_Utils.ConfigureDB(MessageText.InternalDBName, taskPath, this.m_TaskInfo.bTopmost, Program.DirectoryProductId, Program.DatabaseVersion, this, false);
			}
		}
		else
		{
			string message = MessageText.CommonInformationMsg();
			MessageBox.Show(message, MessageText.GetStr_Mes_Title(),
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			DisableHistoryOptions();
		}
	}

	#endregion

	#region btnRunNow_Click

	private void btnRunNow_Click(object sender, System.EventArgs e)
	{
		// Cleared so that BtnOK_Click saves without closing. Saving happens only when
		// AD_Utils.IsFullVersion accepts the product name.
		bCloseAfterSave = false;
		if (AD_Utils.IsFullVersion(this.ProductName))
		{
			BtnOK_Click(sender, e);
		}
		// A later OK closes the form again.
		bCloseAfterSave = true;
		// A result of 0 disables the button, and -1 closes the form. Other values leave the form
		// as it is.
		int retTask = EllaVan.ChangeReporterProviderLib.Shared_Methods.Run_NCRM(eSessionProvider.spAdcr);

		if (retTask == 0)
			btnRunNow.Enabled = false;
		else if (retTask == -1)
			this.Close();
	}
	#endregion

	#region chkUseAgents_CheckedChanged()

	/// <summary>
	/// Outside the full version, a newly checked box is reset and history options are locked.
	/// Resetting Checked calls this handler again, and because Checked is then false it returns
	/// without another message.
	/// </summary>
	private void chkUseAgents_CheckedChanged(object sender, EventArgs e)
	{
		if (!Program.IsFullVersion && chkUseAgents.Checked)
		{
			chkUseAgents.Checked = false;
			string message = MessageText.CommonInformationMsg();
			MessageBox.Show(message, MessageText.GetStr_Mes_Title(),
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			DisableHistoryOptions();
		}
	}

	#endregion

	/// <summary>
	/// Enables the policy box from its checkbox alone, without regard to the schedule state. The
	/// next SetControlsEnabled call applies both conditions again.
	/// </summary>
	private void cbGroupPolicyReport_CheckedChanged(object sender, EventArgs e)
	{
		this.txtPolicy.Enabled = this.cbGroupPolicyReport.Checked;
		this.txtPolicy.Focus();
	}

	/// <summary>
	/// The same as the policy handler, for the Exchange recipients box.
	/// </summary>
	private void cbExchangeReport_CheckedChanged(object sender, EventArgs e)
	{
		this.txtExchange.Enabled = this.cbExchangeReport.Checked;
		this.txtExchange.Focus();
	}
	
	#region Dispose
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Only the designer's component container is disposed here. The mutex field is not
		// released in this method.
		if( disposing && components != null )
		{
			components.Dispose();
		}
		base.Dispose( disposing );
	}
	#endregion

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
		this.m_btnOK = new System.Windows.Forms.Button();
		this.m_btnCancel = new System.Windows.Forms.Button();
		this.m_chkTaskScheduled = new System.Windows.Forms.CheckBox();
		this.lblSaveTo = new System.Windows.Forms.Label();
		this.m_tbSMTPServer = new System.Windows.Forms.TextBox();
		this.m_tbADDomain = new System.Windows.Forms.TextBox();
		this.lblSavePath = new System.Windows.Forms.Label();
		this.lblEmailTo = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.lblSaveTo2 = new System.Windows.Forms.Label();
		this.lblMail = new System.Windows.Forms.Label();
		this.lblSMTPPort = new System.Windows.Forms.Label();
		this.lblWarnAddSnap = new System.Windows.Forms.Label();
		this.m_picIcon = new System.Windows.Forms.PictureBox();
		this.m_tbSavePath = new System.Windows.Forms.TextBox();
		this.btnWebConsolePath = new System.Windows.Forms.Button();
		this.linkLabelHrefForum = new System.Windows.Forms.LinkLabel();
		this.lblConfDomain = new System.Windows.Forms.Label();
		this.chkMonthsToSave = new System.Windows.Forms.CheckBox();
		this.lblWrixECP = new System.Windows.Forms.Label();
		this.linkLabelHrefTechSupport = new System.Windows.Forms.LinkLabel();
		this.lblPortComment = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.btnSendTest = new System.Windows.Forms.Button();
		this.btnDB_Conn = new System.Windows.Forms.Button();
		this.lblDB_Conn = new System.Windows.Forms.Label();
		this.lblEmailTo_policy = new System.Windows.Forms.Label();
		this.chkUseAgents = new System.Windows.Forms.CheckBox();
		this.btnHelp = new System.Windows.Forms.Button();
		this.lblEmailTo_prm = new System.Windows.Forms.Label();
		this.cbGroupPolicyReport = new System.Windows.Forms.CheckBox();
		this.cbExchangeReport = new System.Windows.Forms.CheckBox();
		this.btnRunNow = new System.Windows.Forms.Button();
		this.lblWrixECS = new System.Windows.Forms.Label();
		this.btnInstallAgentsOptions = new System.Windows.Forms.Button();
		this.lblSafety = new System.Windows.Forms.Label();
		this.ctrlHelpIcon = new EllaVanLib.Controls.HelpIcon();
		this.tbMonthsToSave = new EllaVanLib.CNumericTextBox();
		this.m_Hline = new EllaVanLib.HLine();
		this.m_tbAdminEmail = new EllaVanLib.MailTextBox();
		this.txtPolicy = new EllaVanLib.MailTextBox();
		this.txtExchange = new EllaVanLib.MailTextBox();
		this.txtSmtpUser = new EllaVanLib.MailTextBox();
		this.cbSMTPPort = new SmtpPortTextBox();
		((System.ComponentModel.ISupportInitialize)(this.m_picIcon)).BeginInit();
		this.SuspendLayout();
		// 
		// m_btnOK
		// 
		this.m_btnOK.Location = new System.Drawing.Point(96, 494);
		this.m_btnOK.Name = "m_btnOK";
		this.m_btnOK.Size = new System.Drawing.Size(75, 23);
		this.m_btnOK.TabIndex = 37;
		this.m_btnOK.Text = "&OK";
		this.m_btnOK.UseVisualStyleBackColor = true;
		this.m_btnOK.Click += new System.EventHandler(this.BtnOK_Click);
		this.m_btnOK.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// m_btnCancel
		// 
		this.m_btnCancel.CausesValidation = false;
		this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.m_btnCancel.Location = new System.Drawing.Point(177, 494);
		this.m_btnCancel.Name = "m_btnCancel";
		this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
		this.m_btnCancel.TabIndex = 38;
		this.m_btnCancel.Text = "&Cancel";
		this.m_btnCancel.UseVisualStyleBackColor = true;
		this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
		this.m_btnCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// m_chkTaskScheduled
		// 
		this.m_chkTaskScheduled.AutoSize = true;
		this.m_chkTaskScheduled.CausesValidation = false;
		this.m_chkTaskScheduled.Location = new System.Drawing.Point(12, 55);
		this.m_chkTaskScheduled.Name = "m_chkTaskScheduled";
		this.m_chkTaskScheduled.Size = new System.Drawing.Size(221, 17);
		this.m_chkTaskScheduled.TabIndex = 1;
		this.m_chkTaskScheduled.Text = "Enable &collection according to schedule.";
		this.m_chkTaskScheduled.UseVisualStyleBackColor = true;
		this.m_chkTaskScheduled.CheckedChanged += new System.EventHandler(this.m_chkTaskScheduled_CheckedChanged);
		this.m_chkTaskScheduled.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// lblSaveTo
		// 
		this.lblSaveTo.AutoSize = true;
		this.lblSaveTo.Location = new System.Drawing.Point(25, 397);
		this.lblSaveTo.Name = "lblSaveTo";
		this.lblSaveTo.Size = new System.Drawing.Size(44, 13);
		this.lblSaveTo.TabIndex = 30;
		this.lblSaveTo.Text = "E-mail:";
		// 
		// m_tbSMTPServer
		// 
		this.m_tbSMTPServer.CausesValidation = false;
		this.m_tbSMTPServer.Location = new System.Drawing.Point(105, 370);
		this.m_tbSMTPServer.Name = "m_tbSMTPServer";
		this.m_tbSMTPServer.Size = new System.Drawing.Size(133, 20);
		this.m_tbSMTPServer.TabIndex = 27;
		this.m_tbSMTPServer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// m_tbADDomain
		// 
		this.m_tbADDomain.CausesValidation = false;
		this.m_tbADDomain.Location = new System.Drawing.Point(106, 78);
		this.m_tbADDomain.Name = "m_tbADDomain";
		this.m_tbADDomain.Size = new System.Drawing.Size(227, 20);
		this.m_tbADDomain.TabIndex = 3;
		this.m_tbADDomain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// lblSavePath
		// 
		this.lblSavePath.AutoSize = true;
		this.lblSavePath.Location = new System.Drawing.Point(9, 123);
		this.lblSavePath.Name = "lblSavePath";
		this.lblSavePath.Size = new System.Drawing.Size(113, 13);
		this.lblSavePath.TabIndex = 5;
		this.lblSavePath.Text = "Save to:";
		// 
		// lblEmailTo
		// 
		this.lblEmailTo.AutoSize = true;
		this.lblEmailTo.Location = new System.Drawing.Point(25, 373);
		this.lblEmailTo.Name = "lblEmailTo";
		this.lblEmailTo.Size = new System.Drawing.Size(74, 13);
		this.lblEmailTo.TabIndex = 26;
		this.lblEmailTo.Text = "Notifications:";
		// 
		// label4
		// 
		this.label4.AutoSize = true;
		this.label4.Location = new System.Drawing.Point(9, 81);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(94, 13);
		this.label4.TabIndex = 2;
		this.label4.Text = "Collect data from:";
		// 
		// lblSaveTo2
		// 
		this.lblSaveTo2.AutoSize = true;
		this.lblSaveTo2.Location = new System.Drawing.Point(244, 373);
		this.lblSaveTo2.Name = "lblSaveTo2";
		this.lblSaveTo2.Size = new System.Drawing.Size(29, 13);
		this.lblSaveTo2.TabIndex = 28;
		this.lblSaveTo2.Text = "Port:";
		// 
		// lblMail
		// 
		this.lblMail.AutoSize = true;
		this.lblMail.Location = new System.Drawing.Point(9, 223);
		this.lblMail.Name = "lblMail";
		this.lblMail.Size = new System.Drawing.Size(203, 13);
		this.lblMail.TabIndex = 16;
		this.lblMail.Text = "Account settings (for e-mail notifications):";
		// 
		// lblSMTPPort
		// 
		this.lblSMTPPort.Location = new System.Drawing.Point(50, 14);
		this.lblSMTPPort.Name = "lblSMTPPort";
		this.lblSMTPPort.Size = new System.Drawing.Size(283, 35);
		this.lblSMTPPort.TabIndex = 0;
		this.lblSMTPPort.Tag = MessageText.GetStr_Hint();
		this.lblSMTPPort.Text = "Examplesoft Change Reporter configuration for Examplesoft Auditor.";
		// 
		// lblWarnAddSnap
		// 
		this.lblWarnAddSnap.AutoSize = true;
		this.lblWarnAddSnap.Location = new System.Drawing.Point(9, 551);
		this.lblWarnAddSnap.Name = "lblWarnAddSnap";
		this.lblWarnAddSnap.Size = new System.Drawing.Size(188, 13);
		this.lblWarnAddSnap.TabIndex = 42;
		this.lblWarnAddSnap.Text = "Additional configuration DB snapshots:";
		// 
		// m_picIcon
		// 
		this.m_picIcon.BackColor = System.Drawing.SystemColors.Control;
		this.m_picIcon.Location = new System.Drawing.Point(12, 12);
		this.m_picIcon.Name = "m_picIcon";
		this.m_picIcon.Size = new System.Drawing.Size(32, 32);
		this.m_picIcon.TabIndex = 31;
		this.m_picIcon.TabStop = false;
		// 
		// m_tbSavePath
		// 
		this.m_tbSavePath.CausesValidation = false;
		this.m_tbSavePath.Location = new System.Drawing.Point(128, 123);
		this.m_tbSavePath.Name = "m_tbSavePath";
		this.m_tbSavePath.Size = new System.Drawing.Size(174, 20);
		this.m_tbSavePath.TabIndex = 6;
		this.m_tbSavePath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// btnWebConsolePath
		// 
		this.btnWebConsolePath.Location = new System.Drawing.Point(308, 121);
		this.btnWebConsolePath.Name = "btnWebConsolePath";
		this.btnWebConsolePath.Size = new System.Drawing.Size(25, 23);
		this.btnWebConsolePath.TabIndex = 7;
		this.btnWebConsolePath.Text = "...";
		this.btnWebConsolePath.UseVisualStyleBackColor = true;
		this.btnWebConsolePath.Click += new System.EventHandler(this.btnWebConsolePath_Click);
		this.btnWebConsolePath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// linkLabelHrefForum
		// 
		this.linkLabelHrefForum.AutoSize = true;
		this.linkLabelHrefForum.CausesValidation = false;
		this.linkLabelHrefForum.LinkArea = new System.Windows.Forms.LinkArea(0, 37);
		this.linkLabelHrefForum.Location = new System.Drawing.Point(9, 536);
		this.linkLabelHrefForum.Name = "linkLabelHrefForum";
		this.linkLabelHrefForum.Size = new System.Drawing.Size(194, 13);
		this.linkLabelHrefForum.TabIndex = 43;
		this.linkLabelHrefForum.TabStop = true;
		this.linkLabelHrefForum.Text = "Examplesoft Auditor User Forum: http://forum.example/";
		this.linkLabelHrefForum.Click += new System.EventHandler((object sender, System.EventArgs evArgs) =>
		{
			this.linkLabelHrefForum.LinkVisited = true;
			// Navigate to a URL.
			try { System.Diagnostics.Process.Start("http://forum.example/"); } catch (Exception) { }
		});
		// 
		// lblConfDomain
		// 
		this.lblConfDomain.AutoSize = true;
		this.lblConfDomain.Location = new System.Drawing.Point(25, 247);
		this.lblConfDomain.Name = "lblConfDomain";
		this.lblConfDomain.Size = new System.Drawing.Size(109, 13);
		this.lblConfDomain.TabIndex = 18;
		this.lblConfDomain.Text = "Config database SQL D&SN:";
		// 
		// chkMonthsToSave
		// 
		this.chkMonthsToSave.AutoSize = true;
		this.chkMonthsToSave.CausesValidation = false;
		this.chkMonthsToSave.Location = new System.Drawing.Point(12, 149);
		this.chkMonthsToSave.Name = "chkMonthsToSave";
		this.chkMonthsToSave.Size = new System.Drawing.Size(192, 17);
		this.chkMonthsToSave.TabIndex = 8;
		this.chkMonthsToSave.Text = "Keep change history for the last";
		this.chkMonthsToSave.UseVisualStyleBackColor = true;
		this.chkMonthsToSave.CheckedChanged += new System.EventHandler(this.chkMonthsToSave_CheckedChanged);
		this.chkMonthsToSave.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// lblWrixECP
		// 
		this.lblWrixECP.AutoSize = true;
		this.lblWrixECP.Location = new System.Drawing.Point(244, 150);
		this.lblWrixECP.Name = "lblWrixECP";
		this.lblWrixECP.Size = new System.Drawing.Size(47, 13);
		this.lblWrixECP.TabIndex = 10;
		this.lblWrixECP.Text = "months.";
		// 
		// linkLabelHrefTechSupport
		// 
		this.linkLabelHrefTechSupport.AutoSize = true;
		this.linkLabelHrefTechSupport.CausesValidation = false;
		this.linkLabelHrefTechSupport.Location = new System.Drawing.Point(217, 521);
		this.linkLabelHrefTechSupport.Name = "linkLabelHrefTechSupport";
		this.linkLabelHrefTechSupport.Size = new System.Drawing.Size(86, 13);
		this.linkLabelHrefTechSupport.TabIndex = 44;
		this.linkLabelHrefTechSupport.TabStop = true;
		this.linkLabelHrefTechSupport.Text = "Technical Support";
		this.linkLabelHrefTechSupport.Click += new System.EventHandler((object sender, System.EventArgs evArgs) =>
		{
			this.linkLabelHrefTechSupport.LinkVisited = true;
			// Navigate to a URL.
			try { System.Diagnostics.Process.Start("http://support.example/support.html"); } catch (Exception) { }
		});
		// 
		// lblPortComment
		// 
		this.lblPortComment.AutoSize = true;
		this.lblPortComment.Location = new System.Drawing.Point(9, 520);
		this.lblPortComment.Name = "lblPortComment";
		this.lblPortComment.Size = new System.Drawing.Size(208, 13);
		this.lblPortComment.TabIndex = 40;
		this.lblPortComment.Text = "If you need assistance, contact Examplesoft ";
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(104, 101);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(223, 13);
		this.label2.TabIndex = 4;
		this.label2.Text = "(Domain Controllers, Member Servers, Workstations)";
		// 
		// btnSendTest
		// 
		this.btnSendTest.Location = new System.Drawing.Point(259, 392);
		this.btnSendTest.Name = "btnSendTest";
		this.btnSendTest.Size = new System.Drawing.Size(75, 23);
		this.btnSendTest.TabIndex = 32;
		this.btnSendTest.Text = "Access...";
		this.btnSendTest.UseVisualStyleBackColor = true;
		this.btnSendTest.Click += new System.EventHandler(this.btnSendTest_Click);
		this.btnSendTest.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// btnDB_Conn
		// 
		this.btnDB_Conn.CausesValidation = false;
		this.btnDB_Conn.Location = new System.Drawing.Point(259, 194);
		this.btnDB_Conn.Name = "btnDB_Conn";
		this.btnDB_Conn.Size = new System.Drawing.Size(75, 23);
		this.btnDB_Conn.TabIndex = 13;
		this.btnDB_Conn.Text = "Set &time...";
		this.btnDB_Conn.UseVisualStyleBackColor = true;
		this.btnDB_Conn.Click += new System.EventHandler(this.btnDB_Conn_Click);
		this.btnDB_Conn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// lblDB_Conn
		// 
		this.lblDB_Conn.AutoSize = true;
		this.lblDB_Conn.Location = new System.Drawing.Point(9, 199);
		this.lblDB_Conn.Name = "lblDB_Conn";
		this.lblDB_Conn.Size = new System.Drawing.Size(79, 13);
		this.lblDB_Conn.TabIndex = 12;
		this.lblDB_Conn.Text = "Database server:";
		// 
		// lblEmailTo_policy
		// 
		this.lblEmailTo_policy.AutoSize = true;
		this.lblEmailTo_policy.Location = new System.Drawing.Point(25, 296);
		this.lblEmailTo_policy.Name = "lblEmailTo_policy";
		this.lblEmailTo_policy.Size = new System.Drawing.Size(154, 13);
		this.lblEmailTo_policy.TabIndex = 21;
		this.lblEmailTo_policy.Text = "to administrators Group Polic y:";
		// 
		// chkUseAgents
		// 
		this.chkUseAgents.AutoSize = true;
		this.chkUseAgents.CausesValidation = false;
		this.chkUseAgents.Location = new System.Drawing.Point(12, 172);
		this.chkUseAgents.Name = "chkUseAgents";
		this.chkUseAgents.Size = new System.Drawing.Size(198, 17);
		this.chkUseAgents.TabIndex = 11;
		this.chkUseAgents.Text = "Enable reporting on Group Policies.";
		this.chkUseAgents.UseVisualStyleBackColor = true;
		this.chkUseAgents.CheckedChanged += new System.EventHandler(this.chkUseAgents_CheckedChanged);
		this.chkUseAgents.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// btnHelp
		// 
		this.btnHelp.CausesValidation = false;
		this.btnHelp.Location = new System.Drawing.Point(258, 494);
		this.btnHelp.Name = "btnHelp";
		this.btnHelp.Size = new System.Drawing.Size(75, 23);
		this.btnHelp.TabIndex = 39;
		this.btnHelp.Text = "&Help";
		this.btnHelp.UseVisualStyleBackColor = true;
		this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
		this.btnHelp.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// lblEmailTo_prm
		// 
		this.lblEmailTo_prm.AutoSize = true;
		this.lblEmailTo_prm.Location = new System.Drawing.Point(25, 345);
		this.lblEmailTo_prm.Name = "lblEmailTo_prm";
		this.lblEmailTo_prm.Size = new System.Drawing.Size(142, 13);
		this.lblEmailTo_prm.TabIndex = 24;
		this.lblEmailTo_prm.Text = "to administrators E-mail(s):";
		// 
		// cbGroupPolicyReport
		// 
		this.cbGroupPolicyReport.AutoSize = true;
		this.cbGroupPolicyReport.CausesValidation = false;
		this.cbGroupPolicyReport.Location = new System.Drawing.Point(28, 270);
		this.cbGroupPolicyReport.Name = "cbGroupPolicyReport";
		this.cbGroupPolicyReport.Size = new System.Drawing.Size(206, 17);
		this.cbGroupPolicyReport.TabIndex = 20;
		this.cbGroupPolicyReport.Text = "Notify recipients of the group policy events";
		this.cbGroupPolicyReport.UseVisualStyleBackColor = true;
		this.cbGroupPolicyReport.CheckedChanged += new System.EventHandler(this.cbGroupPolicyReport_CheckedChanged);
		// 
		// cbExchangeReport
		// 
		this.cbExchangeReport.AutoSize = true;
		this.cbExchangeReport.CausesValidation = false;
		this.cbExchangeReport.Location = new System.Drawing.Point(28, 319);
		this.cbExchangeReport.Name = "cbExchangeReport";
		this.cbExchangeReport.Size = new System.Drawing.Size(194, 17);
		this.cbExchangeReport.TabIndex = 23;
		this.cbExchangeReport.Text = "Notify recipients of the Exchange data";
		this.cbExchangeReport.UseVisualStyleBackColor = true;
		this.cbExchangeReport.CheckedChanged += new System.EventHandler(this.cbExchangeReport_CheckedChanged);
		// 
		// btnRunNow
		// 
		this.btnRunNow.CausesValidation = false;
		this.btnRunNow.Location = new System.Drawing.Point(258, 459);
		this.btnRunNow.Name = "btnRunNow";
		this.btnRunNow.Size = new System.Drawing.Size(75, 23);
		this.btnRunNow.TabIndex = 36;
		this.btnRunNow.Text = "&Run Now";
		this.btnRunNow.UseVisualStyleBackColor = true;
		this.btnRunNow.Click += new System.EventHandler(this.btnRunNow_Click);
		// 
		// lblWrixECS
		// 
		this.lblWrixECS.Location = new System.Drawing.Point(9, 451);
		this.lblWrixECS.Name = "lblWrixECS";
		this.lblWrixECS.Size = new System.Drawing.Size(243, 40);
		this.lblWrixECS.TabIndex = 35;
		this.lblWrixECS.Text = "Schedule or unschedule Examplesoft Auditor program tasks";
		// 
		// btnInstallAgentsOptions
		// 
		this.btnInstallAgentsOptions.CausesValidation = false;
		this.btnInstallAgentsOptions.Location = new System.Drawing.Point(259, 421);
		this.btnInstallAgentsOptions.Name = "btnInstallAgentsOptions";
		this.btnInstallAgentsOptions.Size = new System.Drawing.Size(74, 23);
		this.btnInstallAgentsOptions.TabIndex = 34;
		this.btnInstallAgentsOptions.Text = "Options...";
		this.btnInstallAgentsOptions.UseVisualStyleBackColor = true;
		this.btnInstallAgentsOptions.Click += new System.EventHandler(this.btnInstallAgentsOptions_Click);
		// 
		// lblSafety
		// 
		this.lblSafety.AutoSize = true;
		this.lblSafety.Location = new System.Drawing.Point(25, 426);
		this.lblSafety.Name = "lblSafety";
		this.lblSafety.Size = new System.Drawing.Size(131, 13);
		this.lblSafety.TabIndex = 33;
		this.lblSafety.Text = "Export Examplesoft Auditor data:";
		// 
		// ctrlHelpIcon
		// 
		this.ctrlHelpIcon.Image = ((System.Drawing.Image)(resources.GetObject("ctrlHelpIcon.HighQualityImage")));
		this.ctrlHelpIcon.Location = new System.Drawing.Point(205, 173);
		this.ctrlHelpIcon.Name = "ctrlHelpIcon";
		this.ctrlHelpIcon.Size = new System.Drawing.Size(16, 16);
		this.ctrlHelpIcon.TabIndex = 45;
		this.ctrlHelpIcon.TabStop = false;
		this.ctrlHelpIcon.ToolTipText = MessageText.GetStr_Hint();
		// 
		// tbMonthsToSave
		// 
		this.tbMonthsToSave.CausesValidation = false;
		this.tbMonthsToSave.Enabled = false;
		this.tbMonthsToSave.Location = new System.Drawing.Point(203, 146);
		this.tbMonthsToSave.MaxLength = 3;
		this.tbMonthsToSave.Name = "tbMonthsToSave";
		this.tbMonthsToSave.Size = new System.Drawing.Size(35, 20);
		this.tbMonthsToSave.TabIndex = 9;
		this.tbMonthsToSave.Text = "9999";
		this.tbMonthsToSave.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// m_Hline
		// 
		this.m_Hline.Location = new System.Drawing.Point(212, 230);
		this.m_Hline.Name = "m_Hline";
		this.m_Hline.Size = new System.Drawing.Size(97, 2);
		this.m_Hline.TabIndex = 17;
		this.m_Hline.TabStop = false;
		this.m_Hline.Tag = MessageText.GetStr_Hint();
		// 
		// m_tbAdminEmail
		// 
		this.m_tbAdminEmail.CheckForEmpty = true;
		this.m_tbAdminEmail.Location = new System.Drawing.Point(131, 244);
		this.m_tbAdminEmail.MaximumSize = new System.Drawing.Size(1000, 20);
		this.m_tbAdminEmail.MinimumSize = new System.Drawing.Size(20, 20);
		this.m_tbAdminEmail.Name = "m_tbAdminEmail";
		this.m_tbAdminEmail.Size = new System.Drawing.Size(203, 20);
		this.m_tbAdminEmail.TabIndex = 46;
		this.m_tbAdminEmail.Text = "eSmtpMailTo eSeparationChar";
		// 
		// txtPolicy
		// 
		this.txtPolicy.CheckForEmpty = true;
		this.txtPolicy.Location = new System.Drawing.Point(177, 293);
		this.txtPolicy.MaximumSize = new System.Drawing.Size(1000, 20);
		this.txtPolicy.MinimumSize = new System.Drawing.Size(20, 20);
		this.txtPolicy.Name = "txtPolicy";
		this.txtPolicy.Size = new System.Drawing.Size(157, 20);
		this.txtPolicy.TabIndex = 47;
		this.txtPolicy.Text = "eSmtpMailTo eSeparationChar";
		// 
		// txtExchange
		// 
		this.txtExchange.CheckForEmpty = true;
		this.txtExchange.Location = new System.Drawing.Point(164, 342);
		this.txtExchange.MaximumSize = new System.Drawing.Size(1000, 20);
		this.txtExchange.MinimumSize = new System.Drawing.Size(20, 20);
		this.txtExchange.Name = "txtExchange";
		this.txtExchange.Size = new System.Drawing.Size(170, 20);
		this.txtExchange.TabIndex = 48;
		this.txtExchange.Text = "eSmtpMailTo eSeparationChar";
		// 
		// txtSmtpUser
		// 
		this.txtSmtpUser.CheckForEmpty = true;
		this.txtSmtpUser.Location = new System.Drawing.Point(75, 394);
		this.txtSmtpUser.MaximumSize = new System.Drawing.Size(1000, 20);
		this.txtSmtpUser.MinimumSize = new System.Drawing.Size(20, 20);
		this.txtSmtpUser.Name = "txtSmtpUser";
		this.txtSmtpUser.Size = new System.Drawing.Size(177, 20);
		this.txtSmtpUser.TabIndex = 49;
		this.txtSmtpUser.Text = "eSmtpMailTo eSeparationChar";
		// 
		// cbSMTPPort
		// 
		this.cbSMTPPort.CausesValidation = false;
		this.cbSMTPPort.Location = new System.Drawing.Point(279, 370);
		this.cbSMTPPort.Name = "cbSMTPPort";
		this.cbSMTPPort.Size = new System.Drawing.Size(54, 20);
		this.cbSMTPPort.TabIndex = 29;
		this.cbSMTPPort.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FN_KeyDown);
		// 
		// MainForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
		this.ClientSize = new System.Drawing.Size(345, 577);
		this.Controls.Add(this.txtSmtpUser);
		this.Controls.Add(this.txtExchange);
		this.Controls.Add(this.txtPolicy);
		this.Controls.Add(this.m_tbAdminEmail);
		this.Controls.Add(this.ctrlHelpIcon);
		this.Controls.Add(this.lblSafety);
		this.Controls.Add(this.btnInstallAgentsOptions);
		this.Controls.Add(this.btnRunNow);
		this.Controls.Add(this.lblWrixECS);
		this.Controls.Add(this.cbExchangeReport);
		this.Controls.Add(this.cbGroupPolicyReport);
		this.Controls.Add(this.lblEmailTo_prm);
		this.Controls.Add(this.btnHelp);
		this.Controls.Add(this.lblEmailTo_policy);
		this.Controls.Add(this.chkUseAgents);
		this.Controls.Add(this.lblDB_Conn);
		this.Controls.Add(this.btnDB_Conn);
		this.Controls.Add(this.btnSendTest);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.lblPortComment);
		this.Controls.Add(this.linkLabelHrefTechSupport);
		this.Controls.Add(this.lblWrixECP);
		this.Controls.Add(this.tbMonthsToSave);
		this.Controls.Add(this.chkMonthsToSave);
		this.Controls.Add(this.lblConfDomain);
		this.Controls.Add(this.linkLabelHrefForum);
		this.Controls.Add(this.btnWebConsolePath);
		this.Controls.Add(this.m_picIcon);
		this.Controls.Add(this.lblWarnAddSnap);
		this.Controls.Add(this.lblSMTPPort);
		this.Controls.Add(this.m_tbSavePath);
		this.Controls.Add(this.lblSavePath);
		this.Controls.Add(this.m_tbADDomain);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.m_chkTaskScheduled);
		this.Controls.Add(this.m_btnOK);
		this.Controls.Add(this.lblMail);
		this.Controls.Add(this.m_btnCancel);
		this.Controls.Add(this.m_Hline);
		this.Controls.Add(this.cbSMTPPort);
		this.Controls.Add(this.lblSaveTo2);
		this.Controls.Add(this.lblEmailTo);
		this.Controls.Add(this.lblSaveTo);
		this.Controls.Add(this.m_tbSMTPServer);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.Name = "MainForm";
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Tag = "Hint";
		this.Text = "Examplesoft Auditor configuration for Active Directory";
		this.Shown += new System.EventHandler(this.MainForm_Shown);
		((System.ComponentModel.ISupportInitialize)(this.m_picIcon)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion
}
