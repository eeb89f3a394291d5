using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Management;
using System.Windows.Forms;

/// <summary>
/// Wizard page that checks and, where needed, assigns the policy rights for one DOMAIN\name
/// account. It covers the computer domain, and also the user domain when there are two domains and
/// the user policy is enabled.
/// </summary>
public sealed class PolicyAssignmentForm : PolicyWizardPage
{
    #region Private fields and variables

    private List<string> repositoryVolume;
    private Label labelTitle;
    private Label labelDescription;
    private Label labelStatus;
    private Button buttonAssign;
    private Button buttonCheck;
    private TextBox textBoxAccount;
    private Label labelAccount;
    private Label labelCheckInfo;
    private Label labelAssignInfo;
    private bool m_policyValid = false;
    /// <summary>
    /// m_checked and m_assigned drive OnNext. Check sets m_checked and clears m_assigned. Assign
    /// sets m_assigned and leaves m_checked as it was.
    /// </summary>
    private bool m_assigned = false;
    private bool m_checked = false;
    /// <summary>
    /// True when the last check found that domain's policy already in place. Assign then skips that
    /// domain.
    /// </summary>
    private bool m_computerCheckResult = false;
    private bool m_userCheckResult = false;
    private string m_computerError = string.Empty;
    private string m_userError = string.Empty;
    private bool m_computerCriticalError = false;
    private bool m_userCriticalError = false;
    private IContainer components = null;

    #endregion

    public PolicyAssignmentForm()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Runs each time the page is shown. All check and assign state and the computer entries are
    /// reset, and Assign stays disabled until a check finds work to do.
    /// </summary>
    private void OnActivate(object sender, CancelEventArgs e)
    {
        try
        {
            this.m_assigned = false;
            this.m_checked = false;
            this.GetWizardData().ComputerEntries.Clear();
            this.labelStatus.Text = MessageText.ReadyStatus();
            this.repositoryVolume = this.GetWizardData().GetVolumes();

            this.m_policyValid = false;
            this.buttonAssign.Enabled = false;
            this.m_assigned = false;

            string adminName = string.Empty;
            bool hasTaskAdmin = this.HasTaskAdmin();
            if (hasTaskAdmin)
            {
                adminName = EllaVan.ChangeReporterProviderLib.Shared_Methods.GetTaskAdmin(this.GetWizardData().ComputerDomain);
            }
            else
            {
                adminName = System.Environment.UserDomainName + StringTable.Get(638457612) + System.Environment.UserName;
            }

            // This covers the second GetTaskAdmin call coming back empty even though
            // HasTaskAdmin's own call did not.
            if (string.IsNullOrEmpty(adminName))
            {
                Trace.TraceWarning(StringTable.Get(638466817));
                adminName = System.Environment.UserDomainName + StringTable.Get(638457612) + System.Environment.UserName;
            }

            this.textBoxAccount.Text = adminName;
            this.SetNextPage(PageId.Settings);
        }
        catch (Exception ex)
        {
            // Any failure while preparing the page aborts the whole wizard.
            Trace.TraceError(StringTable.Get(638466516) + ex.Message);
            Trace.TraceError(StringTable.Get(638466494) + ex.StackTrace);
            this.AbortWizard(ex.Message);
        }
    }

    private bool HasTaskAdmin()
    {
        string result = EllaVan.ChangeReporterProviderLib.Shared_Methods.GetTaskAdmin(this.GetWizardData().ComputerDomain);
        return !string.IsNullOrEmpty(result);
    }

    /// <summary>
    /// There are three cases. If neither Check nor Assign was pressed, the step counts as skipped.
    /// If Assign was pressed, the account is confirmed again before leaving. If Check was last, a
    /// check that did not pass also counts as skipped.
    /// </summary>
    private void OnNext(object sender, ValidationCancelEventArgs e)
    {
        if (!(this.m_checked || this.m_assigned))
        {
            this.GetWizardData().PolicyAssignmentSkipped = true;
            this.GetWizardData().PolicyPageCompleted = true;
            this.SetNextPage(PageId.Finish);
            return;
        }

        // Given the test above, this branch is reached only when m_assigned is true. The account
        // text may have been edited since Assign, so it is validated again, and the page stays
        // when ConfirmAccount refuses.
        if (!this.m_checked || this.m_assigned)
        {
            if (string.IsNullOrEmpty(this.textBoxAccount.Text))
            {
                this.ShowInvalidAccount();
                e.SetValidationMessage(StringTable.Get(638464410));
                return;
            }

            if (this.ConfirmAccount(this.textBoxAccount.Text))
            {
                this.SetNextPage(PageId.Finish);
                this.GetWizardData().PolicyPageCompleted = true;
            }
            return;
        }

        if (!this.m_policyValid)
        {
            this.GetWizardData().PolicyAssignmentSkipped = true;
        }
        this.GetWizardData().PolicyPageCompleted = true;
        this.SetNextPage(PageId.Finish);
    }

