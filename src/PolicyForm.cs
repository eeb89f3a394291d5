using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;

using EllaVanLib.GPO;

/// <summary>
/// Question about the policy locations.
/// </summary>
public sealed class PolicyForm : PolicyWizardPage
{
    #region Fields

    /// <summary>List of user locations.</summary>
    private List<string> _locations;
    /// <summary>Title label.</summary>
    private Label uxNotLinked;
    /// <summary>Explanation label.</summary>
    private Label uxCorrect;
    /// <summary>Question label.</summary>
    private Label uxDoYouWant;
    /// <summary>Button that links the locations.</summary>
    private Button uxLink;
    /// <summary>Button that checks the locations.</summary>
    private Button uxCheck;
    /// <summary>"One of the domains cannot be accessed." label.</summary>
    private Label uxNotAccessible;

    #endregion

    #region Local data
    /// <summary>Indicates whether the selected locations are linked.</summary>
    bool locationsLinked = false;
    /// <summary>Indicates whether the link button has been pressed.</summary>
    bool linkPressed = false;
    /// <summary>Indicates whether the check button has been pressed.</summary>
    bool checkPressed = false;
    /// <summary>Indicates whether the computer locations are linked.</summary>
    bool computerLinked = false;
    /// <summary>Indicates whether the user locations are linked.</summary>
    bool userLinked = false;
    /// <summary>Computer configuration error message.</summary>
    string strConfigError = string.Empty;
    /// <summary>User configuration error message.</summary>
    string strUserError = string.Empty;
    /// <summary>Indicates a computer configuration error.</summary>
    bool computerError = false;
    /// <summary>Indicates a user configuration error.</summary>
    bool userError = false;
    /// <summary>Designer components.</summary>
    private IContainer components = null;
    #endregion

    #region CTOR
    /// <summary>
    /// Initializes a new instance of the PolicyForm class.
    /// </summary>
    public PolicyForm()
    {
        InitializeComponent();
    }
    #endregion 

