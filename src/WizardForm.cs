/*
 * Hosts an ordered list of plugin pages in one panel, shows one page at a time, and stores the
 * wizard's shared state behind Get/Set pairs that the pages can read and write. On Load every page
 * is sized to the largest one and page 0 is activated. Next and Back build a
 * MessageCancelEventArgs that names a target page and pass it to the current page's OnNext or
 * OnBack. Unless the handler cancels, the page named by the message is activated. Finish asks the
 * current page through OnFinish before closing with OK. Closing the form is blocked while Cancel
 * is disabled, and is checked with the current page while Finish is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

using EllaVanLib;
using ADCRLib;

/////////////////////////////////////////////////////////////////
public sealed class WizardForm : System.Windows.Forms.Form
{
    /// <summary>
    /// The list order defines the indices used by ShowPageAt, NavigateToTarget and the Back jumps.
    /// </summary>
    private IList<IPluginPage> pages;
    /// <summary>
    /// Stays null until the first page is activated.
    /// </summary>
    private IPluginPage currentPage;
    /// <summary>
    /// Nothing in this class reads these fields beyond their accessors; they only carry values from
    /// page to page.
    /// </summary>
    private CTaskInfo taskInfo;
    private bool hasChanges;
    private RestoreSource restoreSource;
    private DateTime startDate;
    private DateTime endDate;
    private DateTime fromTime;
    private DateTime toTime;
    private bool isUpToNow;
    private bool isToSnapshotMissing;
    private bool isConfirmed;
    private List<DateTime> snapshotTimes;
    private string fromSnapshotPath;
    private string toSnapshotPath;
    private System.Collections.ArrayList changeList;
    private System.Collections.ArrayList changesToRollBack;
    private System.Collections.ArrayList summaryLines;
    private List<string> itemNames;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel buttonPanel;
    private Button finishButton;
    private Button nextButton;
    private Button backButton;
    private Button cancelButton;
    private HLine separatorLine;
    private System.Windows.Forms.Panel pagePanel;
    private PictureBox logoPicture;

    /// <summary>
    /// With bRevert false this returns the window menu's handle so one of its items can be enabled
    /// or grayed.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
    private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    [DllImport("user32.dll", EntryPoint = "EnableMenuItem")]
    private static extern int EnableMenuItem(IntPtr hMenu, int wIDEnableItem, int wEnable);

    public static bool skipConfirmation = false;
    public static string defaultDomain = null;

    /// <summary>
    /// A wizard over the given pages, in the order NavigationTarget and the Back button count them.
    /// </summary>
    public WizardForm(IList<IPluginPage> pages)
    {
        // The Load handler is only wired here and fires when the form is shown, so pages is
        // already assigned by then.
        InitializeComponent();
        this.pages = pages;
        // The lists start empty rather than null, but the setters below can replace them with
        // anything.
        changeList = new System.Collections.ArrayList();
        changesToRollBack = new System.Collections.ArrayList();
        summaryLines = new System.Collections.ArrayList();
        snapshotTimes = new List<DateTime>();
    }

    public bool GetIsConfirmed() { return isConfirmed; }
    public void SetIsConfirmed(bool value) { isConfirmed = value; }

    public List<DateTime> GetSnapshotTimes() { return snapshotTimes; }
    public void SetSnapshotTimes(List<DateTime> value) { snapshotTimes = value; }

    public DateTime GetStartDate() { return startDate; }
    public void SetStartDate(DateTime value) { startDate = value; }

    public DateTime GetEndDate() { return endDate; }
    public void SetEndDate(DateTime value) { endDate = value; }

    public DateTime GetFromTime() { return fromTime; }
    public void SetFromTime(DateTime value) { fromTime = value; }

    public DateTime GetToTime() { return toTime; }
    public void SetToTime(DateTime value) { toTime = value; }

    public bool GetIsUpToNow() { return isUpToNow; }
    public void SetIsUpToNow(bool value) { isUpToNow = value; }

    public bool GetIsToSnapshotMissing() { return isToSnapshotMissing; }
    public void SetIsToSnapshotMissing(bool value) { isToSnapshotMissing = value; }

    public RestoreSource GetRestoreSource() { return restoreSource; }
    public void SetRestoreSource(RestoreSource value) { restoreSource = value; }

    public IList<IPluginPage> GetPageList() { return pages; }
    public CTaskInfo GetTaskInfo() { return taskInfo; }
    public void SetTaskInfo(CTaskInfo value) { taskInfo = value; }

    public bool GetHasChanges() { return hasChanges; }
    public void SetHasChanges(bool value) { hasChanges = value; }

    public string GetFromSnapshotPath() { return fromSnapshotPath; }
    public void SetFromSnapshotPath(string value) { fromSnapshotPath = value; }

    public string GetToSnapshotPath() { return toSnapshotPath; }
    public void SetToSnapshotPath(string value) { toSnapshotPath = value; }

    public System.Collections.ArrayList GetChangeList() { return changeList; }
    public void SetChangeList(System.Collections.ArrayList value) { changeList = value; }

    public System.Collections.ArrayList GetChangesToRollBack() { return changesToRollBack; }
    public void SetChangesToRollBack(System.Collections.ArrayList value) { changesToRollBack = value; }

    public System.Collections.ArrayList GetSummaryLines() { return summaryLines; }
    public void SetSummaryLines(System.Collections.ArrayList value) { summaryLines = value; }

    public void NavigateToTarget(NavigationTarget target)
    {
        // The enum value is used directly as a page index, so it must match the page order; a
        // value outside the list throws ArgumentOutOfRangeException.
        ShowPageAt((int)target);
    }

    public void ApplyButtonFlags(ButtonFlags flags)
    {
        backButton.Enabled = (flags & ButtonFlags.Back) != 0;
        cancelButton.Enabled = (flags & ButtonFlags.Cancel) != 0;

        // Finish and Next sit at the same spot (310,7), so exactly one is shown, and AcceptButton
        // makes Enter press that one. For example, Back|Next enables Back, disables Cancel, hides
        // Finish and enables Next.
        if ((flags & ButtonFlags.Finish) == 0)
        {
            finishButton.Visible = false;
            finishButton.Enabled = false;

            nextButton.Visible = true;
            nextButton.Enabled = (flags & ButtonFlags.Next) != 0;

            AcceptButton = nextButton;
        }
        else
        {
            finishButton.Visible = true;
            finishButton.Enabled = true;

            nextButton.Visible = false;
            nextButton.Enabled = false;

            AcceptButton = finishButton;
        }
    }

    public void EnableCloseButton()
    {
        // This is the window-menu command id of the Close item.
        int SC_CLOSE = 0xf060;

        IntPtr hMenu;
        try
        {
        hMenu = GetSystemMenu(this.Handle, false);
        // The final argument is the menu-item state flag passed straight to EnableMenuItem (0
        // enabled, 1 grayed); the window handle is created here if it does not exist yet.
        EnableMenuItem(hMenu, SC_CLOSE, 0);
        }
        catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
        {
            // A platform without the window menu calls (Mono on X11) keeps its close button as is.
            System.Diagnostics.Trace.TraceInformation("Close button left as is: " + e.Message);
        }
    }

    public void DisableCloseButton()
    {
        int SC_CLOSE = 0xf060;

        IntPtr hMenu;
        try
        {
        hMenu = GetSystemMenu(this.Handle, false);
        // A state of 1 grays the Close item; EnableCloseButton passes 0 to restore it.
        EnableMenuItem(hMenu, SC_CLOSE, 1);
        }
        catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
        {
            System.Diagnostics.Trace.TraceInformation("Close button left as is: " + e.Message);
        }
    }


    // Form handlers ////////////////////////////////////////////////
    private void HandleLoad(object sender, System.EventArgs e)
    {
        // With no pages there is nothing to size or show, so only the buttons are set.
        if (pages.Count == 0)
        {
            ApplyButtonFlags(ButtonFlags.None);
        }
        else
        {
            // All pages are resized before the first one is shown, so it appears at its final
            // size.
            ResizeToLargestPage();
            ShowPageAt(0);
        }
    }

    private void ShowPageAt(int index)
    {
        if (index < 0 || index >= pages.Count)
            throw new ArgumentOutOfRangeException();

        IPluginPage toShow = pages[index];
        ActivatePage(toShow);
    }

    private void ActivatePage(IPluginPage page)
    {
        IPluginPage previousPage = currentPage;

        // Pages join the panel the first time they are activated; the check prevents adding one
        // twice.
        if (!pagePanel.Controls.Contains((Control)page))
            pagePanel.Controls.Add((Control)page);
        page.Visible = true;
        // The page becomes current before OnActivate, so the handler already sees itself as the
        // current page.
        currentPage = page;

        CancelEventArgs e = new CancelEventArgs();
        page.OnActivate(e);
        // On cancel the previous page becomes current again. The loop below then hides every other
        // page; if there was no previous page, all pages end up hidden.
        if (e.Cancel)
        {
            page.Visible = false;
            currentPage = previousPage;
        }

        foreach (var i in pages)
            if (i != currentPage)
                i.Visible = false;
    }

    /// <summary>
    /// Resizes container and forms to largest panel.
    /// </summary>
    private void ResizeToLargestPage()
    {
        // Width starts at the button row's width and height at 0, so pages are never narrower than
        // the buttons. With a 497-wide row and pages of 480x300 and 520x280, the common size is
        // 520x300.
        Size toSet = new Size(buttonPanel.Width, 0);

        foreach (IPluginPage pnl in pages)
        {
            if (pnl.Width > toSet.Width)
                toSet.Width = pnl.Width;

            if (pnl.Height > toSet.Height)
                toSet.Height = pnl.Height;
        }

        ////////////

        foreach (IPluginPage pnl in pages)
            pnl.Size = toSet;

        ////////////

        Size formSize = this.Size;
        // The form's size minus the page panel's size is the space taken by chrome and buttons,
        // and that is added to the page size. A 513x394 form with a 497x316 panel adds 16x78, so
        // 520x300 pages give a 536x378 form.
        formSize -= pagePanel.Size;
        toSet += formSize;

        this.Size = toSet;
    }

    public void HandleNextClick(Object sender, EventArgs args)
    {
        MessageCancelEventArgs msg = CreateNavigationArgs(1);
        currentPage.OnNext(msg);
        ApplyNavigation(msg);
    }

    private int GetCurrentPageIndex()
    {
        // Pages are compared by reference; the result is -1 when no page is current.
        for (int i = 0; i < pages.Count; i++)
            if (currentPage == pages[i])
                return i;      //index of the current panel was found

        return -1;
    }

    /// <summary>
    /// Returns the first page with that Name, so a later page with the same name is never found.
    /// </summary>
    private IPluginPage FindPage(string name)
    {
        foreach (IPluginPage pnl in pages)
            if (pnl.Name == name)
                return pnl;

        return null;
    }

    private void ShowPageByName(string panel)
    {
        IPluginPage cur = FindPage(panel);
        if (cur == null)
            throw new Exception(string.Format("Panel wizard error! APP_PAN name:{0}", panel));

        ActivatePage(cur);
    }

    private MessageCancelEventArgs CreateNavigationArgs(int offset) //moving
    {
        int currentIndex = GetCurrentPageIndex();     //source -> target
        int targetIndex = currentIndex + offset;
        IPluginPage target;
        // A target outside the list falls back to the current index. Next on the last page
        // therefore names the last page again and re-activates it.
        if (targetIndex >= 0 && targetIndex < pages.Count)   //transition is permited
            target = pages[targetIndex];
        else                                //transition not prmited -> null transition = no movecnahge
        {
            targetIndex = currentIndex;
            target = pages[targetIndex];
        }

        MessageCancelEventArgs args = new MessageCancelEventArgs();
        // The target page's Name travels as the message, and Cancel starts false, so navigation
        // goes ahead unless the page's handler cancels it.
        args.SetMessage(target.Name);
        args.Cancel = false;
        return args;
    }

    private void ApplyNavigation(MessageCancelEventArgs e)
    {
        // The page shown is whichever name the message holds after the page handler has run;
        // activating it calls its OnActivate again.
        if (!e.Cancel)
            ShowPageByName(e.GetMessage());
    }

    private void HandleBackClick(object sender, System.EventArgs e)
    {
        MessageCancelEventArgs args;
        // Back skips pages: from index 6 it goes to 1, from 3 to 1, and from any other index one
        // step back.
        if (GetCurrentPageIndex() == 6)
        {
            args = CreateNavigationArgs(-5);
        }
        else if (GetCurrentPageIndex() == 3)
        {
            args = CreateNavigationArgs(-2);
        }
        else
            args = CreateNavigationArgs(-1);

        currentPage.OnBack(args);
        ApplyNavigation(args);
    }

    private void HandleFinishClick(Object sender, System.EventArgs e)
    {
        CancelEventArgs args = new CancelEventArgs();
        // Close still raises FormClosing, so while Cancel is disabled the form stays open even
        // after OnFinish accepts.
        currentPage.OnFinish(args);
        if (!args.Cancel)
        {
            DialogResult = DialogResult.OK;

            Close();
        }
    }

    private void HandleCancelClick(Object sender, EventArgs args)
    {
        // Close raises FormClosing. That handler refuses to close while Cancel is disabled and
        // asks the current page while Finish is disabled.
        this.Close();
    }

    protected void RaiseClosingCheck(CancelEventArgs e)
    {
        // The current page can set Cancel to keep the form open.
        this.currentPage.OnClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    // Init ////////////////////////////////////////////////
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(WizardForm));
        this.buttonPanel = new System.Windows.Forms.Panel();
        this.finishButton = new System.Windows.Forms.Button();
        this.nextButton = new System.Windows.Forms.Button();
        this.backButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.pagePanel = new System.Windows.Forms.Panel();
        this.logoPicture = new System.Windows.Forms.PictureBox();
        this.separatorLine = new EllaVanLib.HLine();
        this.buttonPanel.SuspendLayout();
        this.pagePanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.logoPicture)).BeginInit();
        this.SuspendLayout();
        // 
        // buttonPanel
        // 
        this.buttonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonPanel.Controls.Add(this.finishButton);
        this.buttonPanel.Controls.Add(this.nextButton);
        this.buttonPanel.Controls.Add(this.backButton);
        this.buttonPanel.Controls.Add(this.cancelButton);
        this.buttonPanel.Location = new System.Drawing.Point(0, 315);
        this.buttonPanel.Name = "aax";
        this.buttonPanel.Size = new System.Drawing.Size(497, 40);
        this.buttonPanel.TabIndex = 0;
        // 
        // finishButton
        // 
        this.finishButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.finishButton.Location = new System.Drawing.Point(310, 7);
        this.finishButton.Name = "aaf";
        this.finishButton.Size = new System.Drawing.Size(75, 23);
        this.finishButton.TabIndex = 1;
        this.finishButton.Text = "&Finish";
        this.finishButton.UseVisualStyleBackColor = true;
        this.finishButton.Click += new System.EventHandler(this.HandleFinishClick);
        // 
        // nextButton
        // 
        this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.nextButton.Location = new System.Drawing.Point(310, 7);
        this.nextButton.Name = "aag";
        this.nextButton.Size = new System.Drawing.Size(75, 23);
        this.nextButton.TabIndex = 0;
        this.nextButton.Text = "&Next >>";
        this.nextButton.UseVisualStyleBackColor = true;
        this.nextButton.Click += new System.EventHandler(this.HandleNextClick);
        // 
        // backButton
        // 
        this.backButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.backButton.Location = new System.Drawing.Point(229, 7);
        this.backButton.Name = "aah";
        this.backButton.Size = new System.Drawing.Size(75, 23);
        this.backButton.TabIndex = 3;
        this.backButton.Text = "<< &Back";
        this.backButton.UseVisualStyleBackColor = true;
        this.backButton.Click += new System.EventHandler(this.HandleBackClick);
        // 
        // cancelButton
        // 
        this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.cancelButton.Location = new System.Drawing.Point(407, 7);
        this.cancelButton.Name = "aai";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 2;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new System.EventHandler(this.HandleCancelClick);
        // 
        // pagePanel
        // 
        this.pagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
        this.pagePanel.Controls.Add(this.logoPicture);
        this.pagePanel.Location = new System.Drawing.Point(0, 0);
        this.pagePanel.Name = "aak";
        this.pagePanel.Size = new System.Drawing.Size(497, 316);
        this.pagePanel.TabIndex = 2;
        // 
        // logoPicture
        // 
        this.logoPicture.BackColor = System.Drawing.SystemColors.Control;
        this.logoPicture.Image = (System.Drawing.Image)MessageText.bdh();
        this.logoPicture.Location = new System.Drawing.Point(0, 0);
        this.logoPicture.Margin = new System.Windows.Forms.Padding(0);
        this.logoPicture.Name = "aal";
        this.logoPicture.Size = new System.Drawing.Size(166, 315);
        this.logoPicture.TabIndex = 43;
        this.logoPicture.TabStop = false;
        // 
        // separatorLine
        // 
        this.separatorLine.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.separatorLine.Location = new System.Drawing.Point(53, 314);
        this.separatorLine.Name = "aah";
        this.separatorLine.Size = new System.Drawing.Size(432, 2);
        this.separatorLine.TabIndex = 1;
        this.separatorLine.TabStop = false;
        // 
        // WizardForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(497, 355);
        this.Controls.Add(this.pagePanel);
        this.Controls.Add(this.separatorLine);
        this.Controls.Add(this.buttonPanel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "APP_FORM";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = AppInfo.GetWizardTitle();
        this.Load += new System.EventHandler(this.HandleLoad);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler((object sender, FormClosingEventArgs e) =>
        {
            if (cancelButton.Enabled == false)
            {
                e.Cancel = true;
                return;
            }

            if (finishButton.Enabled == false)
            {
                RaiseClosingCheck(e);
            }
        });
        this.buttonPanel.ResumeLayout(false);
        this.pagePanel.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.logoPicture)).EndInit();
        this.ResumeLayout(false);

    }
}

/// <summary>
/// Pairs the cancel flag with a message that stays null until it is set.
/// </summary>
public sealed class ValidationCancelEventArgs : CancelEventArgs
{
    private string message = null;
    public ValidationCancelEventArgs()
    {
    }

    public string GetValidationMessage() { return message; }
    public void SetValidationMessage(string value) { message = value; }

}
