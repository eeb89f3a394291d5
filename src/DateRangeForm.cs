/*
 * A wizard page that collects a start date and either "up to now" or a chosen end date, then
 * stores them in the wizard along with UTC from and to times. Unless ChangeListForm.RunInTestMode
 * is set, its show handler calls the wizard's HandleNextClick as soon as the page appears, so the
 * defaults can be committed without user input.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public sealed class DateRangeForm : RoutingPage
{
    public DateRangeForm()
    {
        DateTime time = DateTime.Now;
        this.InitializeComponent();
        // The default start is midnight at the start of yesterday. For example, if the form is
        // built at 15:00, the start is yesterday at 00:00.
        this.startDatePicker.Value = time.AddDays(-1.0).Date;
    }

    private void OnPageCommit(object sender, LabelCancelEventArgs e)
    {
        string text;
        // Nothing is stored while ChangeListForm.RunInTestMode is set.
        if (!ChangeListForm.RunInTestMode)
        {
            base.GetWizard().SetStartDate(this.startDatePicker.Value);
            base.GetWizard().SetEndDate(this.toNowRadioButton.Checked ? DateTime.Now : this.endDatePicker.Value);
            // The radio buttons report only their changes; "to now", checked from the start, is
            // taken here as well.
            base.GetWizard().SetIsUpToNow(this.toNowRadioButton.Checked);
            // A warning appears if the end date is in the future, or if "to date" is chosen and
            // the start is after the end or the end is less than 24 hours before now. The times
            // below are still stored afterwards.
            if (!((!this.toDateRadioButton.Checked || ((base.GetWizard().GetStartDate() <= base.GetWizard().GetEndDate()) && ((DateTime.Now - base.GetWizard().GetEndDate()) >= new TimeSpan(0x18, 0, 0)))) && (base.GetWizard().GetEndDate() <= DateTime.Now)))
            {
                text = string.Format(StringTable.bzt(638469084), new object[0]);
                MessageBox.Show(text, MessageText.bdk() + StringTable.bzt(638456865) + MessageText.bmc(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.SetLabel(StringTable.bzt(638469536));
            }
            DateTime value = this.startDatePicker.Value;
            DateTime time;
            // The start day's local midnight is converted to UTC.
            time = new DateTime(value.Year, value.Month, value.Day, 0, 0, 0);
            base.GetWizard().SetFromTime(time.ToUniversalTime());
            if (base.GetWizard().GetIsUpToNow())
            {
                base.GetWizard().SetToTime(DateTime.Now.ToUniversalTime());
                base.GetWizard().SetEndDate(DateTime.Now);
            }
            else
            {
                // The chosen end day is extended to 23:59:59 local time before conversion, so the
                // whole day is included.
                time = new DateTime(base.GetWizard().GetEndDate().Year, base.GetWizard().GetEndDate().Month, base.GetWizard().GetEndDate().Day, 23, 59, 59);
                base.GetWizard().SetToTime(time.ToUniversalTime());
            }
        }
    }

    private void OnToDateCheckedChanged(object sender, EventArgs e)
    {
        this.endDatePicker.Enabled = ((RadioButton) sender).Checked;
        // The handler runs on both check and uncheck, so IsUpToNow always stays the opposite of
        // the "to date" button.
        base.GetWizard().SetIsUpToNow(!((RadioButton) sender).Checked);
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
        this.startDatePicker = new DateTimePicker();
        this.endDatePicker = new DateTimePicker();
        this.toNowRadioButton = new RadioButton();
        this.toDateRadioButton = new RadioButton();
        this.titleLabel = new Label();
        this.startLabel = new Label();
        base.SuspendLayout();
        this.startDatePicker.Format = DateTimePickerFormat.Short;
        this.startDatePicker.Location = new System.Drawing.Point(0xae, 0x77);
        this.startDatePicker.Name = StringTable.bzt(638469518);
        this.startDatePicker.Size = new System.Drawing.Size(0x63, 20);
        this.startDatePicker.TabIndex = 0;
        this.endDatePicker.Enabled = false;
        this.endDatePicker.Format = DateTimePickerFormat.Short;
        this.endDatePicker.Location = new System.Drawing.Point(360, 0xbf);
        this.endDatePicker.Name = StringTable.bzt(638469507);
        this.endDatePicker.Size = new System.Drawing.Size(0x63, 20);
        this.endDatePicker.TabIndex = 1;
        this.toNowRadioButton.AutoSize = true;
        this.toNowRadioButton.Checked = true;
        this.toNowRadioButton.Location = new System.Drawing.Point(0xb7, 0xa8);
        this.toNowRadioButton.Name = StringTable.bzt(638469526);
        this.toNowRadioButton.Size = new System.Drawing.Size(0x100, 0x11);
        this.toNowRadioButton.TabIndex = 2;
        this.toNowRadioButton.TabStop = true;
        this.toNowRadioButton.Text = StringTable.bzt(638468329);
        this.toNowRadioButton.UseVisualStyleBackColor = true;
        this.toDateRadioButton.AutoSize = true;
        this.toDateRadioButton.Location = new System.Drawing.Point(0xb7, 0xbf);
        this.toDateRadioButton.Name = StringTable.bzt(638469429);
        this.toDateRadioButton.Size = new System.Drawing.Size(0xab, 0x11);
        this.toDateRadioButton.TabIndex = 3;
        this.toDateRadioButton.Text = StringTable.bzt(638468304);
        this.toDateRadioButton.UseVisualStyleBackColor = true;
        this.toDateRadioButton.CheckedChanged += new EventHandler(this.OnToDateCheckedChanged);
        this.titleLabel.AutoSize = true;
        this.titleLabel.Font = new System.Drawing.Font(StringTable.bzt(638457791), 14f);
        this.titleLabel.Location = new System.Drawing.Point(170, 12);
        this.titleLabel.Name = StringTable.bzt(638457730);
        this.titleLabel.Size = new System.Drawing.Size(0xb6, 0x18);
        this.titleLabel.TabIndex = 4;
        this.titleLabel.Text = StringTable.bzt(638468239);
        this.startLabel.Location = new System.Drawing.Point(0xab, 0x62);
        this.startLabel.Name = StringTable.bzt(638456060);
        this.startLabel.Size = new System.Drawing.Size(310, 0x12);
        this.startLabel.TabIndex = 5;
        this.startLabel.Text = StringTable.bzt(638468242);
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.Controls.Add(this.startLabel);
        base.Controls.Add(this.titleLabel);
        base.Controls.Add(this.toDateRadioButton);
        base.Controls.Add(this.toNowRadioButton);
        base.Controls.Add(this.endDatePicker);
        base.Controls.Add(this.startDatePicker);
        base.Name = StringTable.bzt(638469536);
        base.Size = new System.Drawing.Size(0x1f1, 0x13b);
        base.AddNextHandler(new ChangeHandler(this.OnPageCommit));
        base.AddShowHandler(delegate (object sender, CancelEventArgs e) {
            base.SetButtons(ButtonFlags.NextCancel);
            if (!ChangeListForm.RunInTestMode)
            {
                base.GetWizard().HandleNextClick(null, null);
            }
        });
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    private IContainer components = null;
    private DateTimePicker startDatePicker;
    private DateTimePicker endDatePicker;
    private RadioButton toNowRadioButton;
    private RadioButton toDateRadioButton;
    private Label titleLabel;
    private Label startLabel;
}
