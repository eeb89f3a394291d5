/*
 * Wizard page that undoes the chosen AD changes and shows the outcome of each. Each time the page
 * is shown, it clears earlier results, sorts the changes, sizes the progress bar and starts an
 * ADChangeApplier with itself as the AuditSession. Each result call adds a line to resultMessages,
 * steps the bar and appends the line to the details box, crossing to the UI thread through Invoke
 * when needed. ApplyResults then gives those lines to the wizard's summary and navigates there.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows.Forms;
using ADCRLib;
using EllaVanLib;
using EllaVanLib.DataBase.AD;

public sealed class SavingChangesPage : BackgroundJobPage, AuditSession
{
    /// <summary>
    /// Delegate types used to re-run ApplyResults, AppendDetails and IncrementProgress through
    /// Invoke when they are called off the UI thread.
    /// </summary>
    private delegate void ApplyResultsCallback();

    private delegate void AppendDetailsCallback(string text);

    private Label warningLabel;
    private System.Windows.Forms.Label       progressLabel;
    private System.Windows.Forms.ProgressBar progressBar;
    private System.Windows.Forms.TextBox     detailsTextBox;

    private System.Windows.Forms.Label  detailsLabel;

    private IContainer                  components = null;
    /// <summary>
    /// Summary lines, one per reported result, in the order the results arrive. The list is cleared
    /// each time the page is shown and handed to the wizard by ApplyResults.
    /// </summary>
    private ArrayList                   resultMessages = new ArrayList();

    private delegate void  IncrementProgressCallback();

    public SavingChangesPage()
    {
        this.InitializeComponent();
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
        this.warningLabel = new Label();
        this.progressLabel = new System.Windows.Forms.Label();
        this.progressBar = new System.Windows.Forms.ProgressBar();
        this.detailsTextBox = new System.Windows.Forms.TextBox();
        this.detailsLabel = new System.Windows.Forms.Label();
        this.SuspendLayout();
        this.warningLabel.Font = new System.Drawing.Font(StringTable.bzt(638457791), 14F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.warningLabel.Location = new System.Drawing.Point(170, 12);
        this.warningLabel.Name = StringTable.bzt(638456766);
        this.warningLabel.Size = new System.Drawing.Size(306, 61);
        this.warningLabel.TabIndex = 37;
        this.warningLabel.Text = StringTable.bzt(638464281);
        this.progressLabel.AutoSize = true;
        this.progressLabel.Location = new System.Drawing.Point(171, 70);
        this.progressLabel.Name = StringTable.bzt(638456701);
        this.progressLabel.Size = new System.Drawing.Size(51, 13);
        this.progressLabel.TabIndex = 40;
        this.progressLabel.Text = StringTable.bzt(638467782);
        this.progressBar.Location = new System.Drawing.Point(174, 86);
        this.progressBar.Name = StringTable.bzt(638467798);
        this.progressBar.Size = new System.Drawing.Size(264, 23);
        this.progressBar.TabIndex = 39;
        this.detailsTextBox.Location = new System.Drawing.Point(174, 142);
        this.detailsTextBox.Multiline = true;
        this.detailsTextBox.Name = StringTable.bzt(638454891);
        this.detailsTextBox.ReadOnly = true;
        this.detailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.detailsTextBox.Size = new System.Drawing.Size(264, 160);
        this.detailsTextBox.TabIndex = 41;
        this.detailsLabel.AutoSize = true;
        this.detailsLabel.Location = new System.Drawing.Point(171, 126);
        this.detailsLabel.Name = StringTable.bzt(638456060);
        this.detailsLabel.Size = new System.Drawing.Size(85, 13);
        this.detailsLabel.TabIndex = 42;
        this.detailsLabel.Text = StringTable.bzt(638467745);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.Controls.Add(this.detailsLabel);
        this.Controls.Add(this.detailsTextBox);
        this.Controls.Add(this.progressLabel);
        this.Controls.Add(this.progressBar);
        this.Controls.Add(this.warningLabel);
        this.Name = StringTable.bzt(638467721);
        this.Size = new System.Drawing.Size(497, 314);
        this.AddShowHandler(new CancelEventHandler(this.OnPageShowing));
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void OnPageShowing(object sender, CancelEventArgs e)
    {
        if (this.resultMessages.Count != 0)
        {
            this.resultMessages.Clear();
        }
        System.Collections.ArrayList    changes = this.GetWizard().GetChangesToRollBack();
        SavingChangesPage.ObjectTypeComparer    comparer = new SavingChangesPage.ObjectTypeComparer();
        // Sorted in place with ObjectTypeComparer, so the applier receives changes of the listed
        // object types first. ArrayList.Sort is not stable, so changes of the same type may not
        // keep their original order.
        changes.Sort(comparer);
        int    total = 0;

        // In test mode the Next button stays available; otherwise no buttons are enabled here.
        if (ChangeListForm.RunInTestMode)
        {
            this.SetButtons(ButtonFlags.Next);
        }
        else
        {
            this.SetButtons(ButtonFlags.None);
        }

        // The bar gets one step per detail, or one step for a change with no details. For example,
        // a change with 0 details and one with 3 give a Maximum of 4. A multi-valued detail can
        // step the bar zero, one or two times in ReportPropertyResult, and ProgressBar.Increment
        // stops at Maximum.
        foreach (EllaVanLib.DataBase.AD.ADChangeElem change in changes)
        {
            if (change.arrDetails.Count == 0)
                total++;
            else
                foreach (EllaVanLib.DataBase.AD.ADChangeDetails detail in change.arrDetails)
                {
                    total++;
                }
        }

        this.progressBar.Maximum = total;

        // The changes are rolled back on ADChangeApplier's worker; each result comes back through
        // ReportObjectResult or ReportPropertyResult, and the end through ApplyResults.
        ADChangeApplier.RemoveCallback(this.ReportObjectResult);
        ADChangeApplier.AddCallback(this.ReportObjectResult);
        try
        {
            new ADChangeApplier(this.GetWizard().GetTaskInfo(), this).StartProcessing(changes);
        }
        catch (Exception ex)
        {
            foreach (EllaVanLib.DataBase.AD.ADChangeElem change in changes)
                this.ReportObjectResult(change, false, ex.Message);
            this.ApplyResults();
        }
    }

    /// <summary>
    /// Invoke re-runs this method on the UI thread and blocks the caller until the summary lines
    /// are set and the wizard has moved to the summary page.
    /// </summary>
    public void ApplyResults()
    {
        if (this.GetWizard().InvokeRequired)
        {
            SavingChangesPage.ApplyResultsCallback    callback = new SavingChangesPage.ApplyResultsCallback(this.ApplyResults);
            base.Invoke(callback, new object[0]);
        }
        else
        {
            this.GetWizard().SetSummaryLines(this.resultMessages);
            this.GetWizard().NavigateToTarget(NavigationTarget.Summary);
        }
    }


    /// <summary>
    /// Same marshalling pattern as ApplyResults, checked against the progress bar.
    /// </summary>
    private void IncrementProgress()
    {
        if (this.progressBar.InvokeRequired)
        {
            SavingChangesPage.IncrementProgressCallback    callback = new SavingChangesPage.IncrementProgressCallback(this.IncrementProgress);
            base.Invoke(callback, new object[0]);
        }
        else
        {
            this.progressBar.Increment(1);
        }
    }

    private void AppendDetails(string    text)
    {
        if (this.detailsTextBox.InvokeRequired)
        {
            SavingChangesPage.AppendDetailsCallback    callback = new SavingChangesPage.AppendDetailsCallback(this.AppendDetails);
            base.Invoke(callback, new object[]
            {
                text
            });
        }
        else
        {
            this.detailsTextBox.AppendText(text);
            // Update repaints the box right away, so each line shows as it arrives rather than
            // when the UI thread is next idle.
            this.detailsTextBox.Update();
        }
    }

    /// <summary>
    /// Builds one line from the unescaped object path, the action text and then the success text,
    /// or the failure text with the error appended. Only move and rename have an action text; other
    /// change types leave it empty, so that line has two separators next to each other.
    /// </summary>
    public void ReportObjectResult(object     change,
                                   bool undone,
                                   string error)
    {
        string     message = string.Empty;
        string action = string.Empty;
        string status = string.Empty;
        switch (((EllaVanLib.DataBase.AD.ADChangeElem)change).ctChangeType)
        {
            case EllaVanLib.DataBase.ChangeType.ctMove:
                action = StringTable.bzt(638467732);
                break;
            case EllaVanLib.DataBase.ChangeType.ctRename:
                action = StringTable.bzt(638467690);
                break;
            default:
                break;
        }
        if (undone)
        {
            status = StringTable.bzt(638467710);
        }
        else
        {
            status = StringTable.bzt(638467657) + error;
        }
        message = AD_Utils.UnescapeString(((EllaVanLib.DataBase.AD.ADChangeElem)change).strObjectPath) + StringTable.bzt(638456865) + action + StringTable.bzt(638456865) + status + StringTable.bzt(638455115);
        this.resultMessages.Add(message);
        this.IncrementProgress();
        this.AppendDetails(message);
    }

    /// <summary>
    /// A multi-valued detail produces separate lines for the old and the new value, each only when
    /// that value is non-empty and not the marker string. A single-valued detail produces one line
    /// with the new value and then the old one, each shown as a placeholder when empty or the
    /// marker, and quoted otherwise.
    /// </summary>
    public void ReportPropertyResult(object     change,
                                     object    details,
                                     bool undone,
                                     string error)
    {
        string     message = string.Empty;
        string status = string.Empty;
        if (undone)
        {
            status = StringTable.bzt(638467710);
        }
        else
        {
            status = StringTable.bzt(638467657) + error;
        }
        EllaVanLib.DataBase.AD.ADChangeDetails   detail = (EllaVanLib.DataBase.AD.ADChangeDetails)details;
        if (detail.bMulti)
        {
            if ((!string.IsNullOrEmpty(detail.strOldVal) &&
                 detail.strOldVal != StringTable.bzt(638467672)))
            {
                message = AD_Utils.UnescapeString(((EllaVanLib.DataBase.AD.ADChangeElem)change).strObjectPath) + StringTable.bzt(638467628) + detail.strPropName + StringTable.bzt(638467641) + (detail.strOldVal.Length == 0 || StringTable.bzt(638467672) == detail.strOldVal ? StringTable.bzt(638467584) : StringTable.bzt(638467592) + detail.strOldVal + StringTable.bzt(638467592)) + StringTable.bzt(638456865) + status + StringTable.bzt(638455115);
                this.resultMessages.Add(message);
                this.IncrementProgress();
                this.AppendDetails(message);
            }
            if (!string.IsNullOrEmpty(detail.strNewVal) &&
                detail.strNewVal != StringTable.bzt(638467672))
            {
                message = AD_Utils.UnescapeString(((EllaVanLib.DataBase.AD.ADChangeElem)change).strObjectPath) + StringTable.bzt(638467606) + detail.strPropName + StringTable.bzt(638468093) + (detail.strNewVal.Length == 0 || StringTable.bzt(638467672) == detail.strNewVal ? StringTable.bzt(638467584) : StringTable.bzt(638467592) + detail.strNewVal + StringTable.bzt(638467592)) + StringTable.bzt(638456865) + status + StringTable.bzt(638455115);

                this.resultMessages.Add(message);
                this.IncrementProgress();
                this.AppendDetails(message);
            }
        }
        else
        {
            message = AD_Utils.UnescapeString(((EllaVanLib.DataBase.AD.ADChangeElem)change).strObjectPath) + StringTable.bzt(638468046) + detail.strPropName + StringTable.bzt(638468056) +
                    (detail.strNewVal.Length == 0 || StringTable.bzt(638467672) == detail.strNewVal ? StringTable.bzt(638467584) : StringTable.bzt(638467592) + detail.strNewVal + StringTable.bzt(638467592)) + StringTable.bzt(638455379) +
                    (detail.strOldVal.Length == 0 || StringTable.bzt(638467672) == detail.strOldVal ? StringTable.bzt(638467584) : StringTable.bzt(638467592) + detail.strOldVal + StringTable.bzt(638467592)) + StringTable.bzt(638456865) + status + StringTable.bzt(638455115);

            this.resultMessages.Add(message);
            this.IncrementProgress();
            this.AppendDetails(message);
        }
    }
    /// <summary>
    /// Orders changes by strObjectType only. Equal types compare as 0, the listed types sort before
    /// the others, and within each of the two groups types are in ordinal order.
    /// </summary>
    private sealed class ObjectTypeComparer : IComparer
    {
        public int Compare(object    first,
                           object    second)
        {
            // Trace.Assert fails through the trace listeners when an argument isn't an
            // ADChangeElem; the casts below then throw InvalidCastException.
            System.Diagnostics.Trace.Assert(first is EllaVanLib.DataBase.AD.ADChangeElem && second is EllaVanLib.DataBase.AD.ADChangeElem);
            EllaVanLib.DataBase.AD.ADChangeElem    firstChange = (EllaVanLib.DataBase.AD.ADChangeElem)first;
            EllaVanLib.DataBase.AD.ADChangeElem    secondChange = (EllaVanLib.DataBase.AD.ADChangeElem)second;
            // String == compares values ordinally, so identical type strings give 0 before the
            // listed check; two null types also compare equal here.
            if (firstChange.strObjectType == secondChange.strObjectType)
            {
                return 0;
            }

            bool    firstListed = IsListed(firstChange.strObjectType);
            bool    secondListed = IsListed(secondChange.strObjectType);
            if (firstListed != secondListed)
            {
                // When one type is listed and the other is not, that alone decides the order.
                return firstListed ? -1 : 1;
            }
            return string.CompareOrdinal(firstChange.strObjectType, secondChange.strObjectType);
        }

        private static bool IsListed(string objectType)
        {
            // Three fixed type strings from the string table make up the listed group.
            return StringTable.bzt(638459332) == objectType ||
                    StringTable.bzt(638464307) == objectType ||
                    StringTable.bzt(638464262) == objectType;
        }
    }
}
