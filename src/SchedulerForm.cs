/*
 * Windows Forms dialog that edits an ADCRLib.CTaskInfo for scheduled report runs and registers the
 * task. The constructor copies the task's fields into the controls, and the checkbox enables or
 * disables the domain and path inputs through SetInputsEnabled. On OK the fields are validated,
 * written back into the same CTaskInfo and checked for domain auditing. After a credentials dialog
 * they are passed to CScheduledTaskMaster as a generated command line.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.DirectoryServices.Protocols;
using System.Drawing;
using System.IO;
using System.DirectoryServices;

using sessioninterfaces;
using EllaVanLib;
using EllaVanLib.TaskScheduler;

using ADCRLib;

public sealed class SchedulerForm : System.Windows.Forms.Form
{
    #region Fields

    private Button btnOk;
    private Button btnCancel;
    private Button btnEditTask;
    private CheckBox m_chkRunScheduledEnabled;
    private TextBox m_tbCTROperDomain;
    private TextBox m_tbSnapshotSpyPath;
    private Label lbCTROperDomain;
    private Label lbAccess;
    private Label lbSnapshotSpyPath;
    private Label lbwhereSettings;
    private LinkLabel lbPremissions;
    private PictureBox pictureBox1;
    private Button m_btnBrows;
    private TextBox tbSaveMonth;
    private Label m_LbMonthsToSave;
    private LinkLabel lbChangesLink;
    private Label label1;
    private Label lbSnapshotInfoLink;
    private Label label2;
    private Label label3;
    /// <summary>
    /// Owned by the caller; btnOk_Click writes the edited values back into this same object.
    /// </summary>
    private ADCRLib.CTaskInfo m_taskSettings;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #endregion
    public SchedulerForm(ADCRLib.CTaskInfo _taskSettings)
    {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();
        // Adds the About entry to the window's system menu; WndProc reacts to its menu id.
        EllaVanLib.About.AppendSystemMenu(this.Handle.ToInt32());

        this.AcceptButton = btnOk;
        this.CancelButton = btnCancel;
        m_taskSettings = _taskSettings;
        m_chkRunScheduledEnabled.Checked = m_taskSettings.bTaskScheduled;
        m_tbCTROperDomain.Text = m_taskSettings.strDomainName;
        m_tbSnapshotSpyPath.Text = m_taskSettings.strSavePath;

        // Only the full version loads the months value and hides the permissions link, the config
        // link and its caption. Otherwise tbSaveMonth keeps its designer text 1000.
        if (Program.IsFullVersion)
        {
            this.tbSaveMonth.Text = m_taskSettings.iMonthsToSave.ToString();
            lbPremissions.Visible = false;
            lbChangesLink.Visible = false;
            label1.Visible = false;

        }
       


        // Setting Checked above raises CheckedChanged only when the value differs from the default
        // false, so this call also applies the unchecked state.
        SetInputsEnabled(m_chkRunScheduledEnabled.Checked);
        this.TopMost = _taskSettings.bTopmost;
        pictureBox1.Image = MessageText.bdc().ToBitmap();

    }

    #region Form setup
    /// <summary>
    /// Split characters for SplitUserList: the command-line separator followed by one string-table
    /// entry, with each character acting as a separator on its own.
    /// </summary>
    public static string ArgumentSeparator = CmdLineParser.SEPARATOR + StringTable.bzt(638456865);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The Close button both sets DialogResult.Cancel and calls Close, and the
    /// Tasks button shows a warning when ShowPages returns false.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedulerForm));
        this.btnOk = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.btnEditTask = new System.Windows.Forms.Button();
        this.m_chkRunScheduledEnabled = new System.Windows.Forms.CheckBox();
        this.m_tbCTROperDomain = new System.Windows.Forms.TextBox();
        this.lbCTROperDomain = new System.Windows.Forms.Label();
        this.lbAccess = new System.Windows.Forms.Label();
        this.lbSnapshotSpyPath = new System.Windows.Forms.Label();
        this.m_tbSnapshotSpyPath = new System.Windows.Forms.TextBox();
        this.m_btnBrows = new System.Windows.Forms.Button();
        this.lbwhereSettings = new System.Windows.Forms.Label();
        this.lbPremissions = new System.Windows.Forms.LinkLabel();
        this.pictureBox1 = new System.Windows.Forms.PictureBox();
        this.tbSaveMonth = new System.Windows.Forms.TextBox();
        this.m_LbMonthsToSave = new System.Windows.Forms.Label();
        this.lbChangesLink = new System.Windows.Forms.LinkLabel();
        this.label1 = new System.Windows.Forms.Label();
        this.lbSnapshotInfoLink = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        this.SuspendLayout();
        // 
        // btnOk
        // 
        this.btnOk.Location = new System.Drawing.Point(177, 206);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 25;
        this.btnOk.Text = "&OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(258, 206);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 26;
        this.btnCancel.Text = "&Close";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new System.EventHandler(delegate(object o, System.EventArgs e)
            {
                this.Close();
            });
        // 
        // btnEditTask
        // 
        this.btnEditTask.Location = new System.Drawing.Point(258, 177);
        this.btnEditTask.Name = "btnEditTask";
        this.btnEditTask.Size = new System.Drawing.Size(75, 23);
        this.btnEditTask.TabIndex = 14;
        this.btnEditTask.Text = "Tas&ks...";
        this.btnEditTask.UseVisualStyleBackColor = true;
        this.btnEditTask.Click += new System.EventHandler(delegate(object o, System.EventArgs e)
        {
            bool retcode = CScheduledTaskMaster.ShowPages();
            if (!retcode)
            {
                MessageBox.Show(MessageText.bhb(), MessageText.bdk(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        });

        // 
        // m_chkRunScheduledEnabled
        // 
        this.m_chkRunScheduledEnabled.AutoSize = true;
        this.m_chkRunScheduledEnabled.Location = new System.Drawing.Point(12, 55);
        this.m_chkRunScheduledEnabled.Name = "m_chkRunScheduledEnabled";
        this.m_chkRunScheduledEnabled.Size = new System.Drawing.Size(177, 17);
        this.m_chkRunScheduledEnabled.TabIndex = 1;
        this.m_chkRunScheduledEnabled.Text = "Run this report on &schedule >>";
        this.m_chkRunScheduledEnabled.UseVisualStyleBackColor = true;
        this.m_chkRunScheduledEnabled.CheckedChanged += new System.EventHandler(delegate(object o, System.EventArgs e)
        {
            SetInputsEnabled(m_chkRunScheduledEnabled.Checked);
        });
        // 
        // m_tbCTROperDomain
        // 
        this.m_tbCTROperDomain.Location = new System.Drawing.Point(154, 78);
        this.m_tbCTROperDomain.Name = "m_tbCTROperDomain";
        this.m_tbCTROperDomain.Size = new System.Drawing.Size(177, 20);
        this.m_tbCTROperDomain.TabIndex = 3;
        // 
        // lbCTROperDomain
        // 
        this.lbCTROperDomain.AutoSize = true;
        this.lbCTROperDomain.Location = new System.Drawing.Point(28, 127);
        this.lbCTROperDomain.Name = "lbCTROperDomain";
        this.lbCTROperDomain.Size = new System.Drawing.Size(95, 13);
        this.lbCTROperDomain.TabIndex = 5;
        this.lbCTROperDomain.Text = "&Save report to:";
        // 
        // lbAccess
        // 
        this.lbAccess.AutoSize = true;
        this.lbAccess.Location = new System.Drawing.Point(28, 81);
        this.lbAccess.Name = "lbAccess";
        this.lbAccess.Size = new System.Drawing.Size(97, 13);
        this.lbAccess.TabIndex = 2;
        this.lbAccess.Text = "&Monitor domain:";
        // 
        // lbSnapshotSpyPath
        // 
        this.lbSnapshotSpyPath.AutoSize = true;
        this.lbSnapshotSpyPath.Location = new System.Drawing.Point(28, 182);
        this.lbSnapshotSpyPath.Name = "lbSnapshotSpyPath";
        this.lbSnapshotSpyPath.Size = new System.Drawing.Size(161, 13);
        this.lbSnapshotSpyPath.TabIndex = 13;
        this.lbSnapshotSpyPath.Text = "History data sa&ved every month:";
        // 
        // m_tbSnapshotSpyPath
        // 
        this.m_tbSnapshotSpyPath.Location = new System.Drawing.Point(154, 124);
        this.m_tbSnapshotSpyPath.Name = "m_tbSnapshotSpyPath";
        this.m_tbSnapshotSpyPath.Size = new System.Drawing.Size(152, 20);
        this.m_tbSnapshotSpyPath.TabIndex = 6;
        // 
        // m_btnBrows
        // 
        this.m_btnBrows.Location = new System.Drawing.Point(308, 122);
        this.m_btnBrows.Name = "m_btnBrows";
        this.m_btnBrows.Size = new System.Drawing.Size(25, 23);
        this.m_btnBrows.TabIndex = 7;
        this.m_btnBrows.Text = "...";
        this.m_btnBrows.UseVisualStyleBackColor = true;
        this.m_btnBrows.Click += new System.EventHandler(m_btnBrows_Click);
        // 
        // lbwhereSettings
        // 
        this.lbwhereSettings.AutoSize = true;
        this.lbwhereSettings.Location = new System.Drawing.Point(9, 232);
        this.lbwhereSettings.Name = "lbwhereSettings";
        this.lbwhereSettings.Size = new System.Drawing.Size(192, 13);
        this.lbwhereSettings.TabIndex = 26;
        this.lbwhereSettings.Text = "Check license and contact informaton";
        // 
        // lbPremissions
        // 
        this.lbPremissions.AutoSize = true;
        this.lbPremissions.Location = new System.Drawing.Point(9, 267);
        this.lbPremissions.Name = "lbPremissions";
        this.lbPremissions.Size = new System.Drawing.Size(194, 13);
        this.lbPremissions.TabIndex = 29;
        this.lbPremissions.TabStop = true;
        this.lbPremissions.Text = "View required permissions at the website";
        this.lbPremissions.Click += new System.EventHandler(delegate(object o, System.EventArgs e)
        {
            this.lbPremissions.LinkVisited = true;

            try
            {
                System.Diagnostics.Process.Start(StringTable.bzt(638456779));
            }
            catch (System.Exception)
            {
            }
        });

        // 
        // pictureBox1
        // 
        this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
        this.pictureBox1.Location = new System.Drawing.Point(12, 12);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Size = new System.Drawing.Size(32, 32);
        this.pictureBox1.TabIndex = 31;
        this.pictureBox1.TabStop = false;
        // 
        // tbSaveMonth
        // 
        this.tbSaveMonth.Enabled = false;
        this.tbSaveMonth.Location = new System.Drawing.Point(154, 150);
        this.tbSaveMonth.Name = "tbSaveMonth";
        this.tbSaveMonth.Size = new System.Drawing.Size(35, 20);
        this.tbSaveMonth.TabIndex = 9;
        this.tbSaveMonth.Text = "1000";
        // 
        // m_LbMonthsToSave
        // 
        this.m_LbMonthsToSave.AutoSize = true;
        this.m_LbMonthsToSave.Location = new System.Drawing.Point(195, 153);
        this.m_LbMonthsToSave.Name = "m_LbMonthsToSave";
        this.m_LbMonthsToSave.Size = new System.Drawing.Size(47, 13);
        this.m_LbMonthsToSave.TabIndex = 10;
        this.m_LbMonthsToSave.Text = "months";
        // 
        // lbChangesLink
        // 
        this.lbChangesLink.AutoSize = true;
        this.lbChangesLink.Location = new System.Drawing.Point(187, 250);
        this.lbChangesLink.Name = "lbChangesLink";
        this.lbChangesLink.Size = new System.Drawing.Size(86, 13);
        this.lbChangesLink.TabIndex = 28;
        this.lbChangesLink.TabStop = true;
        this.lbChangesLink.Text = "click to edit config";
        this.lbChangesLink.Click += new System.EventHandler(this.OpenFileLink_Click);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(8, 250);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(177, 13);
        this.label1.TabIndex = 27;
        this.label1.Text = "To configure monitoring settings :";
        // 
        // lbSnapshotInfoLink
        // 
        this.lbSnapshotInfoLink.AutoSize = true;
        this.lbSnapshotInfoLink.Location = new System.Drawing.Point(113, 103);
        this.lbSnapshotInfoLink.Name = "lbSnapshotInfoLink";
        this.lbSnapshotInfoLink.Size = new System.Drawing.Size(217, 13);
        this.lbSnapshotInfoLink.TabIndex = 4;
        this.lbSnapshotInfoLink.Text = "desktop\\First data report (first diagram) on ";
        // 
        // label2
        // 
        this.label2.Location = new System.Drawing.Point(50, 9);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(283, 35);
        this.label2.TabIndex = 0;
        this.label2.Text = "Specify the domain to be monitored by ADCR and set frequency of scheduled task ru" +
            "ns. Larger history file require more disk space. ";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(27, 153);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(112, 13);
        this.label3.TabIndex = 32;
        this.label3.Text = "Save changes latest:";
        // 
        // SchedulerForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.ClientSize = new System.Drawing.Size(344, 294);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.lbSnapshotInfoLink);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.lbChangesLink);
        this.Controls.Add(this.m_LbMonthsToSave);
        this.Controls.Add(this.tbSaveMonth);
        this.Controls.Add(this.lbPremissions);
        this.Controls.Add(this.m_btnBrows);
        this.Controls.Add(this.pictureBox1);
        this.Controls.Add(this.lbwhereSettings);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.m_tbSnapshotSpyPath);
        this.Controls.Add(this.lbCTROperDomain);
        this.Controls.Add(this.m_tbCTROperDomain);
        this.Controls.Add(this.lbAccess);
        this.Controls.Add(this.m_chkRunScheduledEnabled);
        this.Controls.Add(this.lbSnapshotSpyPath);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnEditTask);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.Name = "FrmMonitoring";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Change Auditor for Active Directory";
        this.Shown += new System.EventHandler(delegate(object o, System.EventArgs e)
        {
            this.Activate();

        });
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Only the domain and save-path boxes and their captions follow the checkbox; tbSaveMonth, the
    /// browse button and the Tasks button are left as they are.
    /// </summary>
    protected void SetInputsEnabled(bool bEnabled)
    {
        m_tbCTROperDomain.Enabled = bEnabled;
        lbAccess.Enabled = bEnabled;
        lbCTROperDomain.Enabled = bEnabled;
        m_tbSnapshotSpyPath.Enabled = bEnabled;
        label2.Enabled = bEnabled;
    }
    #endregion

    #region Helpers

    // Check UserList
    private static ArrayList SplitUserList(string userList)
    {
        // Runs of separators produce no empty items.
        string[] words = userList.Split(ArgumentSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        return new ArrayList(words);
    }


    /// <summary>
    /// Returns false with errMsg set to a fixed message when any step throws; the exception text
    /// goes only to the trace. GetDomainParameters supplies the root for GetDomainSecurity, whose
    /// strADDSrcRoot output is what IsAuditEnabledForObject checks; the other outputs are not read.
    /// </summary>
    private bool IsDomainAuditEnabled(string domainName, ref string errMsg)
    {
        ADDUMPLib.IADDumper dump = null;
        bool auditEnabled = false;
        errMsg = string.Empty;

        Cursor wait_cursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            dump = ADSnapshot.CreateADDumper();

            // Get Domain Security
            string adsrcRoot = string.Empty;
            string sdomainName = string.Empty;
            AD_Utils.GetDomainParameters(domainName, ref adsrcRoot, ref sdomainName);

            string strADDSrcRoot, strADDPassword, strADDCheckPass, strMessage, strMode;

            dump.GetDomainSecurity(adsrcRoot, out strADDSrcRoot, out strADDPassword, out strADDCheckPass, out strMessage, out strMode);

            auditEnabled = ChangeReportGenerator.IsAuditEnabledForObject(strADDSrcRoot, domainName, ref errMsg, true);
        }
        catch (Exception exc)
        {
            errMsg = MessageText.bhd();
            System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638464551) + domainName + StringTable.bzt(638457965) + exc.Message);
        }
        // Restored after the catch, so the wait cursor is cleared on both the success and the
        // failure path.
        Cursor.Current = wait_cursor;

        return auditEnabled;
    }

    #endregion

    private void btnOk_Click(object sender, System.EventArgs e)
    {
        // Validation runs only when scheduling is on; an unchecked form saves whatever the fields
        // contain.
        if (this.m_chkRunScheduledEnabled.Checked && !(this.CheckFields()))
            return;

        // Save changes
        this.m_taskSettings.bTaskScheduled = m_chkRunScheduledEnabled.Checked;
        // The settings object is updated before the audit check and the credential prompt, so it
        // keeps the new values even if the user then cancels.
        this.m_taskSettings.strDomainName = m_tbCTROperDomain.Text;
        this.m_taskSettings.strSavePath = m_tbSnapshotSpyPath.Text;
        if (Program.IsFullVersion)
        {
            this.m_taskSettings.iMonthsToSave = System.Convert.ToInt32(tbSaveMonth.Text);
        }

        string errMsg = string.Empty;
        bool auditEnabled;


        // check if the service can be run for this domain, othewise - message
        auditEnabled = IsDomainAuditEnabled(m_taskSettings.strDomainName, ref errMsg);

        // A failed audit check only warns; the save still continues to the credential prompt.
        if (!auditEnabled)
        {
            string strMessage = string.IsNullOrEmpty(errMsg) ? MessageText.bfh() : errMsg;
            MessageBox.Show(strMessage, MessageText.bmu(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        CredentialForm credentialForm = new CredentialForm(MessageText.bez(), MessageText.bey());
        credentialForm.ShowAccountHint = true;
        if (credentialForm.ShowDialog(this) == DialogResult.OK)
        {
            string taskError = string.Empty;
            // taskError can be non-empty even when saved is true; that case shows a warning
            // instead of the success message.
            bool saved = CScheduledTaskMaster.SetScheduledTaskInfo(CmdLineParser.GenerateCmdLine(m_taskSettings), m_taskSettings.bTaskScheduled, credentialForm.ctrlUserName.Text, credentialForm.ctrlPasswd.Text, ref taskError);
            if (saved)
            {
                if (taskError.Length > 0)
                {
                    string strMessage = string.Format(MessageText.bms(), taskError);
                    MessageBox.Show(strMessage, MessageText.bmu(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    this.Visible = false;
                    if (m_taskSettings.bTaskScheduled)
                        MessageBox.Show(MessageText.blh(), MessageText.bdk(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    else
                        MessageBox.Show(MessageText.blg(), MessageText.bdk(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                ShowSimpleErrorMessage(string.Format(MessageText.bgq(), taskError));
            }
            // Closes after any outcome once credentials were confirmed; cancelling the credential
            // dialog keeps this form open.
            this.Close();
        }
        credentialForm.Dispose();
    }

    /// <summary>
    /// Checks the fields in order and stops at the first empty one, showing its message and
    /// focusing it. An empty months box fails even though that box is disabled.
    /// </summary>
    private bool CheckFields()
    {
        bool ret = false;
        if (m_tbCTROperDomain.Text.Length == 0)
        {
            ShowSimpleErrorMessage(MessageText.bft());
            m_tbCTROperDomain.Focus();
        }
        else if (m_tbSnapshotSpyPath.Text.Length == 0)
        {
            ShowSimpleErrorMessage(MessageText.bgm());
            m_tbSnapshotSpyPath.Focus();
        }
        else if (tbSaveMonth.Text.Length == 0)
        {
            ShowSimpleErrorMessage(MessageText.bge());
            tbSaveMonth.Focus();
        }
        else ret = true;


        return ret;
    }

    private void ShowSimpleErrorMessage(string errorText)
    {
        MessageBox.Show(errorText, MessageText.bhe(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    private void linkLabel6_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            System.Diagnostics.Process.Start(StringTable.bzt(638456779));

        }
        catch (System.Exception)
        {
        }
    }

    #region user interface Functions

    private void m_btnBrows_Click(object sender, System.EventArgs e)
    {

        EllaVanLib.FolderBrowser aDirectoryDlg = new EllaVanLib.FolderBrowser();
        aDirectoryDlg.Title = StringTable.bzt(638464543);
        aDirectoryDlg.Flags = BrowseFlags.BIF_USENEWUI | BrowseFlags.BIF_STATUSTEXT | BrowseFlags.BIF_EDITBOX;

        System.Windows.Forms.DialogResult aResult = aDirectoryDlg.ShowDialog(this);

        if (aResult == System.Windows.Forms.DialogResult.OK)
        {

            m_tbSnapshotSpyPath.Text = aDirectoryDlg.DirectoryPath;
        }
    }

    private void setBackground_Click(object sender, System.EventArgs e)
    {
    }

    private void OpenFileLink_Click(object sender, System.EventArgs e)
    {
        this.lbChangesLink.LinkVisited = true;

        try
        {
            // Failure to start the target is swallowed, so an error shows nothing; the link is
            // still marked visited first.
            System.Diagnostics.Process.Start(StringTable.bzt(638465010));

        }
        catch (System.Exception)
        {
        }
    }

    protected override void WndProc(ref Message m)
    {
        try
        {
            // The base handler runs first, so every message keeps its default processing, and the
            // About dialog is shown in addition. Exceptions go to an error box instead of leaving
            // the window procedure.
            base.WndProc(ref m);

            if (m.Msg == EllaVanLib.About.WM_SYSCOMMAND)
            {
                IntPtr menuId = m.WParam;
                if (menuId.ToInt32() == EllaVanLib.About.MenuId)
                    EllaVanLib.About.Show();
                return;
            }


        }
        catch (System.Exception ex)
        {
            ShowSimpleErrorMessage(ex.Message);
        }
    }
    #endregion

}