    #region Methods
    /// <summary>
    /// Event handler method for the link button.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguments.</param>
    private void OnLinkClick(object sender, EventArgs e)
    {
        Cursor origCursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
        bool computerLinkResult = true;
        bool userLinkResult = true;
        bool computerRefreshResult = true;
        bool userRefreshResult = true;
        computerError = false;
        userError = false;
        strConfigError = string.Empty;
        strUserError = string.Empty;
        linkPressed = true;

        // The computer GPO ID is always read; the user GPO ID stays empty unless the user
        // configuration is deployed too (SingleDomain false and UserPolicyEnabled true), matching the
        // condition used for the user pass below.
        string cGPOID = GetWizardData().ComputerPolicy.Policy_ID;
        string uGPOID = string.Empty;
        if (!GetWizardData().SingleDomain)
        {
            if (GetWizardData().UserPolicyEnabled)
                uGPOID = GetWizardData().UserPolicy.Policy_ID;
        }

        // Locations already confirmed as linked by the check button are not linked again; in that
        // case computerLinkResult keeps its initial true and counts as success.
        if (!computerLinked)
        {
            // check if these ones are linked
            computerLinkResult = CheckLinks(GetWizardData().ComputerDomain,
                GetWizardData().ComputerLocations, GetWizardData().ComputerLocationItems,
                GetWizardData().ComputerRecords, cGPOID, ref computerRefreshResult, GetWizardData().LocationNotes,
                GetWizardData().OtherNames);
            // PolicyHelper reports errors through shared static state, so HasError and
            // ErrorMessage must be read right after each call, before the next call overwrites
            // them.
            computerError = PolicyHelper.HasError;
            strConfigError = PolicyHelper.ErrorMessage;
        }

        // The user pass is skipped once the computer pass has failed, so a computer error is never
        // hidden by a later user result.
        if (!computerError)
        {
            if (!GetWizardData().SingleDomain)
            {
                if (GetWizardData().UserPolicyEnabled)
                {
                    if (!userLinked)
                    {
                        userLinkResult = CheckLinks(GetWizardData().UserDomain, 
                            GetWizardData().UserLocations, GetWizardData().UserLocationItems,
                            GetWizardData().UserRecords, uGPOID, ref userRefreshResult,
                            GetWizardData().LocationNotes, GetWizardData().OtherNames);
                        userError = PolicyHelper.HasError;
                        strUserError = PolicyHelper.ErrorMessage;
                    }
                }
            }
        }

        // Overall success needs both passes only when the user configuration is deployed;
        // otherwise the computer result alone decides.
        if (!GetWizardData().SingleDomain && GetWizardData().UserPolicyEnabled)
        {
            computerLinkResult = computerLinkResult && userLinkResult;
        }

        if (computerLinkResult)
        {
            MessageBox.Show(this, MessageText.LocationsLinked(), StringTable.Get(638466507), MessageBoxButtons.OK, 
                MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            locationsLinked = true;
            GetWizardData().LinkSuccess = true;
            // The link button stays disabled after a success so the same locations are not linked
            // twice; OnActivate is the only place in this class that resets it.
            uxLink.Enabled = false;
        }
        else
        {
            locationsLinked = false;
            GetWizardData().LinkSuccess = false;
            // A computer error takes priority over a user error, matching the order the passes ran
            // in.
            if (computerError)
            {
                GoToErrorPage(strConfigError);
            }
            else if (!GetWizardData().SingleDomain && GetWizardData().UserPolicyEnabled && userError)
            {
                GoToErrorPage(strUserError);
            }
            else
            {
                // Failure without an error from PolicyHelper keeps the user on this page with a
                // warning instead of leaving the wizard.
                locationsLinked = false;
                GetWizardData().LinkSuccess = false;
                uxLink.Enabled = false;
                MessageBox.Show(MessageText.LinkFailed(), StringTable.Get(638467909), MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }
        }
        Cursor.Current = origCursor;
    }

    /// <summary>
    /// Sends the wizard to the error page with the specified message.
    /// </summary>
    /// <param name="message">Error message to show.</param>
    private void GoToErrorPage(string message)
    {
        // Marks the run as failed and routes the wizard straight to the finish page with the
        // message, bypassing the summary page set in OnActivate.
        GetWizardData().AssignUrls(false);
        GetWizardData().LinkSuccess = false;
        GetWizardData().HasError = true;
        GetWizardData().ErrorMessage = message;
        GetWizardData().ErrorPage = StringTable.Get(638469864);
        SetNextPage(PageId.Finish);
        GetWizardData().SetAction(ActionKind.Finish);
    }

    /// <summary>
    /// Checks selected locations, links them and updates the policy on a domain controller.
    /// </summary>
    /// <param name="domain">Domain of the locations.</param>
    /// <param name="locations">Locations (DNs) to link.</param>
    /// <param name="items">Location items to check.</param>
    /// <param name="policies">Policy records.</param>
    /// <param name="GPO_ID">GP ID.</param>
    /// <param name="refreshResult">Policy update result.</param>
    /// <param name="otherlabel">Receives the policy update error.</param>
    /// <param name="othername">Remaining Assigned Policies.</param>
    /// <returns>Result of the location link check.</returns>
    private bool CheckLinks(string domain, ArrayList locations, List<PolicyItem> items,
        List<PolicyRecord> policies, string GPO_ID, ref bool refreshResult, ArrayList otherlabel, ArrayList othername)
    {
        // The link check runs first; the remaining steps only push a policy refresh and never
        // change the returned link result.
        bool linkResult = PolicyHelper.CheckLocationLinks(domain, items, policies, GPO_ID, otherlabel, othername);
        string updateError = string.Empty;
        string domainController = string.Empty;
        // The first item still not linked after the check supplies the domain controller for the
        // refresh; if every item is linked, the string stays empty and no refresh runs.
        foreach (PolicyItem item in items)
        {
            if (!item.IsLinked())
            {
                domainController = item.GetDomainController();
                break;
            }
        }

        // The version bump and refresh run only when PolicyHelper recorded extension flags from
        // the last check; with zero flags there is nothing to refresh.
        if (!string.IsNullOrEmpty(domainController) && PolicyHelper.ExtensionFlags != 0u)
        {
            // The GPO version is raised before the refresh so the domain controller treats the
            // policy as changed and applies it again.
            GPOClass.IncrementGPVer(domain, domainController, GPO_ID, Configuration.Computer,
                StringTable.Get(638466091));
            if (PolicyHelper.HasSecuritySettings)
            {
                GPOClass.IncrementGPVer(domain, domainController, GPO_ID, Configuration.Computer,
                    ExtensionNames.Security);
            }
            // An empty OS description, from a failed query or a missing caption, falls back to the
            // standard refresh call; only a matching description selects the alternate refresh.
            string systemName = GetOperatingSystem(domainController);
            if (string.IsNullOrEmpty(systemName))
                refreshResult = GPOClass.GP_Update(domainController, ref updateError);
            else if (systemName.Contains(StringTable.Get(638466544)))
                refreshResult = GPOClass.GP2000_Update(domainController, ref updateError);
            else
                refreshResult = GPOClass.GP_Update(domainController, ref updateError);
        }

        // refreshResult is passed by reference and starts true in the caller, so a message is added
        // only when a refresh actually ran and failed.
        if (!refreshResult)
        {
            otherlabel.Add(updateError);
        }
        return linkResult;
    }

    /// <summary>
    /// Reads the operating system description of the specified computer.
    /// </summary>
    /// <param name="computerName">Computer to query.</param>
    /// <returns>Operating system description or an empty string.</returns>
    private string GetOperatingSystem(string computerName)
    {
        string caption = string.Empty;
        string servicePack = string.Empty;
        string build = string.Empty;
        string version = string.Empty;
        string result = string.Empty;
        try
        {
            // Connects to the remote machine by name through WMI; any failure here or in the query
            // is caught below and yields an empty string.
            ManagementScope scope = new ManagementScope(StringTable.Get(638466294) + computerName + StringTable.Get(638466255));
            scope.Connect();
            ObjectQuery query = new ObjectQuery(StringTable.Get(638466265));
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    foreach (PropertyData property in managementObject.Properties)
                    {
                        // Property names are compared ignoring case so the match does not depend
                        // on the casing WMI returns.
                        if (string.Compare(property.Name, StringTable.Get(638466227), true) == 0)
                            caption = property.Value as string;
                        else if (string.Compare(property.Name, StringTable.Get(638466177), true) == 0)
                            servicePack = property.Value as string;
                        else if (string.Compare(property.Name, StringTable.Get(638466194), true) == 0)
                            build = property.Value as string;
                        else if (string.Compare(property.Name, StringTable.Get(638466175), true) == 0)
                            version = property.Value as string;
                    }
                    // Stops at the first object that has a caption; the other values come from
                    // that same object.
                    if (!string.IsNullOrEmpty(caption))
                        break;
                }

                if (!string.IsNullOrEmpty(caption))
                {
                    result = caption;
                    if (!string.IsNullOrEmpty(version))
                        result = result + StringTable.Get(638456865) + version;
                    if (!string.IsNullOrEmpty(servicePack))
                        result = result + StringTable.Get(638456865) + servicePack;
                    if (!string.IsNullOrEmpty(build))
                        result = result + StringTable.Get(638466114) + build;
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
            // Any exception is traced, and whatever partial result exists is returned; this is
            // normally empty because result is only built after the query finishes.
            return string.IsNullOrEmpty(result) ? string.Empty : result;
        }
    }

    /// <summary>
    /// Checks whether any of the items is not linked yet but can be linked.
    /// </summary>
    /// <param name="items">Location items.</param>
    /// <returns>True if at least one item can be linked.</returns>
    private static bool CanLinkAny(List<PolicyItem> items)
    {
        foreach (PolicyItem item in items)
        {
            // An item counts as linkable only if it is not linked and its link is missing,
            // disabled or blocked; other states leave the link button unchanged.
            if (!item.IsLinked() && (item.GetLinkState().IsMissing() || item.GetLinkState().IsDisabled()
                || item.GetLinkState().IsBlocked()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Event handler method for the check button.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguments.</param>
    private void OnCheckClick(object sender, EventArgs e)
    {
        checkPressed = true;
        Cursor origCursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
        string cGPOID = GetWizardData().ComputerPolicy.Policy_ID;
        string uGPOID = string.Empty;
        if (!GetWizardData().SingleDomain && GetWizardData().UserPolicyEnabled)
        {
            uGPOID = GetWizardData().UserPolicy.Policy_ID;
        }

        // The validation fills the location lists and label lists that the report dialog and
        // OnLinkClick later use, so it must run before either of them.
        computerLinked = PolicyHelper.ValidateLocations(GetWizardData().ComputerDomain,
            GetWizardData().ComputerLocationItems, GetWizardData().ComputerRecords, GetWizardData().ComputerLocations,
            GetWizardData().ComputerLinkOptions, GetWizardData().LocationNotes,
            GetWizardData().OtherNames, cGPOID);
        computerError = PolicyHelper.HasError;
        strConfigError = PolicyHelper.ErrorMessage;
        bool bothConfigured = !GetWizardData().SingleDomain && GetWizardData().UserPolicyEnabled;
        if (!computerError && bothConfigured)
        {
            userLinked = PolicyHelper.ValidateLocations(GetWizardData().UserDomain,
                GetWizardData().UserLocationItems, GetWizardData().UserRecords, GetWizardData().UserLocations,
                GetWizardData().UserLinkOptions, GetWizardData().LocationNotes,
                GetWizardData().OtherNames, uGPOID);
            userError = PolicyHelper.HasError;
            strUserError = PolicyHelper.ErrorMessage;
        }

        // When the computer pass fails, the user result is left out because the user pass did not
        // run.
        locationsLinked = computerLinked;
        if (!computerError && bothConfigured)
        {
            locationsLinked = computerLinked && userLinked;
        }

        if (locationsLinked)
        {
            MessageBox.Show(this, MessageText.LocationsAlreadyLinked(), StringTable.Get(638466507),
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            GetWizardData().LinkSuccess = true;
            GetWizardData().LinkChecked = true;
        }
        else
        {
            if (computerError)
            {
                GoToErrorPage(strConfigError);
                // Returns without restoring the cursor; the wizard is already leaving this page.
                return;
            }
            // The link button is turned on only when some item can be fixed; it is never turned
            // off here, so an earlier enable stays in place.
            if (CanLinkAny(GetWizardData().ComputerLocationItems))
                uxLink.Enabled = true;

            if (bothConfigured)
            {
                if (userError)
                {
                    GoToErrorPage(strUserError);
                    return;
                }
                if (CanLinkAny(GetWizardData().UserLocationItems))
                    uxLink.Enabled = true;
            }

            string title = MessageText.ReportTitle();
            ReportDialog report;
            if (bothConfigured)
            {
                // With both configurations deployed, the report shows computer and user items
                // together in one list.
                List<PolicyItem> items = new List<PolicyItem>();
                items.AddRange(GetWizardData().ComputerLocationItems);
                items.AddRange(GetWizardData().UserLocationItems);
                report = new ReportDialog(items, title);
            }
            else
            {
                report = new ReportDialog(GetWizardData().ComputerLocationItems, title);
            }
            report.ShowDialog(this);
            report.Dispose();
        }
        Cursor.Current = origCursor;
    }

    /// <summary>
    /// Handles the validation of the page before moving on.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguments.</param>
    private void OnValidate(object sender, ValidationCancelEventArgs e)
    {
        // Leaving without pressing check or link skips linking; after a check alone, linking is
        // skipped only if the locations were not all linked. After a link press the flags set by
        // OnLinkClick are kept.
        if (!checkPressed && !linkPressed)
        {
            GetWizardData().SkipLinking = true;
            GetWizardData().LocationsPageVisited = true;
            SetNextPage(PageId.Finish);
        }
        else if (checkPressed && !linkPressed)
        {
            if (!locationsLinked)
            {
                GetWizardData().SkipLinking = true;
            }
            GetWizardData().LocationsPageVisited = true;
            SetNextPage(PageId.Finish);
        }
        else
        {
            SetNextPage(PageId.Finish);
        }
    }

    /// <summary>
    /// Resets the page when it is activated.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguments.</param>
    private void OnActivate(object sender, CancelEventArgs e)
    {
        try
        {
            uxDoYouWant.Text = MessageText.ProceedQuestion();
            _locations = GetWizardData().GetLocations();
            // The policy records are cleared on every activation so results from an earlier visit
            // are not mixed with the new check.
            GetWizardData().ComputerRecords.Clear();
            GetWizardData().UserRecords.Clear();
            linkPressed = false;
            checkPressed = false;
            locationsLinked = false;
            uxLink.Enabled = false;
            // Until a check or link runs, the next page is the summary; OnValidate and
            // GoToErrorPage later change it to the finish page.
            SetNextPage(PageId.Summary);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Disposes inner data.
    /// </summary>
    /// <param name="disposing">Disposing prefix.</param>
    protected override void Dispose(bool disposing)
    {
        if (((disposing) && (components != null)))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Initializes visual components and events.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources =
            new System.ComponentModel.ComponentResourceManager(typeof(PolicyForm));
        this.uxNotLinked = new System.Windows.Forms.Label();
        this.uxCorrect = new System.Windows.Forms.Label();
        this.uxDoYouWant = new System.Windows.Forms.Label();
        this.uxLink = new System.Windows.Forms.Button();
        this.uxCheck = new System.Windows.Forms.Button();
        this.uxNotAccessible = new System.Windows.Forms.Label();
        this.SuspendLayout();
        //
        // uxNotLinked
        //
        this.uxNotLinked.Font = new System.Drawing.Font(StringTable.Get(638457791), 14F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.uxNotLinked.Location = new System.Drawing.Point(170, 12);
        this.uxNotLinked.Name = StringTable.Get(638456766);
        this.uxNotLinked.Size = new System.Drawing.Size(324, 48);
        this.uxNotLinked.TabIndex = 0;
        this.uxNotLinked.Text = StringTable.Get(638493458);
        //
        // uxCorrect
        //
        this.uxCorrect.Location = new System.Drawing.Point(171, 60);
        this.uxCorrect.Name = StringTable.Get(638456701);
        this.uxCorrect.Size = new System.Drawing.Size(313, 67);
        this.uxCorrect.TabIndex = 1;
        this.uxCorrect.Tag = resources.GetString(StringTable.Get(638492877));
        this.uxCorrect.Text = resources.GetString(StringTable.Get(638456690));
        //
        // uxDoYouWant
        //
        this.uxDoYouWant.Location = new System.Drawing.Point(171, 273);
        this.uxDoYouWant.Name = StringTable.Get(638456101);
        this.uxDoYouWant.Size = new System.Drawing.Size(313, 31);
        this.uxDoYouWant.TabIndex = 12;
        this.uxDoYouWant.Text = StringTable.Get(638461607);
        //
        // uxLink
        //
        this.uxLink.Enabled = false;
        this.uxLink.Location = new System.Drawing.Point(401, 219);
        this.uxLink.Name = StringTable.Get(638492894);
        this.uxLink.Size = new System.Drawing.Size(75, 23);
        this.uxLink.TabIndex = 41;
        this.uxLink.Text = StringTable.Get(638461477);
        this.uxLink.UseVisualStyleBackColor = true;
        this.uxLink.Click += new System.EventHandler(this.OnLinkClick);
        //
        // uxCheck
        //
        this.uxCheck.Location = new System.Drawing.Point(401, 130);
        this.uxCheck.Name = StringTable.Get(638492862);
        this.uxCheck.Size = new System.Drawing.Size(75, 23);
        this.uxCheck.TabIndex = 42;
        this.uxCheck.Text = StringTable.Get(638461471);
        this.uxCheck.UseVisualStyleBackColor = true;
        this.uxCheck.Click += new System.EventHandler(this.OnCheckClick);
        //
        // uxNotAccessible
        //
        this.uxNotAccessible.Location = new System.Drawing.Point(171, 177);
        this.uxNotAccessible.Name = StringTable.Get(638456060);
        this.uxNotAccessible.Size = new System.Drawing.Size(313, 39);
        this.uxNotAccessible.TabIndex = 43;
        this.uxNotAccessible.Tag = MessageText.NotAccessible();
        this.uxNotAccessible.Text = StringTable.Get(638492802);
        //
        // PolicyForm
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.Controls.Add(this.uxNotAccessible);
        this.Controls.Add(this.uxCheck);
        this.Controls.Add(this.uxLink);
        this.Controls.Add(this.uxDoYouWant);
        this.Controls.Add(this.uxCorrect);
        this.Controls.Add(this.uxNotLinked);
        this.Name = StringTable.Get(638469864);
        this.Size = new System.Drawing.Size(497, 314);
        this.RegisterValidateHandler(new OperationHandler(this.OnValidate));
        this.RegisterActivateHandler(new CancelEventHandler(this.OnActivate));
        this.ResumeLayout(false);
    }
    #endregion
}

/// <summary>
/// Event arguments inherited from CancelEventArgs carrying a message. 
/// </summary>
public sealed class MessageCancelEventArgs : CancelEventArgs 
{
    /// <summary>Message text.</summary>
    private string message = null;
    
    /// <summary>
    /// Initializes a new instance of the MessageCancelEventArgs class.
    /// </summary>
    public MessageCancelEventArgs()
    {
    }

    /// <summary>
    /// Gets the message.
    /// </summary>
    /// <returns>Message text.</returns>
    public string GetMessage()
    {
        return message;
    }

    /// <summary>
    /// Assigns the specified message.
    /// </summary>
    /// <param name="message">Message text to assign.</param>
    public void SetMessage(string message)
    {
        this.message = message;
    }
}