    private void OnBack(object sender, ValidationCancelEventArgs e)
    {
        e.SetValidationMessage(StringTable.Get(638455975));
        this.SetNextPage(PageId.Finish);
    }

    private void ShowInvalidAccount()
    {
        MessageBox.Show(MessageText.InvalidAccount(), MessageText.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Checks the account format and looks the account up in the computer and user domains
    /// </summary>
    /// <returns>true - the account may be used, false - stop</returns>
    private bool ConfirmAccount(string account)
    {
        bool succeeded = false;
        bool notFound = false;

        succeeded = this.ValidateAccountFormat(account);
        if (!succeeded)
        {
            return false;
        }

        // Finding the account in the computer domain ends the search. A lookup that threw stops
        // with an error. If the account is not found, the search moves to the user domain (two
        // domains only), then to a Yes/No question whose default is No. Only an explicit No
        // rejects the account.
        succeeded = this.FindAccount(account, this.GetWizardData().ComputerDomainPath, ref notFound);
        if (!notFound)
        {
            return true;
        }
        if (!succeeded)
        {
            this.ShowInvalidAccount();
            return false;
        }

        if (!this.GetWizardData().SingleDomain)
        {
            succeeded = this.FindAccount(account, this.GetWizardData().UserDomainPath, ref notFound);
            if (!notFound)
            {
                return true;
            }
            if (!succeeded)
            {
                this.ShowInvalidAccount();
                return false;
            }
        }

        DialogResult answer = MessageBox.Show(MessageText.AccountNotFoundQuestion(), MessageText.ErrorCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
        return answer != DialogResult.No;
    }

    /// <summary>
    /// Leaves no install or configure step pending and hands the message to the Finish page.
    /// ErrorPage uses the same string as this page's Name.
    /// </summary>
    private void AbortWizard(string message)
    {
        this.GetWizardData().SetRunning(false);
        this.GetWizardData().PolicyAssigned = false;
        this.GetWizardData().InstallPending = false;
        this.GetWizardData().ConfigurePending = false;
        this.GetWizardData().HasError = true;
        this.GetWizardData().ErrorMessage = message;
        this.GetWizardData().ErrorPage = StringTable.Get(638464410);
        this.SetNextPage(PageId.Finish);
        this.GetWizardData().SetAction(ActionKind.Abort);
    }

    /// <summary>
    /// Reads the OS description of computerName over WMI, matching property names
    /// case-insensitively and using the first object with a non-empty name. The result joins name,
    /// extra, version and service pack with separators, skipping empty parts. It is empty when no
    /// name is found, and a failed query is only traced.
    /// </summary>
    private string GetOsDescription(string computerName)
    {
        string osName = string.Empty;
        string osVersion = string.Empty;
        string osServicePack = string.Empty;
        string osExtra = string.Empty;
        string result = string.Empty;
        try
        {
            ManagementScope scope = new ManagementScope(StringTable.Get(638466294) + computerName + StringTable.Get(638466255));
            scope.Connect();
            ObjectQuery query = new ObjectQuery(StringTable.Get(638466265));
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    foreach (PropertyData property in managementObject.Properties)
                    {
                        if (string.Compare(property.Name, StringTable.Get(638466227), true) == 0)
                        {
                            osName = property.Value as string;
                        }
                        else if (string.Compare(property.Name, StringTable.Get(638466177), true) == 0)
                        {
                            osVersion = property.Value as string;
                        }
                        else if (string.Compare(property.Name, StringTable.Get(638466194), true) == 0)
                        {
                            osServicePack = property.Value as string;
                        }
                        else if (string.Compare(property.Name, StringTable.Get(638466175), true) == 0)
                        {
                            osExtra = property.Value as string;
                        }
                    }
                    if (!string.IsNullOrEmpty(osName))
                    {
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(osName))
                {
                    result = osName;
                    if (!string.IsNullOrEmpty(osExtra))
                        result = result + StringTable.Get(638456865) + osExtra;
                    if (!string.IsNullOrEmpty(osVersion))
                        result = result + StringTable.Get(638456865) + osVersion;
                    if (!string.IsNullOrEmpty(osServicePack))
                        result = result + StringTable.Get(638466114) + osServicePack;
                }
                else
                {
                    result = string.Empty;
                }
                return result;
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            return string.IsNullOrEmpty(result) ? string.Empty : result;
        }
    }

    /// <summary>
    /// Assigns the policy, then bumps the GPO version and forces a refresh on the first domain
    /// controller whose entry has no error. The return value comes from AssignPolicy alone; a
    /// failed refresh only sets updated to false and adds updateError to errors. When no entry is
    /// error-free or RefreshFlags is 0, updated keeps the caller's value.
    /// </summary>
    private bool ApplyPolicy(string domain, string account, ArrayList policyData, List<PolicyEntry> entries, ArrayList errors, ArrayList warnings, ref bool updated, EllaVanLib.GPO.Policy policy)
    {
        bool result = PolicyHelper.AssignPolicy(domain, account, entries, errors, warnings);
        string updateError = string.Empty;
        string serverName = string.Empty;

        foreach (PolicyEntry entry in entries)
        {
            if (!entry.HasError())
            {
                serverName = entry.ServerName();
                break;
            }
        }

        if (!string.IsNullOrEmpty(serverName))
        {
            if (PolicyHelper.RefreshFlags != 0)
            {
                string reason = StringTable.Get(638466091);
                EllaVanLib.GPO.GPOClass.IncrementGPVer(domain, serverName, policy.Policy_ID, EllaVanLib.GPO.Configuration.Computer, reason);
                string osDescription = this.GetOsDescription(serverName);
                if (string.IsNullOrEmpty(osDescription))
                {
                    updated = EllaVanLib.GPO.GPOClass.GP_Update(serverName, ref updateError);
                }
                else if (osDescription.Contains(StringTable.Get(638466544)))
                {
                    updated = EllaVanLib.GPO.GPOClass.GP2000_Update(serverName, ref updateError);
                }
                else
                {
                    updated = EllaVanLib.GPO.GPOClass.GP_Update(serverName, ref updateError);
                }
            }
            else
            {
                this.ClearPendingStatus(entries);
            }
        }

        // Pending-update statuses are cleared only when the refresh worked or none was run.
        if (!updated)
        {
            errors.Add(updateError);
        }
        else
        {
            this.ClearPendingStatus(entries);
        }
        return result;
    }

    /// <summary>
    /// Blanks only statuses containing the pending-update text; every other status is kept.
    /// </summary>
    private void ClearPendingStatus(List<PolicyEntry> entries)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].Status().Contains(MessageText.PendingUpdateStatus()))
            {
                entries[i].SetStatus(string.Empty);
            }
        }
    }

    private void buttonAssign_Click(object sender, EventArgs e)
    {
        try
        {
            if (string.IsNullOrEmpty(this.textBoxAccount.Text))
            {
                this.ShowInvalidAccount();
                return;
            }

            if (!this.ConfirmAccount(this.textBoxAccount.Text))
            {
                return;
            }

            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            bool computerResult = true;
            bool userResult = true;
            bool computerUpdated = true;
            bool userUpdated = true;

            // Critical flags and messages are reset first, so a result from an earlier run cannot
            // abort this one.
            this.m_assigned = true;
            this.m_computerCriticalError = false;
            this.m_userCriticalError = false;
            this.m_computerError = string.Empty;
            this.m_userError = string.Empty;

            // A domain whose last check passed is not assigned again.
            if (!this.m_computerCheckResult)
            {
                computerResult = this.ApplyPolicy(this.GetWizardData().ComputerDomain, this.textBoxAccount.Text, this.GetWizardData().ComputerPolicyData,
                    this.GetWizardData().ComputerEntries, this.GetWizardData().ErrorList, this.GetWizardData().WarningList, ref computerUpdated, this.GetWizardData().ComputerPolicy);
                // CriticalError is shared PolicyHelper state, so it is read straight after each
                // call, before the next call replaces it.
                this.m_computerCriticalError = PolicyHelper.CriticalError;
                this.m_computerError = PolicyHelper.CriticalErrorMessage;
            }

            // The user domain is skipped after a computer critical error, and userResult then
            // stays true.
            if (!this.m_computerCriticalError && !this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled && !this.m_userCheckResult)
            {
                userResult = this.ApplyPolicy(this.GetWizardData().UserDomain, this.textBoxAccount.Text, this.GetWizardData().UserPolicyData,
                    this.GetWizardData().UserEntries, this.GetWizardData().ErrorList, this.GetWizardData().WarningList, ref userUpdated, this.GetWizardData().UserPolicy);
                this.m_userCriticalError = PolicyHelper.CriticalError;
                this.m_userError = PolicyHelper.CriticalErrorMessage;
            }

            if (!this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled)
            {
                computerResult = computerResult && userResult;
            }

            // Assign is disabled after success and after a non-critical failure, so another
            // attempt needs a new Check.
            if (computerResult)
            {
                MessageBox.Show(this, MessageText.PolicyAssigned(), StringTable.Get(638466507), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                this.m_policyValid = true;
                this.GetWizardData().PolicyAssigned = true;
                this.buttonAssign.Enabled = false;
            }
            else if (this.m_computerCriticalError)
            {
                this.AbortWizard(this.m_computerError);
            }
            else if (!this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled && this.m_userCriticalError)
            {
                this.AbortWizard(this.m_userError);
            }
            else
            {
                this.buttonAssign.Enabled = false;
                this.m_policyValid = false;
                this.GetWizardData().PolicyAssigned = false;
                MessageBox.Show(MessageText.PolicyAssignFailed(), StringTable.Get(638467909), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            Cursor.Current = cursor;
        }
        catch (Exception ex)
        {
            Trace.TraceError(StringTable.Get(638466516) + ex.Message);
            Trace.TraceError(StringTable.Get(638466494) + ex.StackTrace);
            this.AbortWizard(ex.Message);
        }
    }

    /// <summary>
    /// Accepts exactly one backslash: "CORP\svc" passes, while "svc" and "a\b\c" fail. Either side
    /// may be empty.
    /// </summary>
    private bool ValidateAccountFormat(string account)
    {
        string[] parts = account.Split('\\');
        if (parts.Length != 2)
        {
            this.ShowInvalidAccount();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Searches domainPath for the name after the backslash; the account's domain part is not used.
    /// Returns false only when the lookup throws. notFound is then true unless FindOne had already
    /// returned a result.
    /// </summary>
    private bool FindAccount(string account, string domainPath, ref bool notFound)
    {
        SearchResult result = null;
        try
        {
            string[] parts = account.Split('\\');
            using (DirectoryEntry entry = new DirectoryEntry(StringTable.Get(638457214) + domainPath))
            using (DirectorySearcher searcher = new DirectorySearcher(entry))
            {
                searcher.Filter = StringTable.Get(638466435) + EscapeLdapFilterValue(parts[1]) + StringTable.Get(638466404);
                result = searcher.FindOne();
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(StringTable.Get(638466516) + ex.Message);
            Trace.TraceError(StringTable.Get(638466494) + ex.StackTrace);
            notFound = result == null;
            return false;
        }
        notFound = result == null;
        return true;
    }

    /// <summary>
    /// Escapes filter metacharacters so the typed name is matched literally: "a*(b)" becomes
    /// "a\2a\28b\29". Each input character is handled once, so the backslashes added here are never
    /// escaped again.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        foreach (char c in value)
        {
            switch (c)
            {
                case '\\':
                    builder.Append("\\5c");
                    break;
                case '*':
                    builder.Append("\\2a");
                    break;
                case '(':
                    builder.Append("\\28");
                    break;
                case ')':
                    builder.Append("\\29");
                    break;
                case '\0':
                    builder.Append("\\00");
                    break;
                default:
                    builder.Append(c);
                    break;
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Returns true when some entry without errors still lacks a setting
    /// </summary>
    private bool NeedsAssignment(List<PolicyEntry> entries)
    {
        // An empty list counts as all errors (0 >= 0) and returns false.
        int errorCount = 0;
        foreach (PolicyEntry entry in entries)
        {
            if (entry.HasError())
            {
                errorCount++;
            }
        }

        if (errorCount >= entries.Count)
        {
            return false;
        }

        foreach (PolicyEntry entry in entries)
        {
            // && binds tighter than ||, so an entry needs nothing when it has an error or all four
            // settings are applied.
            if (!(entry.HasError() || entry.IsFourthSettingApplied() && entry.IsThirdSettingApplied() && entry.IsFirstSettingApplied() && entry.IsSecondSettingApplied()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks without changing anything. A passing check counts as assigned, since nothing is left
    /// to apply. Otherwise Assign is enabled only if some error-free entry lacks a setting, and a
    /// report lists every entry.
    /// </summary>
    private void buttonCheck_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(this.textBoxAccount.Text))
        {
            this.ShowInvalidAccount();
            return;
        }

        if (!this.ConfirmAccount(this.textBoxAccount.Text))
        {
            return;
        }

        Cursor cursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;

        string computerPolicyId = this.GetWizardData().ComputerPolicy.Policy_ID;
        string userPolicyId = string.Empty;
        // The user policy id is read only when the user domain takes part.
        if (!this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled)
        {
            userPolicyId = this.GetWizardData().UserPolicy.Policy_ID;
        }

        this.m_checked = true;
        this.m_assigned = false;

        this.m_computerCheckResult = PolicyHelper.CheckPolicy(this.GetWizardData().ComputerDomain, computerPolicyId, this.textBoxAccount.Text, this.GetWizardData().ComputerEntries,
            this.GetWizardData().ComputerPolicyData, this.GetWizardData().ComputerCheckData, this.GetWizardData().ErrorList, this.GetWizardData().WarningList);
        this.m_computerCriticalError = PolicyHelper.CriticalError;
        this.m_computerError = PolicyHelper.CriticalErrorMessage;

        // After a computer critical error the user check is skipped and m_userCheckResult keeps
        // its earlier value. m_policyValid below ignores it in that case.
        if (!this.m_computerCriticalError && !this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled)
        {
            this.m_userCheckResult = PolicyHelper.CheckPolicy(this.GetWizardData().UserDomain, userPolicyId, this.textBoxAccount.Text, this.GetWizardData().UserEntries,
                this.GetWizardData().UserPolicyData, this.GetWizardData().UserCheckData, this.GetWizardData().ErrorList, this.GetWizardData().WarningList);
            this.m_userCriticalError = PolicyHelper.CriticalError;
            this.m_userError = PolicyHelper.CriticalErrorMessage;
        }

        this.m_policyValid = this.m_computerCheckResult;
        if (!this.m_computerCriticalError && !this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled)
        {
            this.m_policyValid = this.m_computerCheckResult && this.m_userCheckResult;
        }

        if (this.m_policyValid)
        {
            MessageBox.Show(this, MessageText.PolicyCheckPassed(), StringTable.Get(638466507), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            this.GetWizardData().PolicyAssigned = true;
            this.buttonAssign.Enabled = false;
        }
        else if (this.m_computerCriticalError)
        {
            this.AbortWizard(this.m_computerError);
        }
        else
        {
            if (this.NeedsAssignment(this.GetWizardData().ComputerEntries))
            {
                this.buttonAssign.Enabled = true;
            }

            if (!this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled)
            {
                // The computer entries may already have enabled Assign here; a user critical error
                // still aborts before any report is shown.
                if (this.m_userCriticalError)
                {
                    this.AbortWizard(this.m_userError);
                    return;
                }

                if (this.NeedsAssignment(this.GetWizardData().UserEntries))
                {
                    this.buttonAssign.Enabled = true;
                }
            }

            string title = MessageText.CheckReportTitle();
            ReportDialog dialog;
            // Both domains' entries go into one report, so all controllers are listed together.
            if (!this.GetWizardData().SingleDomain && this.GetWizardData().UserPolicyEnabled)
            {
                List<PolicyEntry> allEntries = new List<PolicyEntry>();
                allEntries.AddRange(this.GetWizardData().ComputerEntries);
                allEntries.AddRange(this.GetWizardData().UserEntries);
                dialog = new ReportDialog(allEntries, title);
                dialog.ShowDialog(this);
            }
            else
            {
                dialog = new ReportDialog(this.GetWizardData().ComputerEntries, title);
                dialog.ShowDialog(this);
            }
            dialog.Dispose();
        }

        Cursor.Current = cursor;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(PolicyAssignmentForm));
        this.labelTitle = new Label();
        this.labelDescription = new Label();
        this.labelStatus = new Label();
        this.buttonAssign = new Button();
        this.buttonCheck = new Button();
        this.textBoxAccount = new TextBox();
        this.labelAccount = new Label();
        this.labelCheckInfo = new Label();
        this.labelAssignInfo = new Label();
        this.SuspendLayout();
        // 
        // labelTitle
        // 
        this.labelTitle.Font = new System.Drawing.Font(StringTable.Get(638457791), 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.labelTitle.Location = new System.Drawing.Point(170, 10);
        this.labelTitle.Name = StringTable.Get(638456766);
        this.labelTitle.Size = new System.Drawing.Size(315, 52);
        this.labelTitle.TabIndex = 35;
        this.labelTitle.Text = StringTable.Get(638466375);
        // 
        // labelDescription
        // 
        this.labelDescription.Location = new System.Drawing.Point(171, 46);
        this.labelDescription.Name = StringTable.Get(638456060);
        this.labelDescription.Size = new System.Drawing.Size(315, 41);
        this.labelDescription.TabIndex = 38;
        this.labelDescription.Tag = resources.GetString(StringTable.Get(638466347));
        this.labelDescription.Text = StringTable.Get(638466356);
        // 
        // labelStatus
        // 
        this.labelStatus.Location = new System.Drawing.Point(171, 273);
        this.labelStatus.Name = StringTable.Get(638456101);
        this.labelStatus.Size = new System.Drawing.Size(315, 30);
        this.labelStatus.TabIndex = 39;
        this.labelStatus.Text = StringTable.Get(638461607);
        // 
        // buttonAssign
        // 
        this.buttonAssign.Enabled = false;
        this.buttonAssign.Location = new System.Drawing.Point(402, 242);
        this.buttonAssign.Name = StringTable.Get(638461511);
        this.buttonAssign.Size = new System.Drawing.Size(75, 23);
        this.buttonAssign.TabIndex = 40;
        this.buttonAssign.Text = StringTable.Get(638461477);
        this.buttonAssign.UseVisualStyleBackColor = true;
        this.buttonAssign.Click += new EventHandler(this.buttonAssign_Click);
        // 
        // buttonCheck
        // 
        this.buttonCheck.Location = new System.Drawing.Point(402, 177);
        this.buttonCheck.Name = StringTable.Get(638461493);
        this.buttonCheck.Size = new System.Drawing.Size(75, 23);
        this.buttonCheck.TabIndex = 41;
        this.buttonCheck.Text = StringTable.Get(638461471);
        this.buttonCheck.UseVisualStyleBackColor = true;
        this.buttonCheck.Click += new EventHandler(this.buttonCheck_Click);
        // 
        // textBoxAccount
        // 
        this.textBoxAccount.Location = new System.Drawing.Point(255, 76);
        this.textBoxAccount.Name = StringTable.Get(638461935);
        this.textBoxAccount.Size = new System.Drawing.Size(155, 20);
        this.textBoxAccount.TabIndex = 44;
        // 
        // labelAccount
        // 
        this.labelAccount.AutoSize = true;
        this.labelAccount.Location = new System.Drawing.Point(199, 79);
        this.labelAccount.Name = StringTable.Get(638466700);
        this.labelAccount.Size = new System.Drawing.Size(50, 13);
        this.labelAccount.TabIndex = 45;
        this.labelAccount.Text = StringTable.Get(638461947);
        // 
        // labelCheckInfo
        // 
        this.labelCheckInfo.Location = new System.Drawing.Point(171, 107);
        this.labelCheckInfo.Name = StringTable.Get(638465163);
        this.labelCheckInfo.Size = new System.Drawing.Size(323, 67);
        this.labelCheckInfo.TabIndex = 46;
        this.labelCheckInfo.Tag = MessageText.HelpTag();
        this.labelCheckInfo.Text = resources.GetString(StringTable.Get(638461898));
        // 
        // labelAssignInfo
        // 
        this.labelAssignInfo.Location = new System.Drawing.Point(171, 209);
        this.labelAssignInfo.Name = StringTable.Get(638461908);
        this.labelAssignInfo.Size = new System.Drawing.Size(325, 30);
        this.labelAssignInfo.TabIndex = 47;
        this.labelAssignInfo.Tag = MessageText.HelpTag();
        this.labelAssignInfo.Text = StringTable.Get(638461865);
        // 
        // PolicyAssignmentForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.Controls.Add(this.labelAssignInfo);
        this.Controls.Add(this.labelCheckInfo);
        this.Controls.Add(this.labelAccount);
        this.Controls.Add(this.textBoxAccount);
        this.Controls.Add(this.buttonCheck);
        this.Controls.Add(this.buttonAssign);
        this.Controls.Add(this.labelStatus);
        this.Controls.Add(this.labelDescription);
        this.Controls.Add(this.labelTitle);
        this.Name = StringTable.Get(638464410);
        this.Size = new System.Drawing.Size(497, 315);
        this.RegisterBackHandler(new OperationHandler(this.OnBack));
        this.RegisterNextHandler(new OperationHandler(this.OnNext));
        this.RegisterActivateHandler(new CancelEventHandler(this.OnActivate));
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
